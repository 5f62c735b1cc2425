// Stand-in: the media server's ContentDirectory; Browse answers in DIDL-Lite computed from the folder it serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MediaServer
{
	/// <summary>
	/// Object "0" is the folder; other ids are paths relative to it ("Jazz/Anna Vale - Late Train.mp3").
	/// Sub-folders are containers, audio files music tracks ("Artist - Title.ext", album = folder name).
	/// </summary>
	public class ContentDirectory
	{
		public const string kService = "urn:schemas-upnp-org:service:ContentDirectory:1";
		private static readonly XNamespace kSoap = "http://schemas.xmlsoap.org/soap/envelope/";
		private static readonly XNamespace kDidl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
		private static readonly XNamespace kDc = "http://purl.org/dc/elements/1.1/";
		private static readonly XNamespace kUpnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";
		private static readonly Dictionary<string, string> kMime = new Dictionary<string, string>
		{
			{ ".mp3", "audio/mpeg" }, { ".wav", "audio/wav" }, { ".flac", "audio/x-flac" }, { ".m4a", "audio/mp4" },
			{ ".wma", "audio/x-ms-wma" }, { ".ogg", "application/ogg" }, { ".jpg", "image/jpeg" }, { ".png", "image/png" }
		};
		private readonly string iFolder;
		private readonly string iContentUrl;

		public ContentDirectory(string aFolder, string aContentUrl)
		{
			iFolder = aFolder;
			iContentUrl = aContentUrl;
		}

		public static string Mime(string aPath)
		{
			string mime;
			return kMime.TryGetValue(Path.GetExtension(aPath).ToLowerInvariant(), out mime) ? mime : "application/octet-stream";
		}

		/// <summary>
		/// The file or folder at a path relative to the served folder, or null when there is none inside it.
		/// </summary>
		public string File(string aRelative)
		{
			string path = Path.GetFullPath(Path.Combine(iFolder, aRelative));
			return path.StartsWith(iFolder + "/") && (System.IO.File.Exists(path) || Directory.Exists(path)) ? path : null;
		}

		/// <summary>
		/// Answers a SOAP request with the response envelope and its HTTP status (500 with a UPnP error).
		/// </summary>
		public string Control(string aRequest, out int aStatus)
		{
			aStatus = 500;
			XElement action;
			string id;
			int start, count;
			try
			{
				action = XDocument.Parse(aRequest).Descendants(kSoap + "Body").Elements().First();
				id = (string)action.Element("ObjectID");
				start = (int)action.Element("StartingIndex");
				count = (int)action.Element("RequestedCount");
			}
			catch (Exception)
			{
				return Fault(402, "Invalid Args");
			}
			string path = id == "0" ? iFolder : File(id);
			if (path == null || !Directory.Exists(path))
			{
				return Fault(701, "No such object");
			}
			List<string> children = Children(path);
			int total = children.Count;
			List<string> objects = children.Skip(start).Take(count == 0 ? total : count).ToList();
			XElement didl = new XElement(kDidl + "DIDL-Lite",
				new XAttribute(XNamespace.Xmlns + "dc", kDc), new XAttribute(XNamespace.Xmlns + "upnp", kUpnp),
				objects.Select(Object));
			aStatus = 200;
			XNamespace u = kService;
			return Envelope(new XElement(u + "BrowseResponse", new XAttribute(XNamespace.Xmlns + "u", u),
				new XElement("Result", didl.ToString(SaveOptions.DisableFormatting)),
				new XElement("NumberReturned", objects.Count),
				new XElement("TotalMatches", total),
				new XElement("UpdateID", 1)));
		}

		private static string Envelope(XElement aBody)
		{
			return new XElement(kSoap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", kSoap),
				new XAttribute(kSoap + "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/"),
				new XElement(kSoap + "Body", aBody)).ToString(SaveOptions.DisableFormatting);
		}

		private static string Fault(int aCode, string aDescription)
		{
			XNamespace c = "urn:schemas-upnp-org:control-1-0";
			return Envelope(new XElement(kSoap + "Fault",
				new XElement("faultcode", "s:Client"),
				new XElement("faultstring", "UPnPError"),
				new XElement("detail", new XElement(c + "UPnPError",
					new XElement(c + "errorCode", aCode),
					new XElement(c + "errorDescription", aDescription)))));
		}

		/// <summary>
		/// Sub-folders, then audio files, each sorted by name.
		/// </summary>
		private static List<string> Children(string aFolder)
		{
			List<string> folders = Directory.GetDirectories(aFolder).OrderBy(f => f, StringComparer.Ordinal).ToList();
			folders.AddRange(Directory.GetFiles(aFolder).Where(IsAudio).OrderBy(f => f, StringComparer.Ordinal));
			return folders;
		}

		private static bool IsAudio(string aPath)
		{
			string mime = Mime(aPath);
			return mime.StartsWith("audio/") || mime == "application/ogg";
		}

		private string Id(string aPath)
		{
			return aPath == iFolder ? "0" : aPath.Substring(iFolder.Length + 1);
		}

		private string Url(string aPath)
		{
			return iContentUrl + string.Join("/", Id(aPath).Split('/').Select(Uri.EscapeDataString));
		}

		/// <summary>
		/// The folder's album art: its first .jpg or .png file.
		/// </summary>
		private XElement Art(string aFolder)
		{
			string art = Directory.GetFiles(aFolder).Where(f => Mime(f).StartsWith("image/")).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
			return art == null ? null : new XElement(kUpnp + "albumArtURI", Url(art));
		}

		private XElement Object(string aPath)
		{
			string folder = Path.GetDirectoryName(aPath);
			string parent = aPath == iFolder ? "-1" : Id(folder);
			if (Directory.Exists(aPath))
			{
				return new XElement(kDidl + "container",
					new XAttribute("id", Id(aPath)), new XAttribute("parentID", parent), new XAttribute("restricted", 1),
					new XAttribute("childCount", Children(aPath).Count),
					new XElement(kDc + "title", Path.GetFileName(aPath)),
					new XElement(kUpnp + "class", "object.container.storageFolder"),
					Art(aPath));
			}
			string name = Path.GetFileNameWithoutExtension(aPath);
			int dash = name.IndexOf(" - ");
			XElement res = new XElement(kDidl + "res",
				new XAttribute("protocolInfo", "http-get:*:" + Mime(aPath) + ":*"),
				new XAttribute("size", new FileInfo(aPath).Length),
				Url(aPath));
			string duration = Duration(aPath);
			if (duration != null)
			{
				res.Add(new XAttribute("duration", duration));
			}
			return new XElement(kDidl + "item",
				new XAttribute("id", Id(aPath)), new XAttribute("parentID", parent), new XAttribute("restricted", 1),
				new XElement(kDc + "title", dash > 0 ? name.Substring(dash + 3) : name),
				dash > 0 ? new XElement(kUpnp + "artist", name.Substring(0, dash)) : null,
				folder == iFolder ? null : new XElement(kUpnp + "album", Path.GetFileName(folder)),
				new XElement(kUpnp + "class", "object.item.audioItem.musicTrack"),
				Art(folder),
				res);
		}

		/// <summary>
		/// The length from the file's ID3v2 TLEN frame (milliseconds) as H:MM:SS.fff, or null when it has none.
		/// </summary>
		private static string Duration(string aPath)
		{
			using (FileStream stream = System.IO.File.OpenRead(aPath))
			{
				byte[] header = new byte[10];
				if (stream.Read(header, 0, 10) < 10 || Encoding.ASCII.GetString(header, 0, 3) != "ID3")
				{
					return null;
				}
				byte[] tag = new byte[(header[6] << 21) | (header[7] << 14) | (header[8] << 7) | header[9]];
				int length = stream.Read(tag, 0, tag.Length);
				for (int i = 0; i + 10 <= length && tag[i] != 0; )
				{
					// frame: id (4), size (4, big endian; 7 bits a byte in ID3v2.4), flags (2)
					int size = header[3] == 4
						? (tag[i + 4] << 21) | (tag[i + 5] << 14) | (tag[i + 6] << 7) | tag[i + 7]
						: (tag[i + 4] << 24) | (tag[i + 5] << 16) | (tag[i + 6] << 8) | tag[i + 7];
					long ms;
					if (Encoding.ASCII.GetString(tag, i, 4) == "TLEN" && size > 1 && i + 10 + size <= length
						&& long.TryParse(Encoding.ASCII.GetString(tag, i + 11, size - 1).TrimEnd('\0'), out ms))
					{
						TimeSpan time = TimeSpan.FromMilliseconds(ms);
						return string.Format("{0}:{1:00}:{2:00}.{3:000}", (int)time.TotalHours, time.Minutes, time.Seconds, time.Milliseconds);
					}
					i += 10 + size;
				}
				return null;
			}
		}
	}
}
