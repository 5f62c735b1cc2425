using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Linq;

namespace TELLAVEL
{
    /// <summary>
    /// Browses the vTuner directory: logs in with the device MAC, loads its XML lists
    /// (&lt;ListOfItems&gt; of &lt;Item&gt;, or &lt;Error&gt;) and handles the favourites.
    /// The server comes from VTUNER_URL.
    /// </summary>
    public class vTunerBrowser
    {
        public event vTunerBrowserReceiveAck vTunerBrowserReceiveAck;
        public event vTunerItemClick vtuneritemclick;
        public event Message Message;
        public event vTunerBrowserLoadCompleted vTunerBrowserLoadCompleted;
        public event vTunerBrowserDataChanged vTunerBrowserDataChanged;

        public List<VTunerItem> MediaList;
        public VTunerItem CurItem;

        private string server = Environment.GetEnvironmentVariable("VTUNER_URL") ?? "http://ta.vtuner.com";
        private string mac = "";

        public vTunerBrowser()
        {
            MediaList = new List<VTunerItem>();
            CurItem = new VTunerItem();
        }

        /// <summary>
        /// False, with the server's reason as Message, when the directory refuses the MAC or
        /// cannot be reached. On success the top directory is loaded.
        /// </summary>
        public bool Login(string mac)
        {
            this.mac = Uri.EscapeDataString(mac);
            if (Load(server + "/login?mac=" + this.mac) == null)
            {
                return false;
            }
            vTunerBrowserReceiveAck?.Invoke();

            Browse(new VTunerItem { Name = "vTuner", ItemType = "Dir", BURL = server + "/list?mac=" + this.mac });
            return true;
        }

        public void Browse(VTunerItem item)
        {
            vtuneritemclick?.Invoke();

            XElement list = Load(item.BURL);
            if (list != null)
            {
                List<VTunerItem> items = new List<VTunerItem>();
                foreach (XElement e in list.Elements("Item"))
                {
                    VTunerItem vti = ReadItem(e);
                    if (vti != null)
                    {
                        items.Add(vti);
                    }
                }
                CurItem = item;
                MediaList = items;
                vTunerBrowserDataChanged?.Invoke();
            }
            vTunerBrowserLoadCompleted?.Invoke();
        }

        public void Reload()
        {
            Browse(CurItem);
        }

        public void GoToFavorites()
        {
            Browse(new VTunerItem { Name = "Favorites", ItemType = "Dir", BURL = server + "/favorites?mac=" + mac });
        }

        /// <summary>
        /// The bookmark is the station's add or remove URL; the answer is shown as Message.
        /// </summary>
        public void Bookmark(string bookmark)
        {
            XElement answer = Load(bookmark);
            if (answer != null)
            {
                Message?.Invoke(answer.Value);
            }
        }

        /// <summary>
        /// Items of an unknown type are skipped (null).
        /// </summary>
        private VTunerItem ReadItem(XElement e)
        {
            VTunerItem vti = new VTunerItem();
            vti.ItemType = (string)e.Element("ItemType");
            switch (vti.ItemType)
            {
                case "Dir":
                    vti.Name = (string)e.Element("Title");
                    vti.BURL = (string)e.Element("UrlDir");
                    break;
                case "ShowOnDemand":
                    vti.Name = (string)e.Element("ShowOnDemandName");
                    vti.BURL = (string)e.Element("ShowOnDemandURL");
                    vti.Logo = (string)e.Element("Logo");
                    break;
                case "ShowEpisode":
                    vti.Name = (string)e.Element("ShowEpisodeName");
                    vti.URL = (string)e.Element("ShowEpisodeURL");
                    vti.MIME = (string)e.Element("ShowMime");
                    vti.StationDesc = (string)e.Element("ShowDesc");
                    vti.Logo = (string)e.Element("Logo");
                    break;
                case "Station":
                    vti.Name = (string)e.Element("StationName");
                    vti.URL = (string)e.Element("StationUrl");
                    vti.StationDesc = (string)e.Element("StationDesc");
                    vti.Logo = (string)e.Element("Logo");
                    vti.StationFormat = (string)e.Element("StationFormat");
                    vti.StationBandWidth = (string)e.Element("StationBandWidth");
                    vti.MIME = (string)e.Element("StationMime");
                    vti.Bookmark = (string)e.Element("Bookmark");
                    break;
                default:
                    return null;
            }
            return vti;
        }

        /// <summary>
        /// GETs an XML answer; an error status still carries one. Null, with Message raised, when
        /// the request fails, the answer is no XML or it is an &lt;Error&gt;.
        /// </summary>
        private XElement Load(string url)
        {
            XElement x;
            try
            {
                WebResponse response;
                try
                {
                    response = WebRequest.Create(url).GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = ex.Response;
                }
                using (response)
                {
                    x = XElement.Load(response.GetResponseStream());
                }
            }
            catch (Exception ex)
            {
                Message?.Invoke(ex.Message);
                return null;
            }
            if (x.Name == "Error")
            {
                Message?.Invoke(x.Value);
                return null;
            }
            return x;
        }
    }
}
