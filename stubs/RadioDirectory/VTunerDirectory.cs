// Stand-in of the vTuner directory: answers the XML lists vTunerBrowser loads (login, directories,
// stations, on-demand shows, per-MAC favourites) from a small catalogue, and the streams' heads.
// A MAC is 12 hex digits (":" and "-" ignored).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace RadioDirectory
{
    public static class VTunerDirectory
    {
        // id, name, genre (its format), country, kbps, MIME, description
        static readonly string[][] Stations =
        {
            new[] { "101", "Blue Note Radio", "Jazz", "Germany", "128", "MP3", "Jazz classics" },
            new[] { "102", "Cool Cats", "Jazz", "France", "64", "AAC", "Modern jazz" },
            new[] { "103", "Daily Headlines", "News", "United Kingdom", "48", "MP3", "News every hour" },
            new[] { "104", "Rheinwelle", "Rock", "Germany", "192", "OGG", "Rock and more" },
            new[] { "105", "Radio Lumière", "Classical", "France", "256", "FLAC", "Orchestra and chamber music" },
            new[] { "106", "Harbour FM", "Rock", "United Kingdom", "128", "WMA", "Guitar music" },
        };

        // id, name, description, number of episodes
        static readonly string[][] Shows =
        {
            new[] { "201", "Jazz Portraits", "A musician a week", "3" },
            new[] { "202", "Science Hour", "Questions and answers", "2" },
        };

        static readonly byte[] Logo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        static readonly Dictionary<string, List<string>> favourites = new Dictionary<string, List<string>>();

        public static void Start(string address, int port)
        {
            HttpLoop.Start("http://" + address + ":" + port + "/", Answer, message => Console.WriteLine("vTuner: " + message));
        }

        static void Answer(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            Console.WriteLine("vTuner: " + ctx.Request.Url.PathAndQuery);
            if (path.StartsWith("/logo/"))
            {
                ctx.Response.ContentType = "image/png";
                // Every logo path gets these same bytes, whichever station or show it names.
                ctx.Response.Close(Logo, false);
                return;
            }
            if (path.StartsWith("/stream/"))
            {
                // A station is live (no length); an episode lasts 30 minutes at the device's assumed 16 kB/s.
                ctx.Response.ContentType = "audio/" + path.Substring(path.LastIndexOf('.') + 1);
                if (path.Contains("-"))
                    ctx.Response.ContentLength64 = 1800 * 16000;
                else
                    ctx.Response.SendChunked = true;
                // Only these headers go back, with no audio bytes after them, unlike a real
                // station or episode stream.
                ctx.Response.Close();
                return;
            }

            string mac = Regex.Replace(ctx.Request.QueryString["mac"] ?? "", "[:-]", "").ToUpper();
            string id = ctx.Request.QueryString["id"] ?? "";
            int status = 200;
            XElement answer = null;
            if (!Regex.IsMatch(mac, "^[0-9A-F]{12}$"))
            {
                status = 403;
                answer = new XElement("Error", mac == "" ? "No MAC given" : "Unknown device " + mac);
            }
            else
            {
                if (!favourites.ContainsKey(mac))
                {
                    favourites[mac] = new List<string>();
                }
                List<string> favs = favourites[mac];
                string url = "http://" + ctx.Request.Url.Authority;
                string list = url + "/list?mac=" + mac + "&id=";
                Func<string[], XElement> station = s => new XElement("Item",
                    new XElement("ItemType", "Station"),
                    new XElement("StationName", s[1]),
                    new XElement("StationUrl", url + "/stream/" + s[0] + "." + s[5].ToLower()),
                    new XElement("StationDesc", s[6]),
                    new XElement("Logo", url + "/logo/" + s[0] + ".png"),
                    new XElement("StationFormat", s[2]),
                    new XElement("StationBandWidth", s[4]),
                    new XElement("StationMime", s[5]),
                    new XElement("Bookmark", url + "/bookmark?mac=" + mac + "&action=" + (favs.Contains(s[0]) ? "RemoveFavs" : "AddFav") + "&id=" + s[0]));
                Func<string, string, XElement> dir = (title, to) => new XElement("Item",
                    new XElement("ItemType", "Dir"),
                    new XElement("Title", title),
                    new XElement("UrlDir", list + Uri.EscapeDataString(to)));

                IEnumerable<XElement> items = null;
                string[] show = Shows.FirstOrDefault(s => "show." + s[0] == id);
                string[] bookmarked = Stations.FirstOrDefault(s => s[0] == id);
                switch (path)
                {
                    case "/login":
                        answer = new XElement("Login", "OK");
                        break;
                    case "/favorites":
                        items = favs.Select(f => station(Stations.First(s => s[0] == f)));
                        break;
                    case "/bookmark":
                        if (bookmarked == null)
                        {
                            status = 404;
                            answer = new XElement("Error", "Unknown station " + id);
                        }
                        else if (ctx.Request.QueryString["action"] == "AddFav")
                        {
                            if (!favs.Contains(id))
                            {
                                favs.Add(id);
                            }
                            answer = new XElement("Message", "added: " + bookmarked[1]);
                        }
                        else
                        {
                            favs.Remove(id);
                            answer = new XElement("Message", "removed: " + bookmarked[1]);
                        }
                        break;
                    case "/list":
                        if (id == "")
                        {
                            items = new[] { dir("Genres", "genres"), dir("Countries", "countries"), dir("On Demand", "shows") };
                        }
                        else if (id == "genres" || id == "countries")
                        {
                            int field = id == "genres" ? 2 : 3;
                            items = Stations.Select(s => s[field]).Distinct().Select(g => dir(g, id + "." + g));
                        }
                        else if (id.StartsWith("genres.") || id.StartsWith("countries."))
                        {
                            int field = id.StartsWith("genres.") ? 2 : 3;
                            items = Stations.Where(s => id.Substring(id.IndexOf('.') + 1) == s[field]).Select(station);
                        }
                        else if (id == "shows")
                        {
                            items = Shows.Select(s => new XElement("Item",
                                new XElement("ItemType", "ShowOnDemand"),
                                new XElement("ShowOnDemandName", s[1]),
                                new XElement("ShowOnDemandURL", list + "show." + s[0]),
                                new XElement("Logo", url + "/logo/" + s[0] + ".png")));
                        }
                        else if (show != null)
                        {
                            items = Enumerable.Range(1, int.Parse(show[3])).Select(n => new XElement("Item",
                                new XElement("ItemType", "ShowEpisode"),
                                new XElement("ShowEpisodeName", show[1] + " " + n),
                                new XElement("ShowEpisodeURL", url + "/stream/" + show[0] + "-" + n + ".mp3"),
                                new XElement("ShowMime", "MP3"),
                                new XElement("ShowDesc", show[2]),
                                new XElement("Logo", url + "/logo/" + show[0] + ".png")));
                        }
                        break;
                }
                if (answer == null)
                {
                    if (items == null)
                    {
                        status = 404;
                        answer = new XElement("Error", "No list " + path + " " + id);
                    }
                    else
                    {
                        answer = new XElement("ListOfItems", items);
                    }
                }
            }

            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.Close(Encoding.UTF8.GetBytes(answer.ToString()), false);
        }
    }
}
