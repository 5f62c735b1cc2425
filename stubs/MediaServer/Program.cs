// Stand-in: a small UPnP media server; announces itself by SSDP, serves its description, ContentDirectory Browse and the files of one folder.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Ssdp;

namespace MediaServer
{
	public static class Program
	{
		private const string kDeviceType = "urn:schemas-upnp-org:device:MediaServer:1";

		public static void Main()
		{
			string address = Setting("MEDIASERVER_ADDRESS", "127.0.0.1");
			string folder = Path.GetFullPath(Setting("MEDIASERVER_FOLDER", "stubs/MediaServer/sample")).TrimEnd('/');
			string root = "http://" + address + ":" + Setting("MEDIASERVER_PORT", "49200") + "/";
			string udn = "uuid:" + new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(root + folder)));
			ContentDirectory directory = new ContentDirectory(folder, root + "content/");
			string description = Description(udn, "Media Server (" + Path.GetFileName(folder) + ")");

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(root);
			listener.Start();
			SsdpResponder ssdp = new SsdpResponder(address, kDeviceType, udn, root + "description.xml");
			ssdp.Start();
			Console.CancelKeyPress += (s, e) => ssdp.Stop();
			Console.WriteLine("MediaServer: " + folder + " at " + root);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(o => Serve(context, directory, description));
			}
		}

		private static string Setting(string aName, string aDefault)
		{
			return Environment.GetEnvironmentVariable(aName) ?? aDefault;
		}

		private static string Description(string aUdn, string aName)
		{
			XNamespace d = "urn:schemas-upnp-org:device-1-0";
			return new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement(d + "root",
				new XElement(d + "specVersion", new XElement(d + "major", 1), new XElement(d + "minor", 0)),
				new XElement(d + "device",
					new XElement(d + "deviceType", kDeviceType),
					new XElement(d + "friendlyName", aName),
					new XElement(d + "manufacturer", "Stand-in"),
					new XElement(d + "modelName", "MediaServer stand-in"),
					new XElement(d + "UDN", aUdn),
					new XElement(d + "serviceList", new XElement(d + "service",
						new XElement(d + "serviceType", ContentDirectory.kService),
						new XElement(d + "serviceId", "urn:upnp-org:serviceId:ContentDirectory"),
						new XElement(d + "controlURL", "/control")))))).ToString();
		}

		private static void Serve(HttpListenerContext aContext, ContentDirectory aDirectory, string aDescription)
		{
			HttpListenerRequest request = aContext.Request;
			HttpListenerResponse response = aContext.Response;
			try
			{
				string path = request.Url.AbsolutePath;
				byte[] body = null;
				if (request.HttpMethod == "GET" && path == "/description.xml")
				{
					response.ContentType = "text/xml; charset=\"utf-8\"";
					body = Encoding.UTF8.GetBytes(aDescription);
				}
				else if (request.HttpMethod == "POST" && path == "/control")
				{
					int status;
					string soap = aDirectory.Control(new StreamReader(request.InputStream).ReadToEnd(), out status);
					response.StatusCode = status;
					response.ContentType = "text/xml; charset=\"utf-8\"";
					body = Encoding.UTF8.GetBytes(soap);
				}
				else if ((request.HttpMethod == "GET" || request.HttpMethod == "HEAD") && path.StartsWith("/content/"))
				{
					string file = aDirectory.File(Uri.UnescapeDataString(path.Substring("/content/".Length)));
					if (file != null)
					{
						response.ContentType = ContentDirectory.Mime(file);
						body = File.ReadAllBytes(file);
					}
				}
				if (body == null)
				{
					response.StatusCode = 404;
					body = new byte[0];
				}
				Console.WriteLine(request.HttpMethod + " " + path + " " + response.StatusCode);
				response.ContentLength64 = body.Length;
				if (request.HttpMethod != "HEAD")
				{
					response.OutputStream.Write(body, 0, body.Length);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(request.HttpMethod + " " + request.Url + ": " + e.Message);
			}
			finally
			{
				response.Close();
			}
		}
	}
}
