// Stand-in (replacement of the UPnP toolkit): a UPnP device from its description XML, and its SOAP actions.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Linn.ControlPoint
{
	public class EventArgsDevice : EventArgs
	{
		public EventArgsDevice(Device aDevice)
		{
			Device = aDevice;
		}

		public Device Device { get; private set; }
	}

	public class Device
	{
		private static readonly XNamespace kDevice = "urn:schemas-upnp-org:device-1-0";
		private static readonly XNamespace kSoap = "http://schemas.xmlsoap.org/soap/envelope/";
		private static readonly XNamespace kControl = "urn:schemas-upnp-org:control-1-0";
		private readonly XElement iDevice;
		private readonly Uri iBase;

		internal Device(string aLocation, string aXml)
		{
			XElement root = XDocument.Parse(aXml).Root;
			iDevice = root.Element(kDevice + "device");
			iBase = new Uri((string)root.Element(kDevice + "URLBase") ?? aLocation);
			Location = aLocation;
			DeviceXml = aXml;
			IpAddress = new Uri(aLocation).Host;
			Type = (string)iDevice.Element(kDevice + "deviceType");
			Name = (string)iDevice.Element(kDevice + "friendlyName");
			Model = (string)iDevice.Element(kDevice + "modelName");
			Udn = (string)iDevice.Element(kDevice + "UDN");
		}

		public string Location { get; private set; }
		public string DeviceXml { get; private set; }
		public string IpAddress { get; private set; }
		public string Type { get; private set; }
		internal string Name { get; private set; }
		public string Model { get; private set; }
		public string Udn { get; private set; }

		/// <summary>
		/// GET over HTTP from the interface the event server runs on.
		/// </summary>
		internal static string Get(EventServer aEventServer, string aUrl)
		{
			int status;
			string body = Http(aEventServer, "GET", new Uri(aUrl), "", "", out status);
			if (status != 200)
			{
				throw new IOException("HTTP " + status + " for " + aUrl);
			}
			return body;
		}

		/// <summary>
		/// Invokes a SOAP action on the service and returns the action's response element.
		/// Network errors and SOAP faults come back as ServiceException.
		/// </summary>
		internal XElement Invoke(EventServer aEventServer, string aServiceType, string aAction, params XElement[] aArguments)
		{
			XElement service = iDevice.Descendants(kDevice + "service").FirstOrDefault(s => (string)s.Element(kDevice + "serviceType") == aServiceType);
			if (service == null)
			{
				throw new ServiceException(Name + " has no service " + aServiceType);
			}
			XNamespace u = aServiceType;
			XElement envelope = new XElement(kSoap + "Envelope",
				new XAttribute(XNamespace.Xmlns + "s", kSoap),
				new XAttribute(kSoap + "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/"),
				new XElement(kSoap + "Body", new XElement(u + aAction, new XAttribute(XNamespace.Xmlns + "u", u), aArguments)));
			try
			{
				int status;
				string body = Http(aEventServer, "POST", new Uri(iBase, (string)service.Element(kDevice + "controlURL")),
					"Content-Type: text/xml; charset=\"utf-8\"\r\nSOAPACTION: \"" + aServiceType + "#" + aAction + "\"\r\n", envelope.ToString(SaveOptions.DisableFormatting), out status);
				if (status == 200)
				{
					return XDocument.Parse(body).Descendants(u + (aAction + "Response")).First();
				}
				// The UPnP error of a SOAP fault ("701: No such object"), else the HTTP status.
				XElement error = body.Contains("UPnPError") ? XDocument.Parse(body).Descendants(kControl + "UPnPError").First() : null;
				throw new ServiceException(error == null ? "HTTP " + status : (string)error.Element(kControl + "errorCode") + ": " + (string)error.Element(kControl + "errorDescription"));
			}
			catch (Exception e) when (e is SocketException || e is IOException || e is XmlException || e is InvalidOperationException)
			{
				throw new ServiceException(e.Message);
			}
		}

		/// <summary>
		/// One HTTP/1.0 exchange on its own socket, bound to the interface the event server runs on; returns the body.
		/// </summary>
		private static string Http(EventServer aEventServer, string aMethod, Uri aUri, string aHeaders, string aBody, out int aStatus)
		{
			using (TcpClient client = new TcpClient(new IPEndPoint(aEventServer.Interface, 0)))
			{
				client.Connect(aUri.Host, aUri.Port);
				byte[] body = Encoding.UTF8.GetBytes(aBody);
				byte[] head = Encoding.ASCII.GetBytes(aMethod + " " + aUri.PathAndQuery + " HTTP/1.0\r\nHost: " + aUri.Authority + "\r\n" + aHeaders + "Content-Length: " + body.Length + "\r\n\r\n");
				NetworkStream stream = client.GetStream();
				stream.Write(head, 0, head.Length);
				stream.Write(body, 0, body.Length);
				MemoryStream reply = new MemoryStream();
				stream.CopyTo(reply);
				string text = Encoding.UTF8.GetString(reply.ToArray());
				int split = text.IndexOf("\r\n\r\n");
				if (split < 0 || !int.TryParse(text.Split(' ')[1], out aStatus))
				{
					throw new IOException("no HTTP reply from " + aUri);
				}
				return text.Substring(split + 4);
			}
		}
	}
}
