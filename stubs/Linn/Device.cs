// Stand-in (replacement of the UPnP toolkit): a UPnP device from its description XML, and its SOAP actions.
using System;
using System.IO;
using System.Linq;
using System.Net;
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
			using (WebResponse response = Request(aEventServer, aUrl).GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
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
			HttpWebRequest request = Request(aEventServer, new Uri(iBase, (string)service.Element(kDevice + "controlURL")).ToString());
			request.Method = "POST";
			request.ContentType = "text/xml; charset=\"utf-8\"";
			request.Headers.Add("SOAPACTION", "\"" + aServiceType + "#" + aAction + "\"");
			try
			{
				using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
				{
					writer.Write(envelope.ToString(SaveOptions.DisableFormatting));
				}
				using (WebResponse response = request.GetResponse())
				{
					return XDocument.Load(response.GetResponseStream()).Descendants(u + (aAction + "Response")).First();
				}
			}
			catch (WebException e)
			{
				throw new ServiceException(Fault(e));
			}
			catch (Exception e) when (e is IOException || e is XmlException || e is InvalidOperationException)
			{
				throw new ServiceException(e.Message);
			}
		}

		/// <summary>
		/// The UPnP error of a SOAP fault ("701: No such object"), else the network error.
		/// </summary>
		private static string Fault(WebException aException)
		{
			try
			{
				XElement error = XDocument.Load(aException.Response.GetResponseStream()).Descendants(kControl + "UPnPError").First();
				return (string)error.Element(kControl + "errorCode") + ": " + (string)error.Element(kControl + "errorDescription");
			}
			catch (Exception)
			{
				return aException.Message;
			}
		}

		private static HttpWebRequest Request(EventServer aEventServer, string aUrl)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(aUrl);
			request.ServicePoint.BindIPEndPointDelegate = (point, remote, retry) => new IPEndPoint(aEventServer.Interface, 0);
			return request;
		}
	}
}
