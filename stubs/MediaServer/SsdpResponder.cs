// Stand-in part (shared by the stand-in servers): announces one UPnP root device by SSDP on one interface and answers M-SEARCH.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Ssdp
{
	public class SsdpResponder
	{
		private static readonly IPEndPoint kGroup = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
		private readonly IPAddress iAddress;
		private readonly string iDeviceType;
		private readonly string iUdn;
		private readonly string iLocation;
		private Socket iSocket;

		/// <summary>
		/// aAddress: the interface (e.g. "127.0.0.1"); aDeviceType: e.g. "urn:schemas-upnp-org:device:MediaServer:1";
		/// aUdn: "uuid:..."; aLocation: URL of the device description.
		/// </summary>
		public SsdpResponder(string aAddress, string aDeviceType, string aUdn, string aLocation)
		{
			iAddress = IPAddress.Parse(aAddress);
			iDeviceType = aDeviceType;
			iUdn = aUdn;
			iLocation = aLocation;
		}

		/// <summary>
		/// Joins the SSDP group on the interface only, sends ssdp:alive and answers searches on a background thread.
		/// </summary>
		public void Start()
		{
			iSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			iSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			iSocket.Bind(new IPEndPoint(IPAddress.Any, kGroup.Port));
			iSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(kGroup.Address, iAddress));
			iSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, iAddress.GetAddressBytes());
			Thread thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Start();
			Notify("ssdp:alive");
		}

		/// <summary>
		/// Sends ssdp:byebye and closes the socket.
		/// </summary>
		public void Stop()
		{
			Notify("ssdp:byebye");
			iSocket.Close();
		}

		private void Notify(string aNts)
		{
			foreach (string nt in new[] { "upnp:rootdevice", iUdn, iDeviceType })
			{
				string message = "NOTIFY * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nCACHE-CONTROL: max-age=1800\r\nLOCATION: " + iLocation +
					"\r\nNT: " + nt + "\r\nNTS: " + aNts + "\r\nSERVER: Linux/1.0 UPnP/1.0 StandIn/1.0\r\nUSN: " + Usn(nt) + "\r\n\r\n";
				iSocket.SendTo(Encoding.ASCII.GetBytes(message), kGroup);
			}
		}

		private string Usn(string aTarget)
		{
			return aTarget == iUdn ? iUdn : iUdn + "::" + aTarget;
		}

		private void Run()
		{
			byte[] buffer = new byte[4096];
			EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			try
			{
				while (true)
				{
					int count = iSocket.ReceiveFrom(buffer, ref from);
					string[] lines = Encoding.ASCII.GetString(buffer, 0, count).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
					if (lines.Length == 0 || !lines[0].StartsWith("M-SEARCH"))
					{
						continue;
					}
					foreach (string line in lines)
					{
						if (line.StartsWith("ST:", StringComparison.OrdinalIgnoreCase))
						{
							string st = line.Substring(3).Trim();
							if (st == "ssdp:all")
							{
								// An ssdp:all search gets a single answer here, for the device
								// type, while the UPnP device architecture has a device answer
								// once for each of its targets (root device, UDN, device type).
								st = iDeviceType;
							}
							if (st == "upnp:rootdevice" || st == iUdn || st == iDeviceType)
							{
								string response = "HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\nLOCATION: " + iLocation +
									"\r\nSERVER: Linux/1.0 UPnP/1.0 StandIn/1.0\r\nST: " + st + "\r\nUSN: " + Usn(st) + "\r\n\r\n";
								iSocket.SendTo(Encoding.ASCII.GetBytes(response), from);
							}
						}
					}
				}
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
			{
			}
		}
	}
}
