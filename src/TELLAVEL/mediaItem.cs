/*
 * One browse entry, built from a UPnP container, audio item or music track, from an error text, or
 * from given values. The UPnP constructors copy only the first value of each multi-valued field
 * and set folder and music to tell containers from tracks. ParentID records the browse ID the item
 * came from. The two MimeType methods turn a content URI or a protocol-info string into byte
 * format codes, and ConvMimeType turns a code into a label. Instances are XML-serializable apart
 * from Image.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Android.Graphics.Drawables;

namespace TELLAVEL
{
    [Serializable]
    public class mediaItem
    {
        /// <summary>
        /// Unlike the overload that takes a parent ID, this one leaves ParentID and ID unset and
        /// reads no duration.
        /// </summary>
        public mediaItem(Upnp.musicTrack item)
        {
            this.Name = item.Title;
            this.folder = false;
            this.music = true;
            // Each foreach with break takes only the first element; when the sequence is empty the
            // field keeps its default null.
            foreach (string st in item.AlbumArtUri)
            {
                this.AlbumArtURL = st;
                break;
            }
            // ContentURI and MIME come from the first resource only; MIME is derived from its
            // ProtocolInfo, not from the URI.
            foreach (Upnp.resource k in item.Res)
            {
                this.ContentURI = k.Uri;
                this.MIME = MimeType(k.ProtocolInfo);
                break;
            }
            foreach (string st in item.Album)
            {
                this.Album = st;
                break;
            }
            foreach (Upnp.artist ar in item.Artist)
            {
                this.Interpret = ar.Artist;
                break;
            }

        }

        /// <summary>
        /// MediaServer uses this for audio items that are not music tracks. It reads no album,
        /// artist or duration, and ID stays null.
        /// </summary>
        public mediaItem(Upnp.audioItem item, string pID)
        {
            this.Name = item.Title;
            this.ParentID = pID;
            this.folder = false;
            this.music = true;
            foreach (string st in item.AlbumArtUri)
            {
                this.AlbumArtURL = st;
                break;
            }
            foreach (Upnp.resource k in item.Res)
            {
                this.ContentURI = k.Uri;
                this.MIME = MimeType(k.ProtocolInfo);
                break;
            }

        }
        public mediaItem(Upnp.musicTrack item, string pID)
        {
            this.Name = item.Title;
            this.ParentID = pID;
            this.folder = false;
            this.music = true;
            foreach (string st in item.AlbumArtUri)
            {
                this.AlbumArtURL = st;
                break;
            }
            foreach (Upnp.resource k in item.Res)
            {
                this.ContentURI = k.Uri;
                this.MIME = MimeType(k.ProtocolInfo);
                break;
            }
            // Duration is scanned over every resource, so the last non-null duration wins, even
            // though URI and MIME came from the first resource. Text from the last dot on is cut,
            // so "0:03:45.000" becomes "0:03:45". Without a dot, strings of three or more
            // characters stay as they are and shorter ones become a single space.
            if (item.Res != null)
            {
                foreach (Upnp.resource k in item.Res)
                {
                    if (k != null)
                    {
                        if (k.Duration != null)
                        {
                            string check = k.Duration.ToString();
                            int index = check.LastIndexOf(".");
                            if (index != -1)
                            {
                                check = check.Substring(0, index);
                            }
                            else
                            {
                                if (check.Length >= 3)
                                {
                                    check = check;
                                }
                                else
                                {
                                    check = " ";
                                }
                            }
                            this.Duration = check;
                        }
                    }
                }

            }
            foreach (string st in item.Album)
            {
                this.Album = st;
                break;
            }
            foreach (Upnp.artist ar in item.Artist)
            {
                this.Interpret = ar.Artist;
                break;
            }
        }
        /// <summary>
        /// Only folder is set; MediaServer fills in ID and Name for the root container.
        /// </summary>
        public mediaItem() 
        {
            this.folder = false;
        }
        /// <summary>
        /// ID is taken from the container so it can be browsed later; AlbumArtURL stays null unless
        /// the container lists an art URI.
        /// </summary>
        public mediaItem(Upnp.container container)
        {
            this.folder = true;
            this.music = false;
            this.ID = container.Id;
            this.Name = container.Title;
            this.AlbumArtURL = null;
            foreach (string st in container.AlbumArtUri)
            {
                this.AlbumArtURL = st;
                break;
            }
        }
        /// <summary>
        /// The text becomes Name, and neither folder nor music is set; MediaServer uses this for a
        /// ServiceException description.
        /// </summary>
        public mediaItem(string fehler)
        {
            this.folder = false;
            this.music = false;
            this.Name = fehler;
            this.AlbumArtURL = null;
        }
        public mediaItem(Upnp.container container,string pID)
        {
            this.folder = true;
            this.music = false;
            this.ID = container.Id;
            this.ParentID = pID;
            this.Name = container.Title;
            this.AlbumArtURL = null;
            foreach (string st in container.AlbumArtUri)
            {
                this.AlbumArtURL = st;
                break;
            }
        }
       
        /// <summary>
        /// Values are stored as given: ParentID is "root", music stays false, and MIME is taken as
        /// passed rather than derived from the URL.
        /// </summary>
        public mediaItem(string name, string albumURL, string contenturl, bool isFolder,byte MIME)
        {
            this.Name = name;
            this.AlbumArtURL = albumURL;
            this.ContentURI = contenturl;
            this.MIME = MIME;
            ParentID = "root";
            folder = isFolder;
        }

        public string ID;
        public string ParentID;
        public string AlbumArtURL;
        public string AlbumBigArtURL;
        /// <summary>
        /// XmlIgnore keeps the Drawable out of XML serialization, so Image is null after
        /// deserializing.
        /// </summary>
        [XmlIgnore]
        public Drawable Image
        {
            get;
            set;
        }
        public string ContentURI;
        public string Album;
        public string Interpret;
        /// <summary>
        /// folder marks containers, which SelectFolder accepts for browsing; music marks audio
        /// entries.
        /// </summary>
        public bool folder;
        public bool music;
        public string Name;
        public byte MIME;
        public string Duration;
        public bool loading { get; set; }
        /// <summary>
        /// MediaServer sets this when a load of the container finishes, true only if the load was
        /// not aborted; BrowseBack then reuses the stored list.
        /// </summary>
        public bool completed;

        /// <summary>
        /// Matches upper-cased substrings of the whole ContentURI in a fixed order, and the first
        /// match wins. A folder name can therefore decide: ".../MP3/track.flac" gives 49, not 86.
        /// Several extensions share 83. With no match the current MIME is returned, and a null URI
        /// gives 0.
        /// </summary>
        public byte MimeType()
        {
            string x = ContentURI; 
            if (x != null)
            {
                x = x.ToUpper(); 
                if (x.Contains("MP3")) 
                {
                    return 49;
                }
                if (x.Contains("M3U"))
                {
                    return 50;
                }
                if (x.Contains("PLS"))
                {
                    return 51;
                }
                if (x.Contains("WAV"))
                {
                    return 52;
                }
                if (x.Contains("LPCM"))
                {
                    return 58;
                }
                if (x.Contains("WMA"))
                {
                    return 62;
                }
                
                if (x.Contains("WAX"))
                {
                    return 79;
                }
                if (x.Contains("WMV"))
                {
                    return 64;
                }
                if (x.Contains("WVX"))
                {
                    return 65;
                }
                if (x.Contains("VMX"))
                {
                    return 67;
                }
                if (x.Contains("WMZ"))
                {
                    return 68;
                }
                if (x.Contains("WMD"))
                {
                    return 69;
                }
                if (x.Contains("AAC"))
                {
                    return 83;
                }
                if (x.Contains("3GP"))
                {
                    return 83;
                }
                if (x.Contains("MP4"))
                {
                    return 83;
                }
                if (x.Contains("M4A"))
                {
                    return 83;
                }
                if (x.Contains("M4B"))
                {
                    return 83;
                }
                if (x.Contains("OGG"))
                {
                    return 85;
                }
                if (x.Contains("FLAC"))
                {
                    return 86;
                }
                if (x.Contains("AIF"))
                {
                    return 95;
                }
                return this.MIME;
            }
            return 0;
        }
        /// <summary>
        /// Maps a protocol-info string to the same byte codes. A null argument throws on ToLower.
        /// Unmatched types give 48, the code of an unknown stream, which ConvMimeType shows as
        /// "unknown".
        /// </summary>
        public byte MimeType(string protocolInfo)
        {
            // Matching is case-insensitive over the whole string, and the first hit in order wins;
            // for example "http-get:*:audio/x-flac:*" gives 86. The | operator evaluates both
            // Contains calls, with the same result as ||.
            protocolInfo = protocolInfo.ToLower();
            if (protocolInfo.Contains("audio/mpeg"))
            {
                return 49;
            }
            if (protocolInfo.Contains("audio/wav") | protocolInfo.Contains("audio/x-wav"))
            {
                return 52;
            }
            if (protocolInfo.Contains("audio/x-ms-wma"))
            {
                return 62;
            }
            if (protocolInfo.Contains("audio/mp4") | protocolInfo.Contains("audio/x-m4a"))
            {
                return 83;
            }
            if (protocolInfo.Contains("m4b"))
            {
                return 83;
            }
            if (protocolInfo.Contains("application/ogg"))
            {
                return 85;
            }
            if (protocolInfo.Contains("audio/x-flac") | protocolInfo.Contains("audio/flac"))
            {
                return 86;
            }
            return 48;
        }
        /// <summary>
        /// Same table as dbItem.ConvMimeType. Code 83 gives "AAC" and 84 gives "MP4/M4A/AAC", so
        /// items that MimeType codes for mp4, m4a or m4b show "AAC".
        /// </summary>
        public string ConvMimeType(int mime_code)
        {
            switch (mime_code)
            {
                case 30:
                    return "AIFF";
                case 49:
                    return "MP3";
                case 52:
                    return "WAV";
                case 62:
                    return "WMA";
                case 72:
                    return "LPCM L16";
                case 73:
                    return "LPCM L8";
                case 83:
                    return "AAC";
                case 84:
                    return "MP4/M4A/AAC";
                case 85:
                    return "OGG";
                case 86:
                    return "FLAC";
                case 95:
                    return "AIFF";
                case 96:
                    return "M4A/ALAC";
                case 97:
                    return "LPCM L24";

                default:
                    return "unknown";
            }
        }
    }
}
