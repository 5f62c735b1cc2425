/*
 * Acts as the single shared hub between the Android views and the network control link to a
 * streaming device: it finds devices through the discovery stack, keeps them in RendererList keyed
 * by IP, and connects to the one the user picks. InitDeviceConnection wires the net API's events
 * to private handlers. Those handlers (ReloadViewEvent, SyncSourceEvent, SourcesInit,
 * HandleNetAPIMediaStatusDataChanged and others) turn device status into flag changes and view
 * refreshes, choosing the target by MainActivity.currentScreen and play-screen mode. Going the
 * other way, the Send methods push track URLs and text input to the device. Playlists are kept in
 * memory and saved to playlist.xml in the app's files directory. Much of the work runs on pool
 * threads, and list adapters are only notified through activity.RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Xml.Serialization;
using System.Resources;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using TELLAVEL;

using GarneTia;
using Android.Views;
using Linn;

using Android.Util;
using Android.Net.Wifi;
using Linn.Topology;

namespace GarneTia
{
	/// <summary>
	/// Sealed singleton with a private constructor, so Instance is the only way to reach it; the
	/// public view and activity fields must be set by their owners before the handlers that use
	/// them fire.
	/// </summary>
	public sealed class MainEngine
	{

		private Thread thread;
		/// <summary>
		/// Marked volatile so that the unlocked first null check in Instance sees a fully built
		/// object written by another thread.
		/// </summary>
		private static volatile MainEngine instance;
		private static object syncRoot = new object();

		public Android.Content.Context context;
		public ucPlaylist ucPlaylist;
		public ucServerList ucServerList;
		public ucServerMain ucServerMain;
		public ucSidebarPlayer ucSidebarPlayer;
		public ucRendererList ucRendererList;
		public ucNavigation ucNavigation;
		public ucInternetRadio ucInternetRadio;
		public ucHeader ucHeader;
		public ucSCL ucSCL;
		public ucPlayScreen ucPlayScreen;

		/// <summary>
		/// Built in the constructor, so it exists before StackEvent subscribes to its dataChanged
		/// event.
		/// </summary>
		public TA_UpnpBrowser upnpBrowser;

		public Activity activity;
		public ta_source selectedSource;
		public Renderer activeRenderer;
		/// <summary>
		/// Holds the current playlist; its inner playlist object is what InitPlaylistSave renames
		/// and adds to playlists, and what LoadOldPlaylist replaces.
		/// </summary>
		public csPlaylist playlist = new csPlaylist();
		public TELLAVEL.vTunerBrowser vtBrowser = new vTunerBrowser();
		public TELLAVEL.TunInBrowser tuneinBrowser = new TunInBrowser();

		public List<VTunerItem> vTunerHistory = new List<VTunerItem> ();
		public List<dbItem> BrowserHistory = new List<dbItem> ();

		public MainActivity mainActivity;
		public Stack iStack;
		public List<xmlPlaylist> playlists = new List<xmlPlaylist>();
		public mediaItem currentMediaItem = null;
		public ucIntertRadioItem currentRadioItem = null;

		/// <summary>
		/// Keyed by renderer IP, so one entry per address; AddRenderer checks both key and value
		/// before adding to avoid duplicates.
		/// </summary>
		public SortedList<string,Renderer> RendererList  = new SortedList<string, Renderer>();

		public string coverUrl = "";

		public bool isInited = false;
		/// <summary>
		/// Static connection flag: SourcesInit sets it and shows the success message only on the
		/// false-to-true change, and disconnect paths clear it.
		/// </summary>
		public static bool isConnected = false;
		public static bool firststart = true;
		public bool ServerBrowseBack = false;
		public bool VTunerBrowseBack = false;
		public bool isPause = false;
		public bool isPlay = false;
		public bool isStop = false;
		public bool isFF = false;
		public bool isFR = false;
		public bool isDirectPlay = false;
		public bool isPlayLiPlay = false;
		public bool isSCL = false;

		/// <summary>
		/// These four fields hold the previous event arguments of ReloadViewEvent, used only to
		/// decide whether to write a log line.
		/// </summary>
		private bool lastNewDevice;
		private bool lastMasterID;
		public int currentFocus;
		public int currentSource;
		/// <summary>
		/// Focus codes compared with currentFocus in UpdateList and with currentSource in
		/// SyncSourceEvent.
		/// </summary>
		public const int FOCUS_ERR = 0; 
		public const int FOCUS_IR = 1; 
		public const int FOCUS_PL = 2; 
		public const int FOCUS_SL = 3; 
		public const int FOCUS_RC = 4; 
		private int lastDeviceIndex;
		private int lastNewStatus;
		public string SelectedSource = "SCL";

		public bool VTunerEnable = false;
		/// <summary>
		/// Static last media status seen by UpdateList; list adapters are refreshed only when the
		/// selected source's status differs from it.
		/// </summary>
		private static byte lastMediaStatus;

		/// <summary>
		/// Created on first use by SetTrackIsSelected or SendTrackToServer and reused after that,
		/// so its Elapsed handler is attached once.
		/// </summary>
		private System.Timers.Timer TrackIsSelectedTimer;

		/// <summary>
		/// Input-frame state copied from HandleNetApiShowinputFrame; SendInputText reads
		/// MaxInputLength, InputID and SourceIndex before resetting them.
		/// </summary>
		private int InputID;
		private int MaxInputLength;
		private int SourceIndex;
		private string InputText;
		private string InputHeader;
		private bool MenuIsActive;

		public ucListItem playingItem;
		public ucServerListItem playingServerListitem;

		private MainEngine()
		{
			upnpBrowser = new TA_UpnpBrowser();
		}
		/// <summary>
		/// Double-checked locking: the lock is taken only while instance is null, and the second
		/// check inside stops two threads that both passed the first check from each building an
		/// engine.
		/// </summary>
		public static MainEngine Instance
		{
			get
			{
				if (instance == null)
				{
					lock (syncRoot)
					{
						if (instance == null)
							instance = new MainEngine();
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// Before the new radio item replaces the old one, the old item's progress bar is hidden,
		/// so at most the current item keeps a visible spinner.
		/// </summary>
		public void SetRadioItem(ucIntertRadioItem iri)
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "SetRadioItem");
			if(currentRadioItem!=null)
			{
				currentRadioItem.pbProgress.Visibility = ViewStates.Invisible;
			}
			currentRadioItem = iri;
		}
		/// <summary>
		/// Writes the whole playlists list over playlist.xml each time; with init true,
		/// InitPlaylistSave runs first so the current playlist carries the default name and is in
		/// the list before it is written.
		/// </summary>
		public void SavePlaylist(bool init)
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "SavePlaylist : " + init.ToString());
			if(init)
			{
				InitPlaylistSave();
			}
			string filepath = context.FilesDir + "/playlist.xml";
			XmlSerializer serializer = new XmlSerializer(typeof(List<xmlPlaylist>));
			TextWriter writer = new StreamWriter(filepath);
			serializer.Serialize(writer, playlists);
			writer.Close();
		}
		/// <summary>
		/// Keep-alive code from the net API: 1 starts and 2 stops the activity's keep-alive, and
		/// any other value is ignored.
		/// </summary>
		private void ReceiveKeepAlive(int action)
		{
			switch (action)
			{
			case 1:
				{
					mainActivity.KeepAliveStart();
					break;
				}
			case 2:
				{
					mainActivity.KeepAliveStop();
					break;
				}
			default:
				{
					break;
				}
			}
		}
		/// <summary>
		/// Two separately guarded steps: the first renames the current playlist to the default
		/// name, the second adds it to playlists. Each step logs its own exception and swallows it,
		/// so the second step runs even when the first step throws.
		/// </summary>
		public void InitPlaylistSave()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "InitPlaylistSave");
			try{
			if(playlist != null)
			{
				if(playlist.playlist != null)
				{
					if(playlist.playlist.name != null && mainActivity.PlNameDefault() != null)
					{
						playlist.playlist.name = mainActivity.PlNameDefault();
					}
					else
					{
						new csPlaylist();
						if(playlist != null && playlist.playlist != null && mainActivity.PlNameDefault() != null)
						{
							playlist.playlist.name = mainActivity.PlNameDefault();
						}
					}
				}
			}
			else
			{
				new csPlaylist();
				if(playlist != null && playlist.playlist != null && playlist.playlist.name != null && mainActivity.PlNameDefault() != null)
				{
					playlist.playlist.name = mainActivity.PlNameDefault();
				}
			}
			}catch(Exception ex){mainActivity.TA_WriteLogFile("MainEngine : \t", "InitPlaylistSave : \t +" + ex.ToString());}
			// Search by the default name, not by object identity: if a playlist with that name is
			// already listed, the current playlist is not added, whether or not it is the same
			// object.
			try{
			bool found = false;
			foreach(xmlPlaylist pls in playlists)
			{
				if(pls.name == mainActivity.PlNameDefault())
				{
					found = true;
					break;
				}
			}
			if(!found)
			{
				playlists.Add(playlist.playlist);
			}

			}catch(Exception ex){mainActivity.TA_WriteLogFile("MainEngine : \t", "InitPlaylistSave_ : \t +" + ex.ToString());}
		}

		/// <summary>
		/// Reads playlist.xml and looks for the entry named MainActivity.LastPlayList. When found,
		/// it replaces the in-memory entry of that name (only if one exists) and becomes the
		/// current playlist; with no file or no match nothing changes. Errors go to the user log.
		/// </summary>
		public void LoadOldPlaylist()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "LoadOldPlaylist");
			List<xmlPlaylist> temp_playlists = new List<xmlPlaylist>();
			try
			{
				string filepath = context.FilesDir + "/playlist.xml";
				XmlSerializer deserializer = new XmlSerializer(typeof(List<xmlPlaylist>));
				if(File.Exists(filepath))
				{
					TextReader reader = new StreamReader(filepath);
					temp_playlists = (List<xmlPlaylist>)deserializer.Deserialize(reader);
					reader.Close();
					foreach(xmlPlaylist p in temp_playlists)
					{
						if(p.name == MainActivity.LastPlayList)
						{
							foreach(xmlPlaylist pls in playlists)
							{
								if(pls.name == MainActivity.LastPlayList)
								{
									// Removing inside the foreach is followed at once by break, so
									// the enumerator is never advanced over the changed list.
									playlists.Remove(pls);
									playlists.Add(p);
									break;
								}
							}
							this.playlist.playlist = p;
							break;
						}				
					}
				}
			}
			catch(System.Exception exc) { Linn.UserLog.WriteLine("LoadPlaylist::Exception -> "+exc); }
		}	
		/// <summary>
		/// Returns the playlists saved in the file, or an empty list when the file is missing or
		/// cannot be read. Only the first playlist with the default name is kept; e.g. names [D, A,
		/// D, D] give pl_count 3, and the two later D entries are dropped, leaving [D, A].
		/// </summary>
		public List<xmlPlaylist> LoadPlaylist()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "LoadPlaylist_");
			List<xmlPlaylist> temp_playlists = new List<xmlPlaylist>();
			try
			{
				string filepath = context.FilesDir + "/playlist.xml";
				if(File.Exists(filepath))
				{
					XmlSerializer deserializer = new XmlSerializer(typeof(List<xmlPlaylist>));
					TextReader reader = new StreamReader(filepath);
					temp_playlists = (List<xmlPlaylist>)deserializer.Deserialize(reader);
					reader.Close();
				}
			}
			catch(System.Exception exc) { Linn.UserLog.WriteLine("LoadPlaylist::Exception -> "+exc); }
			// Duplicates are collected first and removed after the loop, because removing from
			// temp_playlists while enumerating it would throw.
			List<xmlPlaylist> remove = new List<xmlPlaylist>();
			try{
				int pl_count = 0;
				foreach(xmlPlaylist pls in temp_playlists)
				{
					if(pls.name == mainActivity.PlNameDefault())
					{
						if(pl_count >= 1)
						{
							remove.Add(pls);
						}
						pl_count++;
					}
				}						
				mainActivity.TA_WriteLogFile("MainEngine : \t", "LoadPlaylist_dou : " + pl_count.ToString());
				foreach(xmlPlaylist pls in remove)
				{
					temp_playlists.Remove(pls);
				}					
			}catch(Exception ex){mainActivity.TA_WriteLogFile("MainEngine : \t", "LoadPlayliste : " + ex.ToString());}
			return temp_playlists;
		}	
		/// <summary>
		/// The item is added to the data model first, then to the playlist view.
		/// </summary>
		public void AddToPlaylist(mediaItem mi)
		{
			mainActivity.TA_WriteLogFile("MainEngine  :\t\tAddToPlaylist  :", mi.Name + " : " + mi.ContentURI);
			playlist.AddItem(mi);
			ucPlaylist.AddItem(mi);
		}	
		/// <summary>
		/// Sends the item with slot 1 in SendURL's second argument, where SendTrackToServer uses 0.
		/// It marks the track as selected and restarts the 2-second reset timer. Without a
		/// connected net API it only clears the remote play flag, and a null item does nothing.
		/// </summary>
		public void SendNextTrackToServer(mediaItem mi, string playtype)
		{
			mainActivity.TA_WriteLogFile("MainEngine  :\t\tSendNextTrackToServer :\t", mi?.Name + " : " + mi?.ContentURI);
			if(mi != null)
			{
				if(TA_Net_API.net_api != null && TA_Net_API.net_api.Connected)
				{
					TA_Net_API.net_api.TrackIsSelected = true;
					SetTrackIsSelected();
					RemotePlaylist.RPlaylist.play = true;
					TA_Net_API.net_api.SendURL(mi.ContentURI, 1, mi.Name, mi.MimeType(), playtype);
				}
				else
				{
					RemotePlaylist.RPlaylist.play = false;
				}
			}
		}	
		/// <summary>
		/// Timer callback: the timer is stopped so it fires once per start, and TrackIsSelected
		/// drops back to false 2 seconds after the last selection.
		/// </summary>
		private void SetTrackIsSelectedBack(object sender, System.Timers.ElapsedEventArgs e)
		{
			TrackIsSelectedTimer.Stop();
			TA_Net_API.net_api.TrackIsSelected = false;
		}
		/// <summary>
		/// Queued on a pool thread. Each call restarts the 2-second countdown, so several
		/// selections in quick succession keep TrackIsSelected true until 2 seconds after the last
		/// one.
		/// </summary>
		public void SetTrackIsSelected()
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
				if(TrackIsSelectedTimer == null)
				{
					TrackIsSelectedTimer = new System.Timers.Timer();
					TrackIsSelectedTimer.Interval = 2000;
					TrackIsSelectedTimer.Elapsed += new System.Timers.ElapsedEventHandler(SetTrackIsSelectedBack);
					TrackIsSelectedTimer.Start();
				}
				else
				{
					TrackIsSelectedTimer.Stop();
					TrackIsSelectedTimer.Start();
				}
			});

		}
		/// <summary>
		/// Sends the item as the main track (slot 0) and, when connected, sets TrackIsSelected and
		/// restarts the same 2-second timer as SetTrackIsSelected, inline. A missing connection and
		/// a null item are each logged.
		/// </summary>
		public void SendTrackToServer(mediaItem mi, string playtype)
		{
			mainActivity.TA_WriteLogFile("MainEngine  :\t\tSendTrackToServer :\t", playtype + "  :  " + mi?.Name + " : " + mi?.ContentURI);
			if(mi != null)
			{
				if(TA_Net_API.net_api != null && TA_Net_API.net_api.Connected)
				{
					TA_Net_API.net_api.TrackIsSelected = true;
					RemotePlaylist.RPlaylist.play = true;
					TA_Net_API.net_api.SendURL(mi.ContentURI, 0, mi.Name, mi.MimeType(), playtype);
					ThreadPool.QueueUserWorkItem(o =>
					{
						if(TrackIsSelectedTimer == null)
						{
							TrackIsSelectedTimer = new System.Timers.Timer();
							TrackIsSelectedTimer.Interval = 2000;
							TrackIsSelectedTimer.Elapsed += new System.Timers.ElapsedEventHandler(SetTrackIsSelectedBack);
							TrackIsSelectedTimer.Start();
						}
						else
						{
							TrackIsSelectedTimer.Stop();
							TrackIsSelectedTimer.Start();
						}
					});
				}
				else
				{
					mainActivity.TA_WriteLogFile("MainEngine  :\t\tSendTrackToServer :\t", "no_netapi_conn");
					RemotePlaylist.RPlaylist.play = false;
				}
			}
			else
			{
				mainActivity.TA_WriteLogFile("MainEngine  :\t\tSendTrackToServer :\t", "null");
			}
		}
		/// <summary>
		/// Passes a fixed byte message to the net API's DecodeMessage, and only when the API exists
		/// and is connected.
		/// </summary>
		public void SendNextTrack()
		{
			if(TA_Net_API.net_api != null)
			{
				if(TA_Net_API.net_api.Connected)
				{
					byte[] data = new byte[]{0x00, 0x00, 0x00, 0x05, 0x00, 0x01, 0xba, 0x02, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00};
					TA_Net_API.net_api.DecodeMessage(data);
				}
			}
		}	
		/// <summary>
		/// Overload that lets the caller choose the slot byte. Unlike the other send methods it
		/// does not touch TrackIsSelected or the timer, and it reads mi before any null check.
		/// </summary>
		public void SendTrackToServer(mediaItem mi, byte index, string playtype)
		{
			mainActivity.TA_WriteLogFile("MainEngine  :\t\tSendTrackToServer_1 :\t", playtype + "  :  " + mi.Name + " : " + mi.ContentURI + " : " + index);
			if(TA_Net_API.net_api != null && TA_Net_API.net_api.Connected)
			{
				RemotePlaylist.RPlaylist.play = true;
				TA_Net_API.net_api.SendURL(mi.ContentURI, index, mi.Name, mi.MimeType(), playtype);
			}
			else
			{
				RemotePlaylist.RPlaylist.play = false;
			}
		}
		/// <summary>
		/// A link that still answers CheckConnect is left alone. Otherwise it disconnects, tells
		/// the activity, clears isConnected, and after a 2-second pause on a pool thread runs a
		/// full InitDeviceConnection. With no net API at all it does nothing.
		/// </summary>
		public void ReInitDeviceConnection(Renderer renderer)
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "ReInitDeviceConnection : " + renderer.IP);
			if(TA_Net_API.net_api != null)
			{
				bool stillConnected = TA_Net_API.net_api.CheckConnect();
				if(stillConnected)
				{
					return;
				}
				else
				{
					TA_Net_API.net_api.DisconnectAPI();
					mainActivity.RendererDisconnectNoUPnP();
					isConnected = false;
					ThreadPool.QueueUserWorkItem(o =>
					{
						Thread.Sleep(2000);
						InitDeviceConnection(renderer, false);
					});
				}
			}
		}
		/// <summary>
		/// Connects to the renderer on port 50001 and, if the tunnel is not up, tries again from a
		/// pool thread. Timeline: the first attempt runs at once; if TunnelConnected is false after
		/// 5 s it waits 2 s more and reconnects (about 7 s); if still down after another 4.5 s + 2
		/// s, it makes a third attempt with the last Connect argument set to true (about 13.5 s).
		/// </summary>
		public void InitDeviceConnection(Renderer renderer, bool is_click)
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "InitDeviceConnection");
			activeRenderer = renderer;
			// Each handler is removed before it is added, so calling this again for a reconnect
			// leaves one subscription per event instead of piling up duplicates.
			TA_Net_API.net_api.DataChanged -= ReloadViewEvent;
			TA_Net_API.net_api.PowerButton -= SetPowerButton;
			TA_Net_API.net_api.SourceInit -= SourcesInit;
			TA_Net_API.net_api.SourceNameUpdate -= SourceNameUpdate;
			TA_Net_API.net_api.ABCButtonUpdate -= ABCButtonUpdate;
			TA_Net_API.net_api.DataVolumeChanged -= ReloadVolumeViewEvent;
			TA_Net_API.net_api.ReceiveKeepAlive -= ReceiveKeepAlive;
			TA_Net_API.net_api.SourceChanged -= SyncSourceEvent;
			TA_Net_API.net_api.NetAPIConnectionFail -= HandleNetAPIConnectionFail;
			TA_Net_API.net_api.FoundPowerPlant -= HandleFoundPowerPlant;
			TA_Net_API.net_api.NotConnected -= HandleNotConnected;
			TA_Net_API.net_api.PlayListStopped -= HandlePlayListStopped;
			TA_Net_API.net_api.UpdateSpeaker -= HandleUpdateSpeakerInformations;
			TA_Net_API.net_api.DataMediaStatusChanged -= HandleNetAPIMediaStatusDataChanged;
			TA_Net_API.net_api.InputFrameShow -= HandleNetApiShowinputFrame;
			TA_Net_API.net_api.DataChanged += ReloadViewEvent;
			TA_Net_API.net_api.PowerButton += SetPowerButton;
			TA_Net_API.net_api.SourceInit += SourcesInit;
			TA_Net_API.net_api.SourceNameUpdate += SourceNameUpdate;
			TA_Net_API.net_api.ABCButtonUpdate += ABCButtonUpdate;
			TA_Net_API.net_api.DataVolumeChanged += ReloadVolumeViewEvent;
			TA_Net_API.net_api.ReceiveKeepAlive += ReceiveKeepAlive;
			TA_Net_API.net_api.SourceChanged += SyncSourceEvent;
			TA_Net_API.net_api.NetAPIConnectionFail += HandleNetAPIConnectionFail;
			TA_Net_API.net_api.FoundPowerPlant += HandleFoundPowerPlant;
			TA_Net_API.net_api.NotConnected += HandleNotConnected;
			TA_Net_API.net_api.PlayListStopped += HandlePlayListStopped;
			TA_Net_API.net_api.UpdateSpeaker += HandleUpdateSpeakerInformations;
			TA_Net_API.net_api.DataMediaStatusChanged += HandleNetAPIMediaStatusDataChanged;
			TA_Net_API.net_api.InputFrameShow += HandleNetApiShowinputFrame;
			// Device state is reset before connecting so that sources, master and the DAB flags
			// from a previous device cannot leak into the new session.
			TA_Net_API.net_api.DisconnectAPI();
			TA_Net_API.net_api.Sources.Clear();
			TA_Net_API.net_api.TempSources.Clear();
			TA_Net_API.net_api.master = new ta_source(0);
			TA_Net_API.net_api.MasterID = 0;
			TA_Net_API.dab_is_selected = false;
			TA_Net_API.dab_is_available = false;
			TA_Net_API.net_api.Connect(renderer.IP, 50001, false);
			if (ucSidebarPlayer != null)
			{
			    ucSidebarPlayer.ClearInformations ();
			}
			if(ucInternetRadio != null)
			{
				ucInternetRadio.CleanUp(is_click);
			}							
			currentMediaItem = null;
			currentRadioItem = null;
			// Index 0 takes the reset branch of SetPowerButton, which never reads source or
			// master, so passing nulls is allowed here.
			SetPowerButton(0,null,null);

			ThreadPool.QueueUserWorkItem(o =>
			{
				Thread.Sleep(5000);
				if(!TA_Net_API.net_api.TunnelConnected)
				{
					Thread.Sleep(2000);
					mainActivity.TA_WriteLogFile("MainEngine : \t", "InitDeviceConnection_1");
					TA_Net_API.net_api.DisconnectAPI();
					TA_Net_API.net_api.Sources.Clear();
					TA_Net_API.net_api.master = new ta_source(0);
					TA_Net_API.net_api.MasterID = 0;
					TA_Net_API.dab_is_selected = false;
					TA_Net_API.dab_is_available = false;
					TA_Net_API.net_api.Connect(renderer.IP, 50001, false);
					if(ucInternetRadio != null)
					{
						ucInternetRadio.CleanUp(is_click);
					}
					
					ThreadPool.QueueUserWorkItem(o2 =>
					{
						Thread.Sleep(4500);
						if(!TA_Net_API.net_api.TunnelConnected)
						{
							Thread.Sleep(2000);
							mainActivity.TA_WriteLogFile("MainEngine : \t", "InitDeviceConnection_7");
							TA_Net_API.net_api.DisconnectAPI();
							TA_Net_API.net_api.Sources.Clear();
							TA_Net_API.net_api.master = new ta_source(0);
							TA_Net_API.net_api.MasterID = 0;
							TA_Net_API.dab_is_selected = false;
							TA_Net_API.dab_is_available = false;
							TA_Net_API.net_api.Connect(renderer.IP, 50001, true);
							if(ucInternetRadio != null)
							{
								ucInternetRadio.CleanUp(is_click);
							}
						}
					});					
				}
			});
		}

		private void HandleUpdateSpeakerInformations(ta_source master)
		{
			if(ucSidebarPlayer != null)
			{
				ucSidebarPlayer.HandleUpdateSpeakerInformations("HUSI");
				ucSidebarPlayer.UpdateVolumeInformation (master);
			}
		}

		private void ABCButtonUpdate()
		{
			if(ucSCL != null)
			{
				ucSCL.UpdateABCButton();
			}
		}
		private void SourceNameUpdate()
		{
			if(ucSCL != null)
			{
				ucSCL.TabsAreInit = false;
				ucSCL.InitTabs();
			}
		}
		/// <summary>
		/// Resets all play flags and current items, clears selections, cover art and track text,
		/// and notifies both list adapters on the UI thread. If the play screen is showing it is
		/// switched again, and FireAlert decides whether the user sees the stopped message.
		/// </summary>
		private void HandlePlayListStopped(bool FireAlert)
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "HandlePlayListStoped");
			playlist.currentIndex = 9999999;
			isDirectPlay = false;
			isPlayLiPlay = false;
			isPlay = false;
			isPause = false;

			if(currentRadioItem != null)
			{
				currentRadioItem.ClearInfo();
			}
			if(tuneinBrowser != null)
			{
				tuneinBrowser.DeselectItems();
			}
			currentMediaItem = null;
			currentRadioItem = null;
			// Unlike the adapters notified below, ucServerList.adapter is used here without a null
			// check.
			ucServerList.adapter.setDeselectedItem();

			activity.RunOnUiThread(() => {
				if (ucPlaylist.adapter != null) {
					ucPlaylist.adapter.NotifyDataSetChanged();
				}
				if (ucServerList.adapter != null) {
					ucServerList.adapter.NotifyDataSetChanged();
				}
			});
			coverUrl = "";
			ucSidebarPlayer.DefaultCoverArt ();
			ucSidebarPlayer.ClearInformations();
			ucPlayScreen.DefaultCoverArt ();
			ucPlayScreen.ClearInfo ();
			if(MainActivity.isPlayScreenMode)
				mainActivity.SwitchToPlayScreen("PlayListStopp");
			if(FireAlert)
				mainActivity.ShowPlayListStopped();
		}	
		private void HandleNotConnected()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "HandleNotConnected");
			mainActivity.ShowConnectionFailure();
		}
		private void HandleNetAPIConnectionFail()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "HandleNetAPIConnectionFail");
			mainActivity.ShowConnectionBusy();
		}
		private void HandleFoundPowerPlant()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "HandleFoundPowerPlant");
			mainActivity.CheckPowerPlantAlert();
		}
		/// <summary>
		/// Reconnects to the last active renderer only when one is set and has an IP.
		/// </summary>
		public void InitInitDeviceConnection()
		{
			if(activeRenderer != null && activeRenderer.IP != null)
			{
				InitDeviceConnection(activeRenderer,false);
			}
		}	
		public void CleanCompleteList()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "CleanCompleteList");
			lock(RendererList)
			{
				try
				{
			    	// Clears the list in place, so the lock stays on the one list object.
			    	RendererList.Clear();
				}catch(Exception ex){mainActivity.TA_WriteLogFile("MainEngine  Clean List  : ", ex.ToString());}
			}
		}	
		/// <summary>
		/// Removes the entry only when the key exists and maps to a non-null renderer; any
		/// exception is logged instead of thrown.
		/// </summary>
		public void RendererRemove(string foundkey)
		{
			try{
			if(foundkey != null)
			{
				if(RendererList.Keys.IndexOf(foundkey) != -1)
				{
					if(RendererList[foundkey] != null)
					{
						RendererList.Remove(foundkey);
					}
				}
			}}catch(Exception ex){mainActivity.TA_WriteLogFile("MainEngine  RendRe : ", ex.ToString());}
		}	
		/// <summary>
		/// Removes renderer entries whose value is null. After one removal it calls itself to start
		/// a fresh pass and then breaks, so the enumerator that saw the list change is never
		/// advanced again.
		/// </summary>
		public void CleanList()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "CleanList");
			try{
			foreach(string key in RendererList.Keys){
				if(RendererList[key] == null)
				{
					RendererList.Remove(key);
					CleanList();
					break;
				}
		    }}catch(Exception ex){Linn.UserLog.WriteLine("CleanList" + ex.ToString());mainActivity.TA_WriteLogFile("MainEngine  Clean List  : ", ex.ToString());}
		}
		/// <summary>
		/// CleanList runs under the RendererList lock. temp_sl is then set to RendererList itself,
		/// so the caller gets the shared list, not a copy, and sees later adds and removes.
		/// </summary>
		public SortedList<string, Renderer> GetRenderer()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "GetRenderer");
			lock(RendererList)
			{
				CleanList();
			}
			SortedList<string, Renderer> temp_sl = new SortedList<string, Renderer>();
			try
			{
				temp_sl = RendererList;	
			}catch(Exception ex){
				Linn.UserLog.WriteLine("no erg : " + ex.ToString());
			try{
				foreach(KeyValuePair<string, Renderer> rnd2 in RendererList){
					if(!temp_sl.ContainsKey(rnd2.Key) && !temp_sl.ContainsValue(rnd2.Value))
					{
						temp_sl.Add(rnd2.Key, rnd2.Value);
					}
			}}catch(Exception ex2){Linn.UserLog.WriteLine("no erg_1 : " + ex2.ToString());}}
			return temp_sl;
		}
		/// <summary>
		/// Takes the room out of standby, then on a pool thread spins until the room reports a
		/// current source. A renderer is kept only when its device XML contains one of two marker
		/// strings, and it is keyed by IP.
		/// </summary>
		public void AddRenderer(Linn.Topology.Room r)
		{
			mainActivity.TA_WriteLogFile("MainEngine :\t\tAddRenderer :\t\t", r.Name);
			r.SetStandby (false);
			MainEngine me = instance;
			ThreadPool.QueueUserWorkItem (o => 
			{
				do{}while(r.Current == null);
			
			lock(r)
			{
				try
				{
					if(r != null)
					{
						if(r.Current != null)
						{
							if(r.Current.Device != null)
							{
								if(r.Current.Device.IpAddress != null)
								{
									if(r.Name != null)
									{
										if(r.Current.Device.DeviceXml.Contains("seldera") || r.Current.Device.DeviceXml.Contains("http://www.talvetia.de"))
										{
											Renderer rend = new Renderer(r.Current.Device.IpAddress, r.Name, r.Current.Device.Model, r.Current.Device.Udn, r.Current.Device.Location);
											// A new renderer is added and the view refreshed. If
											// its UDN matches the last used renderer, it becomes
											// active and is reconnected. If it was already listed
											// and is the last used one, only the reconnect runs.
											if(!RendererList.ContainsKey(rend.IP) && !RendererList.ContainsValue(rend))
											{
												RendererList.Add(rend.IP, rend);
												try{if(MainActivity.LastRendererUdn == r.Current.Device.Udn){me.activeRenderer = RendererList[rend.IP];
													ReInitDeviceConnection (rend);}}catch(Exception ex){Linn.UserLog.WriteLine("AddRenderer Reconnect" + ex.ToString());}
												me.mainActivity.UpdateRender();
											}
											else if (MainActivity.LastRendererUdn == r.Current.Device.Udn) {
												ReInitDeviceConnection(rend);
											}

										}
									}
								}
								}
							}
						}
				}catch(Exception ex){Linn.UserLog.WriteLine("AddRenderer :\t\t" + ex.ToString());}
			}
			});
		}	
		/// <summary>
		/// Looks for a renderer whose Name matches the room, making up to six passes under the lock
		/// while nothing is found. The entry is removed only when its key equals
		/// MainActivity.LastRendererIP. The renderer view is always refreshed at the end.
		/// </summary>
		public void RemoveRenderer(Linn.Topology.Room r)
		{
			mainActivity.TA_WriteLogFile("MainEngine :\t\tRemoveRenderer\t\t", r.Name);
			MainEngine me = instance;
			ThreadPool.QueueUserWorkItem (renremove => 
			{

			string foundkey = null;
			int count = 0;
			lock(RendererList)
			{
				try{do{
				foundkey = null;
				foreach(string key in RendererList.Keys)
				{
					if(key != null)
					{
					Renderer rn = RendererList[key];
					if(rn != null)
					{
						if(rn.Name == r.Name)
						{
							foundkey = key;
							break;
						}
					}
					}
			    }
				if(foundkey != null)
				{
					if(MainActivity.LastRendererIP == foundkey)
					{					
					RendererList.Remove(foundkey);
					}
					}
				count++;
				}while(foundkey == null && count <= 5);
			}catch(Exception ex){Linn.UserLog.WriteLine("RemoveRenderer : Exception -> "+ex);}
		}
				// Runs after the lock is released. A match on the first pass leaves count at 1, so
				// this extra removal is skipped; it runs only when the match came on the second
				// pass or later.
				if(count >= 2 && foundkey != null)
				{
					RendererRemove(foundkey);
				}
			me.mainActivity.UpdateRender();
			});				
		}	
		public void DisconRescan()
		{
		}
		/// <summary>
		/// After a 3-second delay on a pool thread, reports the renderer as disconnected and clears
		/// isConnected; the room and key are only logged.
		/// </summary>
		public void Disconnect(Room r,string found)
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
				Thread.Sleep (3000);	
				mainActivity.TA_WriteLogFile("MainEngine  :  Disconnect", r.Name + " : " + found);
				instance.mainActivity.RendererDisconnect ();
				isConnected = false;
			});
		}

		/// <summary>
		/// Sources is keyed by the device index as a string, e.g. 3 becomes "3". The source is
		/// adopted when it differs from the selected one and has a valid name, or when a selection
		/// is pending and the name is valid, or when ShouldReload is set; after that the pending
		/// flag is cleared.
		/// </summary>
		private void SyncSourceEvent(int DevIndex, bool ShouldReload, string comingfrom)
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "SyncSourceEvent : " + DevIndex);
			int index = -1;
			index = TA_Net_API.net_api.Sources.IndexOfKey (DevIndex.ToString ());
			if (index != -1) 
			{
				if((TA_Net_API.net_api.Sources.Values[index] != selectedSource && mainActivity.isValidSource(TA_Net_API.net_api.Sources.Values[index].DeviceName)) || (TA_Net_API.net_api.SetSourceSelect && mainActivity.isValidSource(TA_Net_API.net_api.Sources.Values[index].DeviceName)) || ShouldReload)
				{
					TA_Net_API.net_api.SetSourceSelect = false;
					selectedSource = TA_Net_API.net_api.Sources.Values[index];
					// Sources that are not on the navigation bar are remembered as the last
					// external source and saved in settings.
					if(!mainActivity.isNavBarSource(TA_Net_API.net_api.Sources.Values[index].DeviceName))
					{
						MainActivity.LastExternSource = TA_Net_API.net_api.Sources.Values[index].DeviceName;
						mainActivity.saveSettings();
					}
					if (activeRenderer != null && activeRenderer.Model == "BRATAZA Streaming Board") 
					{
							// -200 is the value SourcesInit writes to SetTabs. Until that value is
							// seen, the method retries itself every second with ShouldReload true,
							// which skips the validity checks, and appends a suffix to comingfrom;
							// e.g. "X" becomes "X_1", then "X_1_1".
							if(TA_Net_API.net_api.SetTabs == -200)
							{
								// For this one model string, an SCL or UPnP/DLNA source always
								// gets the UPnP buttons. For other models the choice below also
								// depends on currentSource.
								if(selectedSource.DeviceName.ToUpper () == "SCL" || selectedSource.DeviceName.ToUpper () == "UPNP/DLNA" ) {
										this.ucNavigation.SyncButtonsUPnP ();
								} 
								else if(selectedSource.DeviceName.ToUpper () == "INTERNET RADIO" || selectedSource.DeviceName.ToUpper () == "INTERNET") {
										this.ucNavigation.SyncButtonsIR ();
								} 
								else 
								{
									this.ucNavigation.SyncButtons ();
								}
							}
							else{
								ThreadPool.QueueUserWorkItem(o =>
								{
									Thread.Sleep(1000);
									SyncSourceEvent(DevIndex,true, comingfrom + "_1");
								});
							}
					}
					else {
							if(TA_Net_API.net_api.SetTabs == -200)
							{
									if (selectedSource.DeviceName.ToUpper () == "SCL" || selectedSource.DeviceName.ToUpper () == "UPNP/DLNA" ) {
										if (currentSource == FOCUS_IR) {
											this.ucNavigation.SyncButtonsIR ();
										} else if (currentSource == FOCUS_SL) {
											this.ucNavigation.SyncButtonsUPnP ();
										} else {
											this.ucNavigation.SyncButtons ();
										}
									} 
									else if(selectedSource.DeviceName.ToUpper () == "INTERNET RADIO" || selectedSource.DeviceName.ToUpper () == "INTERNET") {
										this.ucNavigation.SyncButtonsIR ();
									} 
									else 
									{
										this.ucNavigation.SyncButtons ();
									}
							}
							else{
								ThreadPool.QueueUserWorkItem(o =>
								{
									Thread.Sleep(1000);
									SyncSourceEvent(DevIndex,true, comingfrom + "_2");
								});
							}
					}
				}
			}
			else
			{
				mainActivity.TA_WriteLogFile("MainEngine : \t", "SyncSourceEvent");
			}
		}
		/// <summary>
		/// Only refreshes the sidebar volume, and only once a source is selected and a menu exists.
		/// The snapshot is compared with the live field, so the refresh is skipped if
		/// selectedSource was replaced in between.
		/// </summary>
		private void ReloadVolumeViewEvent (int DeviceIndex, bool newDevice, bool masterID, int newStatus)
		{
			if (selectedSource != null && TA_Net_API.net_api.menu != null) {
				ta_source temp_selectedsource = selectedSource;
				ta_source temp_masterdevice = TA_Net_API.net_api.master;
				if (temp_selectedsource.DeviceName == selectedSource.DeviceName) {
					UpdateSidebarVolumeDisplay (selectedSource, temp_masterdevice);
				}
			}
		}
		/// <summary>
		/// SetTabs is set to -200 first, which lets pending SyncSourceEvent retries proceed. On a
		/// pool thread the tabs are rebuilt, success is shown once per connection, and after 3 s
		/// the tabs are built again without clearing.
		/// </summary>
		private void SourcesInit(ta_source master)
		{
			TA_Net_API.net_api.SetTabs = -200;
			ThreadPool.QueueUserWorkItem (o => {
				if (ucSCL != null) {
					ucSCL.TabsAreInit = false;
				}
				ucNavigation.InitTabs();
				mainActivity.CheckFMDABButtonState(false);
				try{
				if(!isConnected)
				{
				isConnected = true;
				mainActivity.ShowConnectionSuccess();
				}
				if(mainActivity.ShowModeRenderer)
				{
					mainActivity.ButtonRendererClicked(null,null);
				}			
				}catch(Exception ex){Linn.UserLog.WriteLine("InitNavigation" + ex.ToString());}
				Thread.Sleep(3000);
				ucNavigation.InitTabsWithoutClear();
			});
			// With no source selected yet, the first SCL or UPnP/DLNA source (case-insensitive)
			// becomes selected, in key order of Sources; string keys sort "10" before "2".
			if(selectedSource == null)
			{
				foreach(ta_source source in TA_Net_API.net_api.Sources.Values)
				{
					if(source.DeviceName.ToUpper() == "SCL" || source.DeviceName.ToUpper() == "UPNP/DLNA")
					{
						selectedSource = source;
						break;
					}
				}
			}

			if(ucSidebarPlayer != null)
			{
				ucSidebarPlayer.HandleUpdateSpeakerInformations("SourceInit");
				ucSidebarPlayer.UpdateVolumeInformation (master);
			}
		}


		/// <summary>
		/// Copies the request into the input fields, then shows or hides the input frame on the UI
		/// thread. If the text contains a NUL character anywhere, the last character is cut off,
		/// e.g. "abc\0" becomes "abc". InputID 0 hides the frame, 1 shows plain text without
		/// suggestions, 2 a password field, 3 a decimal number field; other IDs leave the UI
		/// unchanged.
		/// </summary>
		private void HandleNetApiShowinputFrame(int Input_ID,int Max_Input_Length,string Text, string Header, int index)
		{
			InputID = Input_ID;
			MaxInputLength = Max_Input_Length;
			InputText = Text;
			InputHeader = Header;
			SourceIndex = index;
			if(InputText.Contains(System.Convert.ToChar(0).ToString()))
			{
				InputText = InputText.Substring(0, InputText.Length - 1);
			}
			// The lambda reads the InputID field when it runs, not when it was queued, so a later
			// call that lands before it runs decides what is shown.
			activity.RunOnUiThread (() => {
			switch (InputID)
				{
				case 0: 
					{
						mainActivity.TextInputFrame.Visibility = ViewStates.Invisible;
						mainActivity.TextInput.Text = "";          
						mainActivity.InputTextHeader.Text = "";  
						mainActivity.HideKeyboard(mainActivity.TextInput);
						break;
					}						
				case 1: 
					{
						mainActivity.TextInputFrame.Visibility = ViewStates.Visible;
						mainActivity.TextInput.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagNoSuggestions;
						mainActivity.TextInput.Text = InputText;          
						mainActivity.InputTextHeader.Text = InputHeader; 
						mainActivity.TextInput.RequestFocus();
						break;
					}
				case 2: 
					{
						mainActivity.TextInputFrame.Visibility = ViewStates.Visible;
						mainActivity.TextInput.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
						mainActivity.TextInput.Text = InputText;          
						mainActivity.InputTextHeader.Text = InputHeader; 
						mainActivity.TextInput.RequestFocus();
						break;
					}							
				case 3: 
					{
						mainActivity.TextInputFrame.Visibility = ViewStates.Visible;
						mainActivity.TextInput.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
						mainActivity.TextInput.Text = InputText;          
						mainActivity.InputTextHeader.Text = InputHeader; 
						mainActivity.TextInput.RequestFocus();
						break;
					}	
				}
			});
		}
		public void CancelInputText()
		{
			// All input state is reset and the frame hidden before the stop command is sent to the
			// master for the selected device.
			InputID = 0;
			MaxInputLength = 0;
			InputText = "";
			InputHeader = "";
			SourceIndex = 0;
			HandleNetApiShowinputFrame(InputID, MaxInputLength, InputText, InputHeader, SourceIndex);
			TA_Net_API.net_api.SendCmdCheckMaster (TA_CMD.CMD_STOP, TA_Net_API.net_api.SelectedDevice);
			mainActivity.HideKeyboard(mainActivity.TextInput);
		}
		/// <summary>
		/// The text is sent before the fields are reset, because the send uses MaxInputLength,
		/// InputID and SourceIndex. Passing ID 0 afterwards hides the frame.
		/// </summary>
		public void SendInputText(string text)
		{
			TA_Net_API.net_api.SendTextInputToMaster(text, text.Length, MaxInputLength, InputID, SourceIndex);
			InputID = 0;
			MaxInputLength = 0;
			InputText = "";
			InputHeader = "";
			SourceIndex = 0;
			HandleNetApiShowinputFrame(InputID, MaxInputLength, InputText, InputHeader, SourceIndex);
			mainActivity.HideKeyboard(mainActivity.TextInput);
		}
		/// <summary>
		/// Snapshots selectedSource and waits 50 ms, then acts only if the event's device has the
		/// same name as that snapshot. The target follows currentScreen: 0 updates the play screen
		/// or the server and playlist lists, 1 and 3 update the play screen or SCL, and 2 updates
		/// the play screen or internet radio. A device index missing from Sources throws, and the
		/// exception is logged.
		/// </summary>
		private void HandleNetAPIMediaStatusDataChanged(int DeviceIndex, bool MasterID)
		{
			ta_source temp_source = selectedSource;
			Thread.Sleep (50);
			if(temp_source == null)
			{
				return;
			}
			try{
			if (temp_source.DeviceName == TA_Net_API.net_api.Sources [DeviceIndex.ToString()].DeviceName) {
				if(MainActivity.currentScreen == 0)
				{
					if(MainActivity.isPlayScreenMode)
					{
						if(ucPlayScreen != null)
						{
					if(ucPlayScreen != null)
					{
						ucPlayScreen.MediaStatusChanged(TA_Net_API.net_api.Sources[DeviceIndex.ToString()]);
						if(ucServerList != null)
						{
							ucServerList.ShuffleChanged(TA_Net_API.net_api.Sources[DeviceIndex.ToString()]);
						}
					}
				}}else{
					if(ucPlayScreen != null)
					{
						ucPlayScreen.MediaStatusChanged(TA_Net_API.net_api.Sources[DeviceIndex.ToString()]);
					}
					if(ucServerList != null)
					{
						UpdateSyncDevice2AppStatus(TA_Net_API.net_api.Sources [DeviceIndex.ToString()]);
						ucServerList.ShuffleChanged(TA_Net_API.net_api.Sources[DeviceIndex.ToString()]);
						// Outside direct play the playlist adapter holds the playing item, so that
						// adapter is refreshed; in direct play the server list adapter is
						// refreshed instead.
						if(!isDirectPlay)
						{
							activity.RunOnUiThread (() => {
								ucPlaylist.adapter.NotifyDataSetChanged();
							});
						}
						else
						{
							activity.RunOnUiThread (() => {
								ucServerList.adapter.NotifyDataSetChanged();
							});
						}
					}
				}}else if(MainActivity.currentScreen == 1 || MainActivity.currentScreen == 3) {
					if(MainActivity.isPlayScreenMode)
					{
						if(ucPlayScreen != null)
						{
					if(ucPlayScreen != null)
					{
						ucPlayScreen.MediaStatusChanged(TA_Net_API.net_api.Sources[DeviceIndex.ToString()]);
					}
				}}else{
					if (ucSCL != null) {
						ucSCL.MediaStatusChanged ();
					}
				}
				}else if(MainActivity.currentScreen == 2) {
					if(MainActivity.isPlayScreenMode)
					{
						if(ucPlayScreen != null)
						{
					if(ucPlayScreen != null)
					{
						ucPlayScreen.MediaStatusChanged(TA_Net_API.net_api.Sources[DeviceIndex.ToString()]);
					}
				}}else{
					if(ucInternetRadio != null)
					{
						ucInternetRadio.MediaStatusChanged();
						UpdateSyncDevice2AppStatus(TA_Net_API.net_api.Sources [DeviceIndex.ToString()]);
						activity.RunOnUiThread (() => {
							ucInternetRadio.adapter.NotifyDataSetChanged();
						});
					}}
				}
			}
		    }catch(Exception ex){mainActivity.TA_WriteLogFile("MainEngine : \t", "HaNeApMeStCh : " + ex.ToString());}
		}
		/// <summary>
		/// Index 0 resets the power button and hides the start-up alert. Otherwise an app-standby
		/// source shows the power layout, plus the start-up alert and default cover while starting
		/// up; a source not in app standby hides both.
		/// </summary>
		private void SetPowerButton (int index,ta_source source, ta_source master)
		{
			if (index == 0) {
				// reset 
				mainActivity.SetPowerButtonLayout(null, null);
				mainActivity.HideStartUpAlert();
			}
			else
			{
				if (source.DeviceStatus.AppStandBy) {
					if (source.DeviceStatus.StartUp) {
						mainActivity.ShowStartUpAlert();
						ucSidebarPlayer.DefaultCoverArt ();
					} else {
						mainActivity.HideStartUpAlert();
					}
					mainActivity.SetPowerButtonLayout (source, master);
				} else {
					mainActivity.HidePowerButtonLayout ();
					mainActivity.HideStartUpAlert();
				}
			}
		}
		/// <summary>
		/// The first block only writes a log entry when the arguments differ from the previous
		/// call. After that, the display is updated only for existing devices, and only while the
		/// user has not touched the screen.
		/// </summary>
		private void ReloadViewEvent (int DeviceIndex, bool newDevice, bool masterID, int newStatus)
		{
			try{
			if(lastDeviceIndex != DeviceIndex || lastMasterID != masterID || lastNewDevice != newDevice ||  lastNewStatus != newStatus)
			{
				lastDeviceIndex = DeviceIndex;
				lastMasterID = masterID;
				lastNewDevice = newDevice;
				mainActivity.TA_WriteLogFile("MainEngine : \t", "ReloadViewEvent :\t" + DeviceIndex.ToString("X") + " / " + newDevice.ToString() + " / " + masterID.ToString() + " / " + newStatus);
				// lastNewStatus is only updated here, and never to 0xFF, so a 0xFF status never
				// counts as a change.
				if(newStatus != lastNewStatus && newStatus != 0xFF)
				{
				lastNewStatus = newStatus;
				mainActivity.TA_WriteLogFile("MainEngine : \t", "ReloadViewEvent_N_MeSt :\t" + TA_Net_API.net_api.Sources[DeviceIndex.ToString()].MediaStatus.status + " / " + TA_Net_API.net_api.Sources[DeviceIndex.ToString()].MediaStatus.Repeat + " / " + TA_Net_API.net_api.Sources[DeviceIndex.ToString()].MediaStatus.busy + " / " + TA_Net_API.net_api.Sources[DeviceIndex.ToString()].MediaStatus.MediaType);
				}
			}
			}catch(Exception ex){mainActivity.TA_WriteLogFile("MainEngine : \t", "ReloadViewEvent_Ex : " + ex.ToString());}
			// A touched screen or a new device skips all menu and list handling; only a volume
			// status on an existing device still updates the sidebar volume, in the else branch at
			// the end.
			if (newDevice == false&& !MainActivity.touched) 
			{
					if (selectedSource != null && TA_Net_API.net_api.menu != null) 
					{
						ta_source temp_selectedsource = selectedSource;
						ta_source temp_masterdevice = TA_Net_API.net_api.master;
						ta_menu temp_menu = TA_Net_API.net_api.menu;
						if (temp_selectedsource.DeviceName == selectedSource.DeviceName) 
						{
							// A non-zero status is a specific change. If the master reports its
							// power state as off, the renderer is disconnected; otherwise the
							// status type and the current screen choose the update.
							if(newStatus != 0)
							{
								UpdateSyncDevice2AppStatus (temp_selectedsource);
								if((DeviceIndex == TA_Net_API.net_api.master.DeviceIndex && newDevice == false) && masterID && newStatus == ta_source.MS_DevicePowerState && TA_Net_API.net_api.Sources [TA_Net_API.net_api.master.DeviceIndex.ToString ()].DeviceStatus.ON == false) {
									mainActivity.RendererDisconnect();	
								}
								else
								{
									if(MainActivity.currentScreen == 0 && !MainActivity.isPlayScreenMode)
									{
										if(newStatus == ta_source.MS_Status)
										{
											UpdateList();
										}
										else if(newStatus == ta_source.MS_Volume)
										{
											UpdateSidebarVolumeDisplay (selectedSource, temp_masterdevice);
										}
										else if(newStatus == ta_source.MS_DeviceStatus)
										{
											UpdateSidebarVolumeDisplay (selectedSource, temp_masterdevice);
											UpdateSidebarDisplay (selectedSource, temp_masterdevice);
										}
									}
									else
									{
										if(MainActivity.isPlayScreenMode)
										{
											UpdateSidebarDisplay (selectedSource, temp_masterdevice);
										}
										else if(MainActivity.currentScreen == 1 || MainActivity.currentScreen == 3)
										{
											UpdateRendererDisplay(selectedSource,temp_masterdevice);
										}
									}
								}
							}
							else if(DeviceIndex == temp_selectedsource.DeviceIndex || DeviceIndex == temp_masterdevice.DeviceIndex || temp_menu.ListView.ListViewActive || temp_menu.ListView.PopupStyle)
							{
								if(temp_menu.ListView.ListViewActive || temp_menu.ListView.PopupStyle)
									MenuIsActive = true;
								if(temp_menu.ListView.ListViewActive || temp_menu.PopUp.PopUpActive)
								{
									if(!MainActivity.touched)
									{
									if(MainActivity.currentScreen == 3)
									{
										UpdateRendererDisplay(temp_selectedsource,temp_masterdevice);
									}
									else
									{
										if(MainActivity.currentScreen == 1 && !MainActivity.isPlayScreenMode)
										{
											MenuIsActive = false;
											UpdateRendererDisplay(temp_selectedsource,temp_masterdevice);
										}
										else
										{
											MenuIsActive = false;
											mainActivity.ShowPopUpMessage(temp_menu);
										}
									}
									// Returns once the open menu or popup has been shown, so the
									// sidebar update below is skipped for this event.
									return;
									}
								}
								if(!MainActivity.touched)
								{
								if(mainActivity.PopUpVisible)
								{
									mainActivity.ShowPopUpMessage(temp_menu);
								}
								if(ucHeader != null)
								{
									if(MainActivity.currentScreen == 1 || MainActivity.currentScreen == 3)
									{
										if(!MainActivity.isPlayScreenMode)
										{
											UpdateRendererDisplay(temp_selectedsource,temp_masterdevice);
											return;
										}
									}
								}
								if(ucSidebarPlayer != null)
									UpdateSidebarDisplay(selectedSource, temp_masterdevice);
								}
							}
							else {
								// Events that do not concern this source close a menu left active
								// by an earlier event and refresh the view for the current screen.
								// The loop also counts events up to touchcountrefresh, then resets
								// the count and clears touched.
								if (MenuIsActive) {
									try{
									if(MainActivity.currentScreen == 3)
									{
										MenuIsActive = false;
										UpdateRendererDisplay(temp_selectedsource,temp_masterdevice);
									}
									else if (MainActivity.currentScreen == 1 && !MainActivity.isPlayScreenMode) {
										MenuIsActive = false;
										UpdateRendererDisplay (temp_selectedsource, temp_masterdevice);
									} else {
										MenuIsActive = false;
										mainActivity.ShowPopUpMessage (temp_menu);
									}}catch{}
								}
								if(MainActivity.touchcount < MainActivity.touchcountrefresh)
								{
									MainActivity.touchcount++;
								}
								else
								{
									MainActivity.touched = false;
									MainActivity.touchcount = 0;
								}
							}
						}
						else
						{
							if ((DeviceIndex == TA_Net_API.net_api.master.DeviceIndex && newDevice == false) && masterID && newStatus == ta_source.MS_DevicePowerState && TA_Net_API.net_api.Sources [TA_Net_API.net_api.master.DeviceIndex.ToString ()].DeviceStatus.ON == false) {
								mainActivity.RendererDisconnect();	
							}
						}
					}
			}
			else if(newDevice == false && newStatus == ta_source.MS_Volume)
			{
				UpdateSidebarVolumeDisplay (selectedSource, TA_Net_API.net_api.master);
			}
		}
		/// <summary>
		/// Refreshes list adapters only when the selected source's media status differs from the
		/// last one seen. With server-list focus a status of MS_NONE also clears the selected row.
		/// With playlist focus only the playlist refreshes, and with any other focus both lists do.
		/// The new status is recorded afterwards.
		/// </summary>
		private void UpdateList()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "UpdateList");
			if (selectedSource != null) {
			if(selectedSource.MediaStatus != null)
			{
				if(selectedSource.MediaStatus.status != lastMediaStatus)
				{
					if(currentFocus == FOCUS_SL)
					{
						if(selectedSource.MediaStatus.status == ta_source.MS_NONE)
						{
							this.ucServerList.adapter.setDeselectedItem();
						}
						mainActivity.TA_WriteLogFile("MainEngine : \t", "UpdateList_1");
						activity.RunOnUiThread (() => {
							ucServerList.adapter.NotifyDataSetChanged();
						});
					}
					else if(currentFocus == FOCUS_PL)
					{
						mainActivity.TA_WriteLogFile("MainEngine : \t", "UpdateList_2");
						activity.RunOnUiThread (() => {
							ucPlaylist.adapter.NotifyDataSetChanged();
						});
					}
					else {
							mainActivity.TA_WriteLogFile("MainEngine : \t", "UpdateList_3");
							activity.RunOnUiThread (() => {
							if(ucPlaylist != null)
							{
								this.ucPlaylist.adapter.NotifyDataSetChanged();
							}
						if(ucServerList != null)
						{
							this.ucServerList.adapter.NotifyDataSetChanged();
						}
						});
					}
					lastMediaStatus = selectedSource.MediaStatus.status;
				}

			}
		}
	}			
		/// <summary>
		/// Shows the menu while a list view is active; otherwise shows the plain list.
		/// </summary>
		public void UpdateDisplay()
		{

				ta_source temp_selectedsource = selectedSource;
				ta_source temp_masterdevice = TA_Net_API.net_api.master;
				ta_menu temp_menu = TA_Net_API.net_api.menu;
			mainActivity.TA_WriteLogFile("MainEngine : \t", "UpdateDisplay");

			if(temp_menu.ListView.ListViewActive)
			{
				this.ucHeader.ShowMenue(temp_selectedsource,temp_masterdevice);
			}
			else {
				if(temp_menu != null)
				{
					if(temp_menu.ListView.ListViewActive)
					{
						this.ucHeader.ShowMenue(temp_selectedsource,temp_masterdevice);
					}
					else
					{
						this.ucHeader.ShowList(temp_selectedsource,temp_masterdevice);	
					}
				}			
		}
	}
		/// <summary>
		/// Shows the menu when a list view, popup-style list or popup is active; otherwise shows
		/// the list.
		/// </summary>
		public void UpdateRendererDisplay(ta_source source, ta_source master)
		{
				
			ta_menu temp_menu = TA_Net_API.net_api.menu;
			if(temp_menu.ListView.ListViewActive || temp_menu.ListView.PopupStyle || temp_menu.PopUp.PopUpActive)
			{
				this.ucHeader.ShowMenue(source, master);
			}
			else {
				if(temp_menu != null)
				{
					if(temp_menu.ListView.ListViewActive)
					{
						this.ucHeader.ShowMenue(source, master);
					}
					else
					{
					this.ucHeader.ShowList(source, master);
					}
				}
			}		
		}

		/// <summary>
		/// Queued on a pool thread; only the master is used for the volume shown, and source is not
		/// read.
		/// </summary>
		public void UpdateSidebarVolumeDisplay (ta_source source, ta_source master)
		{
			ThreadPool.QueueUserWorkItem (o => {
				ucSidebarPlayer.UpdateVolumeInformation (master);
			});
		}
		/// <summary>
		/// In play-screen mode, with a playlist view present, the play screen is updated; otherwise
		/// the sidebar player is updated with source and master.
		/// </summary>
		public void UpdateSidebarDisplay (ta_source source, ta_source master)
		{
			ThreadPool.QueueUserWorkItem (o => {
				if(ucPlaylist != null && MainActivity.isPlayScreenMode)
				{
					ucPlayScreen.UpdateInformation (source);
				}
				else
				{
					ucSidebarPlayer.UpdateInformation (source, master);
				}
			});
		}
		/// <summary>
		/// Acts only when the source's current command is 48899, and then sets exactly one of the
		/// five play flags, or none for MS_NONE. The &lt;= MS_STOP test comes before the FFWD, FRWD
		/// and NONE tests, so any of those whose value is not above MS_STOP is handled as stop.
		/// Other statuses leave the flags as they are.
		/// </summary>
		public void UpdateSyncDevice2AppStatus(ta_source source)
		{

			if(source.CurrentCommand == 48899)
			{
				if(source.MediaStatus.status == ta_source.MS_PLAY)
				{
					isPlay = true;
					isPause = false;
					isStop = false;
					isFF = false;
					isFR = false;
				}
				else if(source.MediaStatus.status == ta_source.MS_PAUSE)
				{
					isPlay = false;
					isPause = true;
					isStop = false;
					isFF = false;
					isFR = false;
				}
				else if(source.MediaStatus.status <= ta_source.MS_STOP)
				{
					isPlay = false;
					isPause = false;
					isStop = true;
					isFF = false;
					isFR = false;
				}
				else if(source.MediaStatus.status == ta_source.MS_FFWD)
				{
					isPlay = false;
					isPause = false;
					isStop = false;
					isFF = true;
					isFR = false;
				}
				else if(source.MediaStatus.status == ta_source.MS_FRWD)
				{
					isPlay = false;
					isPause = false;
					isStop = false;
					isFF = false;
					isFR = true;
				}
				else if(source.MediaStatus.status == ta_source.MS_NONE)
				{
					isPlay = false;
					isPause = false;
					isStop = false;
					isFF = false;
					isFR = false;
				}
			}
		}
		 
		/// <summary>
		/// Returns a new SortedList copied from the net API's sources, so callers can enumerate it
		/// while the original changes; with no net API the list is empty.
		/// </summary>
		public SortedList<string,ta_source> GetSources()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "GetSources");
			SortedList<string,ta_source> temp_sl = new SortedList<string, ta_source>();
			if(TA_Net_API.net_api != null)
			{
				temp_sl = new SortedList<string, ta_source>(TA_Net_API.net_api.Sources);	
			}
			return temp_sl;
		}
		/// <summary>
		/// Selects the source on the device, closes the SCL popup and saves it as the last external
		/// source. It then runs ReloadViewEvent with status 0 so the menu and display path
		/// refreshes for the new source.
		/// </summary>
		public void SwitchSource(ta_source source)
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "SwitchSource");
			selectedSource = source;
			MainEngine me = MainEngine.Instance;
			TA_Net_API.net_api.SelectSource(source.DeviceName);
			me.ucSCL.ClosePopUp();
			MainActivity.LastExternSource = source.DeviceName;
			me.mainActivity.saveSettings();
			ReloadViewEvent (source.DeviceIndex, false, false, 0);
		}
		
		/// <summary>
		/// "SCL" selects both the SCL and the UPnP/DLNA source names in that order; "Sources"
		/// reselects the current source; any other name is ignored.
		/// </summary>
		public void ChangeActiveView(string name)
		{
		mainActivity.TA_WriteLogFile("MainEngine : \t", "ChangeActiveView");
			if(name == "SCL")
			{
				TA_Net_API.net_api.SelectSource("SCL");
				TA_Net_API.net_api.SelectSource("UPNP/DLNA");
			}
			else if(name == "Sources")
			{
				if(selectedSource != null)
				{
					TA_Net_API.net_api.SelectSource(selectedSource.DeviceName);
				}				
			}
		}
		public void InitNavigation()
		{
		}
		public void InitStack()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "InitStack");
			StackEvent();
		}

		private void StackStarted(object sender, EventArgs args)
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "StackStarted");
			Instance.activity.RunOnUiThread(() =>
			{
				StackEvent();
			});
		}

		/// <summary>
		/// On a pool thread, takes the application object as the stack, subscribes to media-server
		/// and room events, loads the rooms already known, and then starts the stack timer.
		/// </summary>
		public void StackEvent()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "StackEvent");

			ThreadPool.QueueUserWorkItem (o =>
			{

				iStack = activity.Application as Stack;
				iStack.Library.MediaServerAdded +=new EventHandler<EventArgsMediaServer>(MediaServerAdded);
				iStack.Library.MediaServerRemoved +=new EventHandler<EventArgsMediaServer>(MediaServerRemoved);
				upnpBrowser.dataChanged += HandledataChanged;		
				iStack.House.RoomAdded +=new EventHandler<Linn.Topology.EventArgsRoom>(RoomAdded);
				iStack.House.RoomRemoved +=new EventHandler<Linn.Topology.EventArgsRoom>(RoomRemoved);
				RefreshRooms();
				iStack.TimerStart();
			}); 
		}
		/// <summary>
		/// The list is cleared first, and the rooms are copied into a new list so that changes to
		/// the house during the loop do not affect it. Each AddRenderer call finishes on its own
		/// pool thread.
		/// </summary>
		private void RefreshRooms()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "RefreshRooms");
			RendererList.Clear();
			IList<IRoom> rooms = new List<IRoom>(iStack.House.Rooms);

			foreach (IRoom r in rooms) 
			{
				AddRenderer((Room)r);
			}
		}
		/// <summary>
		/// Handlers are removed using new delegate instances; this works because delegates compare
		/// equal by target and method.
		/// </summary>
		private void StackStopped(object sender, EventArgs args)
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "StackStopped");
			ThreadPool.QueueUserWorkItem (o => 
			{
				iStack.Library.MediaServerAdded -=new EventHandler<EventArgsMediaServer>(MediaServerAdded);
				iStack.Library.MediaServerRemoved -=new EventHandler<EventArgsMediaServer>(MediaServerRemoved);
				iStack.House.RoomAdded -=new EventHandler<Linn.Topology.EventArgsRoom>(RoomAdded);
				iStack.House.RoomRemoved -=new EventHandler<Linn.Topology.EventArgsRoom>(RoomRemoved);
			});
		}
		/// <summary>
		/// The server is wrapped for the browser on the UI thread.
		/// </summary>
		private void MediaServerAdded(object sender, EventArgsMediaServer e)
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "MediaServerAdded");
			activity.RunOnUiThread(() =>
			{
				upnpBrowser.AddServer(new ModelMediaServer(e.MediaServer,iStack.iEventServer));
			});
		}
		private void MediaServerRemoved(object sender, EventArgsMediaServer e)
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "MediaServerRemoved");
		}
		private void RoomAdded(object sender, Linn.Topology.EventArgsRoom e)
		{
			AddRenderer((Linn.Topology.Room)e.Room);
		}
		private void RoomRemoved(object sender, Linn.Topology.EventArgsRoom e)
		{
			RemoveRenderer((Linn.Topology.Room)e.Room);
		}		
		private void HandledataChanged()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "HandledataChanged");
			DataChangedEvent();
		}
		/// <summary>
		/// Forwards the browser's data change to the server list view, if that view exists.
		/// </summary>
		public void DataChangedEvent() 
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "DataChangedEvent");
			if(ucServerList != null)
			{
				ucServerList.DataChangedEvent ();
			}
		}
		/// <summary>
		/// The cover is updated only when the item has an album-art URL; the title, artist and
		/// album text are always sent to both the sidebar and the play screen. A null item does
		/// nothing.
		/// </summary>
		public void UpdateCoverInformation(mediaItem mi)
		{
			mainActivity.TA_WriteLogFile("MainEngine  :\t\tUpdCoInfo : \t\t", mi?.Name + " : " + mi?.AlbumArtURL);
			if(mi != null)
			{
				if(mi.AlbumArtURL != null)
				{
					ucSidebarPlayer.UpdateCoverArt(mi.AlbumArtURL);
				}
				ucSidebarPlayer.UpdateInformation(mi.Name, mi.Interpret, mi.Album);
				ucPlayScreen.UpdateTextInformation (mi.Name, mi.Interpret, mi.Album);
			}
		}
		public void RefreshPlayDisplay()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "RefreshPlayDisplay");
			this.ucPlaylist.RefreshPlaylistDisplay();
			this.ucServerList.RefreshPlaylistDisplay();
			if(ucInternetRadio!= null)
				this.ucInternetRadio.RefreshPlaylistDisplay();
		}
		/// <summary>
		/// Screen 0 uses the server icon, 1 the default icon and 2 the radio icon; any other screen
		/// keeps the server icon that was set first.
		/// </summary>
		public void SetDefaultImages()
		{
			mainActivity.TA_WriteLogFile("MainEngine : \t", "SetDefaultImages");
			int defaulticon = Resource.Drawable.server_item;
			switch(MainActivity.currentScreen)
			{
			case 0: defaulticon = Resource.Drawable.server_item;break;
			case 1: defaulticon = Resource.Drawable.todefault;break;
			case 2: defaulticon = Resource.Drawable.radio_item;break;
			}																
			ucSidebarPlayer.DefaultCoverArt (defaulticon);
			ucPlayScreen.DefaultCoverArt (defaulticon);
		}
	}
}
