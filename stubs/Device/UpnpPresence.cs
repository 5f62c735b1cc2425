// Stand-in of the audio device: its UPnP renderer presence (SSDP, description XML with the vendor
// marker, model name and UDN, and the Product service's SetStandby action).
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Ssdp;

namespace Device
{
    static class UpnpPresence
    {
        const string DeviceType = "urn:schemas-upnp-org:device:MediaRenderer:1";
        const string Product = "urn:av-openhome-org:service:Product:1";
        static string udn;

        public static void Start()
        {
            // The same model, address and port give the same UDN, so a stored renderer stays valid.
            byte[] id = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Program.Model + "/" + Program.Address + ":" + Program.Port));
            udn = "uuid:" + new Guid(id);
            string root = "http://" + Program.Address + ":" + Program.HttpPort + "/";
            HttpLoop.Start(root, Answer, message => Program.Log("upnp: " + message));
            new SsdpResponder(Program.Address, DeviceType, udn, root + "description.xml").Start();
            Program.Log("upnp: renderer " + udn + " at " + root + "description.xml");
        }

        static void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod == "GET" && path == "/description.xml")
            {
                Reply(context, Description());
            }
            else if (context.Request.HttpMethod == "POST" && path == "/Product/control"
                && (context.Request.Headers["SOAPACTION"] ?? "").Contains("#SetStandby"))
            {
                XDocument request = XDocument.Load(context.Request.InputStream);
                XElement value = request.Root.Descendants().FirstOrDefault(e => e.Name.LocalName == "Value");
                Dev.SetStandby(value != null && (value.Value == "1" || value.Value == "true"));
                XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/";
                XNamespace u = Product;
                Reply(context, new XElement(s + "Envelope", new XAttribute(XNamespace.Xmlns + "s", s),
                    new XElement(s + "Body", new XElement(u + "SetStandbyResponse", new XAttribute(XNamespace.Xmlns + "u", u)))).ToString());
            }
            else
            {
                // The advertised SCPDURL and eventSubURL land here with 404, whereas a UPnP device
                // serves its service description and takes event subscriptions there; an unknown
                // action also gets a plain 404 instead of the SOAP fault a UPnP device returns.
                context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        static string Description()
        {
            XNamespace d = "urn:schemas-upnp-org:device-1-0";
            return new XElement(d + "root",
                new XElement(d + "specVersion", new XElement(d + "major", 1), new XElement(d + "minor", 0)),
                new XElement(d + "device",
                    new XElement(d + "deviceType", DeviceType),
                    new XElement(d + "friendlyName", Dev.FriendlyName),
                    new XElement(d + "manufacturer", "talvetia"),
                    new XElement(d + "manufacturerURL", "http://www.talvetia.de"),
                    new XElement(d + "modelName", Program.Model),
                    new XElement(d + "UDN", udn),
                    new XElement(d + "serviceList",
                        new XElement(d + "service",
                            new XElement(d + "serviceType", Product),
                            new XElement(d + "serviceId", "urn:av-openhome-org:serviceId:Product"),
                            new XElement(d + "SCPDURL", "/Product/scpd.xml"),
                            new XElement(d + "controlURL", "/Product/control"),
                            new XElement(d + "eventSubURL", "/Product/event"))))).ToString();
        }

        static void Reply(HttpListenerContext context, string xml)
        {
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + xml);
            context.Response.ContentType = "text/xml; charset=\"utf-8\"";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
