// Stand-in (replacement of the UPnP toolkit): SSDP discovery (M-SEARCH and NOTIFY) on one interface; a device is
// announced once its description XML has been fetched over HTTP, and removed on ssdp:byebye or when discovery stops.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Linn.ControlPoint
{
	public class EventServer
	{
		private static readonly IPEndPoint kGroup = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
		private readonly object iLock = new object();
		private readonly Dictionary<string, Device> iDevices = new Dictionary<string, Device>();
		private readonly List<string> iPending = new List<string>();
		private Socket iMulticast;
		private Socket iUnicast;
		private int iGeneration;

		public event EventHandler<EventArgsDevice> DeviceAdded;
		public event EventHandler<EventArgsDevice> DeviceRemoved;

		internal IPAddress Interface { get; private set; }

		/// <summary>
		/// Starts listening on the interface when stopped, then searches for root devices.
		/// </summary>
		public void Start(IPAddress aInterface)
		{
			lock (iLock)
			{
				if (iUnicast == null)
				{
					Interface = aInterface;
					iMulticast = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					iMulticast.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
					iMulticast.Bind(new IPEndPoint(IPAddress.Any, kGroup.Port));
					iMulticast.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(kGroup.Address, aInterface));
					iUnicast = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					iUnicast.Bind(new IPEndPoint(aInterface, 0));
					iUnicast.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, aInterface.GetAddressBytes());
					Receive(iMulticast);
					Receive(iUnicast);
				}
				byte[] search = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 1\r\nST: upnp:rootdevice\r\n\r\n");
				iUnicast.SendTo(search, kGroup);
			}
		}

		/// <summary>
		/// Closes the sockets; every known device is removed.
		/// </summary>
		public void Stop()
		{
			List<Device> removed;
			lock (iLock)
			{
				if (iUnicast == null)
				{
					return;
				}
				iMulticast.Close();
				iUnicast.Close();
				iMulticast = null;
				iUnicast = null;
				iGeneration++;
				iPending.Clear();
				removed = new List<Device>(iDevices.Values);
				iDevices.Clear();
			}
			foreach (Device device in removed)
			{
				DeviceRemoved?.Invoke(this, new EventArgsDevice(device));
			}
		}

		private void Receive(Socket aSocket)
		{
			Thread thread = new Thread(() =>
			{
				byte[] buffer = new byte[4096];
				EndPoint from = new IPEndPoint(IPAddress.Any, 0);
				try
				{
					while (true)
					{
						int count = aSocket.ReceiveFrom(buffer, ref from);
						Handle(Encoding.ASCII.GetString(buffer, 0, count));
					}
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
				{
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// NOTIFY (alive or byebye) and search responses; M-SEARCH of other control points is ignored.
		/// </summary>
		private void Handle(string aMessage)
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();
			string[] lines = aMessage.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string line in lines)
			{
				int colon = line.IndexOf(':');
				if (colon > 0)
				{
					headers[line.Substring(0, colon).Trim().ToUpperInvariant()] = line.Substring(colon + 1).Trim();
				}
			}
			string usn, location, nts;
			if (!headers.TryGetValue("USN", out usn))
			{
				return;
			}
			string udn = usn.Split(new[] { "::" }, StringSplitOptions.None)[0];
			headers.TryGetValue("LOCATION", out location);
			headers.TryGetValue("NTS", out nts);
			if (lines[0].StartsWith("NOTIFY") && nts == "ssdp:byebye")
			{
				ByeBye(udn);
			}
			else if ((lines[0].StartsWith("NOTIFY") && nts == "ssdp:alive") || lines[0].StartsWith("HTTP/1.1 200"))
			{
				Alive(udn, location);
			}
		}

		private void Alive(string aUdn, string aLocation)
		{
			int generation;
			lock (iLock)
			{
				if (iUnicast == null || aLocation == null || iDevices.ContainsKey(aUdn) || iPending.Contains(aUdn))
				{
					return;
				}
				iPending.Add(aUdn);
				generation = iGeneration;
			}
			new Thread(() =>
			{
				Device device = null;
				try
				{
					device = new Device(aLocation, Device.Get(this, aLocation));
				}
				catch (Exception e)
				{
					UserLog.WriteLine("EventServer: description of " + aUdn + " at " + aLocation + " failed: " + e.Message);
				}
				lock (iLock)
				{
					if (generation != iGeneration)
					{
						return;
					}
					iPending.Remove(aUdn);
					if (device == null)
					{
						return;
					}
					iDevices[aUdn] = device;
				}
				DeviceAdded?.Invoke(this, new EventArgsDevice(device));
			}) { IsBackground = true }.Start();
		}

		private void ByeBye(string aUdn)
		{
			Device device;
			lock (iLock)
			{
				if (!iDevices.TryGetValue(aUdn, out device))
				{
					return;
				}
				iDevices.Remove(aUdn);
			}
			DeviceRemoved?.Invoke(this, new EventArgsDevice(device));
		}
	}
}
