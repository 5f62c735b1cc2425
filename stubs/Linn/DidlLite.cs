// Stand-in (replacement of the UPnP toolkit): the DIDL-Lite object model, parsed from a Browse result.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Upnp
{
	public class upnpObject
	{
		public string Id { get; internal set; }
		public string Title { get; internal set; }
		public List<string> AlbumArtUri { get; } = new List<string>();
	}

	public class container : upnpObject
	{
	}

	public class audioItem : upnpObject
	{
		public List<resource> Res { get; } = new List<resource>();
	}

	public class musicTrack : audioItem
	{
		public List<string> Album { get; } = new List<string>();
		public List<artist> Artist { get; } = new List<artist>();
	}

	public class resource
	{
		public string Uri { get; internal set; }
		public string ProtocolInfo { get; internal set; }
		public string Duration { get; internal set; }
	}

	public class artist
	{
		public string Artist { get; internal set; }
	}

	/// <summary>
	/// Containers, audio items and music tracks of a DIDL-Lite document; other classes are left out.
	/// </summary>
	public class DidlLite : List<upnpObject>
	{
		private static readonly XNamespace kDidl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
		private static readonly XNamespace kDc = "http://purl.org/dc/elements/1.1/";
		private static readonly XNamespace kUpnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";

		public DidlLite()
		{
		}

		internal DidlLite(string aXml)
		{
			foreach (XElement e in XDocument.Parse(aXml).Root.Elements())
			{
				string cls = (string)e.Element(kUpnp + "class") ?? "";
				upnpObject o;
				if (cls.StartsWith("object.container"))
				{
					o = new container();
				}
				else if (cls.StartsWith("object.item.audioItem.musicTrack"))
				{
					musicTrack track = new musicTrack();
					foreach (XElement album in e.Elements(kUpnp + "album"))
					{
						track.Album.Add(album.Value);
					}
					foreach (XElement artist in e.Elements(kUpnp + "artist"))
					{
						track.Artist.Add(new artist { Artist = artist.Value });
					}
					o = track;
				}
				else if (cls.StartsWith("object.item.audioItem"))
				{
					o = new audioItem();
				}
				else
				{
					continue;
				}
				o.Id = (string)e.Attribute("id");
				o.Title = (string)e.Element(kDc + "title");
				foreach (XElement art in e.Elements(kUpnp + "albumArtURI"))
				{
					o.AlbumArtUri.Add(art.Value);
				}
				if (o is audioItem item)
				{
					foreach (XElement res in e.Elements(kDidl + "res"))
					{
						item.Res.Add(new resource { Uri = res.Value.Trim(), ProtocolInfo = (string)res.Attribute("protocolInfo"), Duration = (string)res.Attribute("duration") });
					}
				}
				Add(o);
			}
		}
	}
}
