/*
 * Sets up UPnP discovery for the app. OnCreate records the device's Wi-Fi address and builds one
 * EventServer. House and Library both subscribe to that server, so every device event reaches both
 * models. Start and Stop drive the server, and the timer calls Start with the stored address
 * repeatedly until TimerStop or ConnectStop. Library keeps a locked list of media servers, adds
 * and removes entries as the server reports devices, and forwards each change as its own event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using Android.App;
using Android.Net.Wifi;
using Android.Runtime;
using Android.Text.Format;
using Linn;
using Linn.ControlPoint;
using Linn.Topology;

namespace GarneTia
{
	/// <summary>
	/// The Application object: owns the UPnP models and runs discovery on the Wi-Fi address. The timer started by
	/// TimerStart starts discovery when it is stopped and searches again every period.
	/// </summary>
	[Application]
	public class Stack : ApplicationDroid
	{
		private const int kSearchPeriod = 30000;

		public static string iIpAddress;
		public EventServer iEventServer;
		public House House;
		public Library Library;
		private Timer iTimer;

		public Stack(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
		{
		}

		public override void OnCreate()
		{
			base.OnCreate();
			WifiManager wifi = (WifiManager)GetSystemService(WifiService);
			// ConnectionInfo.IpAddress is an int that Formatter turns into dotted text, which
			// Start later parses back with IPAddress.Parse.
			iIpAddress = Formatter.FormatIpAddress(wifi.ConnectionInfo.IpAddress);
			iEventServer = new EventServer();
			House = new House(iEventServer);
			Library = new Library(iEventServer);
		}

		public void Start(string aIpAddress)
		{
			iEventServer.Start(IPAddress.Parse(aIpAddress));
		}

		public void Stop()
		{
			iEventServer.Stop();
		}

		public void TimerStart()
		{
			lock (this)
			{
				if (iTimer == null)
				{
					// Due time 0 makes the first Start run at once on a thread-pool thread, then
					// every kSearchPeriod ms. The lock and null check stop a second call from
					// creating another timer.
					iTimer = new Timer(o => Start(iIpAddress), null, 0, kSearchPeriod);
				}
			}
		}

		public void TimerStop()
		{
			lock (this)
			{
				if (iTimer != null)
				{
					iTimer.Dispose();
					iTimer = null;
				}
			}
		}

		public void ConnectStop()
		{
			TimerStop();
			Stop();
		}
	}

	/// <summary>
	/// The media servers found by discovery.
	/// </summary>
	public class Library : ILibraryModel
	{
		private readonly List<MediaServer> iMediaServers = new List<MediaServer>();

		public event EventHandler<EventArgsMediaServer> MediaServerAdded;
		public event EventHandler<EventArgsMediaServer> MediaServerRemoved;

		public Library(EventServer aEventServer)
		{
			aEventServer.DeviceAdded += DeviceAdded;
			aEventServer.DeviceRemoved += DeviceRemoved;
		}

		public ReadOnlyCollection<MediaServer> MediaServers
		{
			// Returns a copy taken under the lock, so callers can enumerate it while devices are
			// added or removed.
			get { lock (iMediaServers) { return new List<MediaServer>(iMediaServers).AsReadOnly(); } }
		}

		private void DeviceAdded(object sender, EventArgsDevice e)
		{
			if (e.Device.Type.Contains(":MediaServer:"))
			{
				MediaServer server = new MediaServer(e.Device);
				lock (iMediaServers)
				{
					iMediaServers.Add(server);
				}
				MediaServerAdded?.Invoke(this, new EventArgsMediaServer(server));
			}
		}

		private void DeviceRemoved(object sender, EventArgsDevice e)
		{
			MediaServer server;
			lock (iMediaServers)
			{
				// Servers are matched by their Device with ==, and MediaServerRemoved fires only
				// when one was found.
				server = iMediaServers.Find(s => s.Device == e.Device);
				iMediaServers.Remove(server);
			}
			if (server != null)
			{
				MediaServerRemoved?.Invoke(this, new EventArgsMediaServer(server));
			}
		}
	}
}
