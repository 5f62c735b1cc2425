// Stand-in (replacement of the UPnP toolkit): rooms (renderers) of the house, media servers, and a server's ContentDirectory browse.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Xml.Linq;
using Linn.ControlPoint;

namespace Linn.Topology
{
	public interface IRoom
	{
	}

	public class EventArgsRoom : EventArgs
	{
		public EventArgsRoom(IRoom aRoom)
		{
			Room = aRoom;
		}

		public IRoom Room { get; private set; }
	}

	public class Source
	{
		internal Source(Device aDevice)
		{
			Device = aDevice;
		}

		public Device Device { get; private set; }
	}

	public class Room : IRoom
	{
		private const string kProduct = "urn:av-openhome-org:service:Product:1";
		private readonly EventServer iEventServer;

		internal Room(EventServer aEventServer, Device aDevice)
		{
			iEventServer = aEventServer;
			Name = aDevice.Name;
			Current = new Source(aDevice);
		}

		public string Name { get; private set; }
		public Source Current { get; private set; }

		/// <summary>
		/// Sends the Product service's SetStandby action in the background; a failure is logged.
		/// </summary>
		public void SetStandby(bool aValue)
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
				try
				{
					Current.Device.Invoke(iEventServer, kProduct, "SetStandby", new XElement("Value", aValue ? "1" : "0"));
				}
				catch (ServiceException e)
				{
					UserLog.WriteLine("Room " + Name + ": SetStandby failed: " + e.Description);
				}
			});
		}
	}

	/// <summary>
	/// The renderers found by discovery, one room each.
	/// </summary>
	public class House
	{
		private readonly EventServer iEventServer;
		private readonly List<Room> iRooms = new List<Room>();

		public House(EventServer aEventServer)
		{
			iEventServer = aEventServer;
			aEventServer.DeviceAdded += DeviceAdded;
			aEventServer.DeviceRemoved += DeviceRemoved;
		}

		public event EventHandler<EventArgsRoom> RoomAdded;
		public event EventHandler<EventArgsRoom> RoomRemoved;

		public ReadOnlyCollection<IRoom> Rooms
		{
			get { lock (iRooms) { return new List<IRoom>(iRooms).AsReadOnly(); } }
		}

		private void DeviceAdded(object sender, EventArgsDevice e)
		{
			if (e.Device.Type.Contains(":MediaRenderer:"))
			{
				Room room = new Room(iEventServer, e.Device);
				lock (iRooms)
				{
					iRooms.Add(room);
				}
				RoomAdded?.Invoke(this, new EventArgsRoom(room));
			}
		}

		private void DeviceRemoved(object sender, EventArgsDevice e)
		{
			Room room;
			lock (iRooms)
			{
				room = iRooms.Find(r => r.Current.Device == e.Device);
				iRooms.Remove(room);
			}
			if (room != null)
			{
				RoomRemoved?.Invoke(this, new EventArgsRoom(room));
			}
		}
	}

	public class MediaServer
	{
		public MediaServer(Device aDevice)
		{
			Device = aDevice;
		}

		public Device Device { get; private set; }
	}

	public class ModelMediaServer
	{
		private const string kContentDirectory = "urn:schemas-upnp-org:service:ContentDirectory:1";
		private readonly MediaServer iMediaServer;
		private readonly EventServer iEventServer;

		public ModelMediaServer(MediaServer aMediaServer, EventServer aEventServer)
		{
			iMediaServer = aMediaServer;
			iEventServer = aEventServer;
		}

		public string Name
		{
			get { return iMediaServer.Device.Name; }
		}

		/// <summary>
		/// ContentDirectory Browse of one page of the direct children of aId.
		/// </summary>
		public void Browse(string aId, uint aStartingIndex, uint aRequestedCount, out Upnp.DidlLite aResult, out uint aNumberReturned, out uint aTotalMatches, out uint aUpdateId)
		{
			XElement response = iMediaServer.Device.Invoke(iEventServer, kContentDirectory, "Browse",
				new XElement("ObjectID", aId),
				new XElement("BrowseFlag", "BrowseDirectChildren"),
				new XElement("Filter", "*"),
				new XElement("StartingIndex", aStartingIndex),
				new XElement("RequestedCount", aRequestedCount),
				new XElement("SortCriteria", ""));
			try
			{
				aResult = new Upnp.DidlLite((string)response.Element("Result"));
				aNumberReturned = (uint)response.Element("NumberReturned");
				aTotalMatches = (uint)response.Element("TotalMatches");
				aUpdateId = (uint)response.Element("UpdateID");
			}
			catch (Exception e) when (e is System.Xml.XmlException || e is FormatException || e is ArgumentNullException)
			{
				throw new ServiceException("Invalid Browse response: " + e.Message);
			}
		}
	}
}
