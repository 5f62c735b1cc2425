/*
 * Builds the server-browsing screen: it inflates a layout, wires its buttons and search box, and
 * binds a ListView to a ServerAdapter filled from the shared MainEngine's upnpBrowser content.
 * Browse results arrive through DataChangedEvent and the browser's Completed event, and both copy
 * the browser content into the adapter on the UI thread. Back navigation clears the list and asks
 * the browser to go up a level. Typing restarts a one-second timer whose expiry rebuilds the
 * search items, while the text "#getlog" instead fetches a journal from the connected device over
 * HTTP, writes and zips it, then calls SendDMail. Repeat and shuffle values reported by the device
 * are mirrored into the engine's playlist flags, and view changes from timers or the HTTP callback
 * go through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading;
using Android.App;
using Android.Runtime;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Util;
using Android.Text;
using TELLAVEL;
using static TELLAVEL.TA_Net_API;
using GarneTia;
using System.Net;
using System.IO;
using Java.Util.Zip;
namespace GarneTia
{
	public class ucServerList
	{
		/// <summary>
		/// Static paths under external storage; AsyncContentHandler rebuilds the same folder and
		/// text-file paths locally rather than reading these fields.
		/// </summary>
		public static string storageRoot = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
		public static string document = Path.Combine(storageRoot, "BRATAZA Control");
		public static string devicelogfilepath = Path.Combine(document, "DeviceLogFile.txt");
		public static string deviceziplogfilepath = Path.Combine(document, "DeviceLogFile1.zip");
		public  System.IO.StreamWriter sw;
		public Thread thread;
		public LinearLayout linServerList;
		public LinearLayout MenuFrame;
		public ProgressBar pbMain;
		public RelativeLayout view;
		/// <summary>
		/// Static, so the search state and last search text are shared by every instance of this
		/// screen.
		/// </summary>
		static public bool isSearch = false;
		static public string searchStr = "";
		public bool AddMode;
		public string editStat;

		public EditText tbSearch;
		public TextView lbTitle;
		public bool showPlaylist = true;
		public System.Timers.Timer t;
		public bool ShowModeRenderer;
		private System.Timers.Timer BrowseBackTimer;
		private System.Timers.Timer SearchTimer;
		/// <summary>
		/// Timer intervals in milliseconds: BrowseBackTimer fires 100 ms after a smooth scroll
		/// starts, SearchTimer 1 s after the last keystroke.
		/// </summary>
		private const double BrowseBackTimeOut = 100;
		private const double SearchTimeOut = 1000;
		private int savedposition;
		private System.Net.HttpWebRequest logRequest;
		private bool DeviceLogFileExist;

		public static  bool isRunning; 
		/// <summary>
		/// Backing list that AddItemsQuery renders into linServerList; addIndex is the next
		/// position in it to render, and resetting it to 0 makes the next run empty the container
		/// and start over.
		/// </summary>
		private static List<dbItem> dbItemList = new List<dbItem>();
		public static int addIndex = 0;

		public ListView lvServer;
		public ServerAdapter adapter;
		private string placeholderHost= "device.example";
		private string LogFileUrl= "http://device.example:19531/entries";
		/// <summary>
		/// Registers itself on the engine first, so handlers that run later reach this screen
		/// through MainEngine.Instance; an exception during setup is logged and not rethrown, so
		/// construction finishes with only the fields assigned before the failing step.
		/// </summary>
		public ucServerList()
		{
			try
			{
				WriteInLogFile("ucServerList : \t\tucServerList");
				MainEngine me = MainEngine.Instance;
				me.ucServerList = this;
				var inflator = (LayoutInflater)me.context.GetSystemService(Android.Content.Context.LayoutInflaterService);
				view = (RelativeLayout)inflator.Inflate(Resource.Layout.ucServerListView, null);
				linServerList = view.FindViewById<LinearLayout>(Resource.Id.linServerList);
				tbSearch = view.FindViewById<EditText>(Resource.Id.tbSearch);
				tbSearch.AfterTextChanged += HandleAfterTextChanged;
				tbSearch.Selected = false;
				lbTitle = view.FindViewById<TextView>(Resource.Id.lbTitle);
				view.FindViewById<ImageButton>(Resource.Id.btnBack).Click += ButtonBackClicked;
				view.FindViewById<ImageButton>(Resource.Id.btnModeToogle).Click += ButtonToggleModeClicked;
				view.FindViewById<ImageButton>(Resource.Id.btnSearch).Click += ButtonSearchClicked;
				pbMain = view.FindViewById<ProgressBar>(Resource.Id.pbServer);
				pbMain.Visibility = ViewStates.Invisible;
				me.upnpBrowser.Completed += HandleCompleted;
			   
				// The adapter is not created yet, so this call only hides the progress bar and
				// then returns at its null-adapter check.
				DataChangedEvent();
								
				lvServer = view.FindViewById<ListView>(Resource.Id.lvServer);
				lvServer.FastScrollEnabled = true;
				lvServer.ChoiceMode = ChoiceMode.Single;
				lvServer.Divider = null;
				lvServer.DividerHeight = 0;
				if (adapter == null)
				{
					adapter = new ServerAdapter(me.context, 2130968615);
				}
				lvServer.Adapter = adapter;
				// The timer repeats until ScrollToPosition stops it on the UI thread, so the jump
				// normally happens once per smooth scroll.
				BrowseBackTimer = new System.Timers.Timer(BrowseBackTimeOut);
				BrowseBackTimer.Elapsed += (d, e) =>
				{
					ScrollToPosition(savedposition);
				};
				SearchTimer = new System.Timers.Timer(SearchTimeOut);
				SearchTimer.Elapsed += (d, e) =>
								{
								// The timer is stopped first so SetSearch runs once per pause in
								// typing, not every second; it runs on the UI thread, which reads the
								// adapter.
								SearchTimer.Stop();
								me.activity.RunOnUiThread(SetSearch);
								};
					
					}
			catch (Exception ex)
			{ WriteInLogFile("ucServerList" + ex.ToString()); }
		}
		public void MediaStatusChanged(ta_source source)
		{
		}


		/// <summary>
		/// Starts at -10 so the first reported repeat value that differs from it is applied; later
		/// calls with the same value change nothing.
		/// </summary>
		int Old_Media_Status_ReSh = -10;
		/// <summary>
		/// Maps the device's repeat value onto the three playlist flags. Leaving shuffle calls
		/// SetPlayIndexBack, entering shuffle reshuffles around the current index and resets
		/// currentIndex to 0, and an unknown value clears all three flags. Because it only acts on
		/// a change, repeated notifications never reshuffle.
		/// </summary>
		public void ShuffleChanged(ta_source source)
		{
			int newRepeat = source.MediaStatus.Repeat;
			if (Old_Media_Status_ReSh != newRepeat)
			{
				MainEngine engine = MainEngine.Instance;
				if (newRepeat == (int)repeatMode.none)
				{
					if (engine.playlist.isShuffle)
					{

						engine.playlist.SetPlayIndexBack();
					}
					engine.playlist.isShuffle = false;
					engine.playlist.isRepeat = false;
					engine.playlist.isRepeatOne = false;
				}
				else if (newRepeat == (int)repeatMode.one)
				{
					if (engine.playlist.isShuffle)
					{

						engine.playlist.SetPlayIndexBack();
					}
					engine.playlist.isShuffle = false;
					engine.playlist.isRepeat = false;
					engine.playlist.isRepeatOne = true;
				}
				else if (newRepeat == (int)repeatMode.all)
				{
					if (engine.playlist.isShuffle)
					{

						engine.playlist.SetPlayIndexBack();
					}
					engine.playlist.isShuffle = false;
					engine.playlist.isRepeat = true;
					engine.playlist.isRepeatOne = false;
				}
				else if (newRepeat == (int)repeatMode.shuffle)
				{
					if (!engine.playlist.isShuffle)
					{
						InitShuffle();
						engine.playlist.currentIndex = 0;
					}
					engine.playlist.isShuffle = true;
					engine.playlist.isRepeat = false;
					engine.playlist.isRepeatOne = false;
				}
				else if (newRepeat == (int)repeatMode.shuffleAll)
				{
					if (!engine.playlist.isShuffle)
					{
						InitShuffle();
						engine.playlist.currentIndex = 0;
					}
					engine.playlist.isShuffle = true;
					engine.playlist.isRepeat = true;
					engine.playlist.isRepeatOne = false;
				}
				else
				{
					engine.playlist.isShuffle = false;
					engine.playlist.isRepeat = false;
					engine.playlist.isRepeatOne = false;
				}
				Old_Media_Status_ReSh = newRepeat;
			}
		}

		/// <summary>
		/// Shuffles the playlist screen's adapter normally, but this screen's adapter when the
		/// engine is in direct-play mode.
		/// </summary>
		void InitShuffle()
		{
			MainEngine engine = MainEngine.Instance;
			if (!engine.isDirectPlay)
			{
				engine.ucPlaylist.adapter.Shuffle(engine.playlist.currentIndex, true);
			}
			else
			{
				adapter.Shuffle(engine.playlist.currentIndex, true);
			}
		}

		/// <summary>
		/// Toggles search mode. Opening hides the menu frame and empties the previous search items;
		/// closing clears the text, which fires AfterTextChanged and restarts SearchTimer, but
		/// SetSearch then does nothing because isSearch is already false.
		/// </summary>
		private void ButtonSearchClicked(object sender, EventArgs e)
		{
			WriteInLogFile("ucServerList : \t\tButtonSearchClicked");

			if (MenuFrame != null)
			{
				if (MenuFrame.Visibility != ViewStates.Gone && !isSearch)
				{
					MenuFrame.Visibility = ViewStates.Gone;
				}
			}
			MainEngine me = MainEngine.Instance;
			if (!isSearch)
			{
				isSearch = true;
				tbSearch.Visibility = ViewStates.Visible;
				adapter.SearchItems.Clear();
			}
			else
			{
				isSearch = false;
				tbSearch.Visibility = ViewStates.Gone;
				tbSearch.Text = ("");
				SearchFilter("");
				me.mainActivity.HideKeyboard(tbSearch);
			}
			me.activity.RunOnUiThread(() =>
			{
				adapter.NotifyDataSetChanged();
			});
		}
		public void DisableSearch()
		{
			WriteInLogFile("ucServerList : \t\tDisableSearch");
			// Does nothing when search is not active, so it is safe to call from every back path.
			bool wasSearch = isSearch;
			if (wasSearch)
			{
				isSearch = false;
				tbSearch.Visibility = ViewStates.Gone;
				tbSearch.Text = ("");
				SearchFilter("");
				var me = MainEngine.Instance;
				me.mainActivity.HideKeyboard(tbSearch);
			}
		}

		/// <summary>
		/// Runs on the UI thread when SearchTimer expires. It stores the box text in the static
		/// searchStr, empties SearchItems and passes every item of a snapshot of the browser
		/// content to adapter.Add; no comparison with the text happens in this method.
		/// </summary>
		void SetSearch()
		{
			MainEngine me = MainEngine.Instance;
			if (isSearch)
			{
				searchStr = tbSearch.Text;
				adapter.SearchItems.Clear();
				try
				{
					// Copying first means the loop iterates a private list even if the browser
					// replaces its content meanwhile.
					var tempSearchItemList = new List<dbItem>(me.upnpBrowser.GetContent);

					foreach (var dbi in tempSearchItemList)
					{
						adapter.Add(dbi);
					}
				}
				catch (Exception ex)
				{ WriteInLogFile("ucServerList : \t\tHandleAfterTextChanged_: \t\t" + tbSearch.Text + " :/: " + ex.ToString()); }
				me.activity.RunOnUiThread(() =>
				{
					adapter.NotifyDataSetChanged();
				});
                
				
			}
		}

		private void HandleAfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
		{
			WriteInLogFile("ucServerList : \t\tHandleAfterTextChanged : \t\t" + tbSearch.Text);
			// This exact text acts as a command instead of a search; an empty connectedIP means no
			// device is connected, so only a toast is shown.
			if (tbSearch.Text == "#getlog")
			{
				var me = MainEngine.Instance;
				if (net_api.connectedIP == "")
				{
					WriteInLogFile("UcServer :\t\tGetLog :\t\tNoDeviceConnected");
					me.mainActivity.ShowToast("NoDeviceConnected");
					
				}
				else
				{
					me.activity.RunOnUiThread(() =>
					{
						me.mainActivity.DeviceLogBusyFrame.Visibility = ViewStates.Visible;
						me.mainActivity.DeviceLogBusy.Visibility = ViewStates.Visible;
					});
					
					string url = LogFileUrl.Replace(placeholderHost, net_api.connectedIP);
					
					logRequest = (HttpWebRequest)HttpWebRequest.Create(url);
					
					logRequest.Accept = "application/vnd.fdo.journal";
					// The response is handled on a background thread by AsyncContentHandler, which
					// gets the request back through AsyncState.
					logRequest.BeginGetResponse(AsyncContentHandler, logRequest);
					// Stopping the timer and leaving search prevents the command text from being
					// run as a search; clearing the text restarts the timer, but SetSearch then
					// finds isSearch false.
					SearchTimer.Stop();
					DisableSearch();
				}
			}
			else
			{
				SearchTimer.Stop();
				SearchTimer.Start();
			}
		}
		/// <summary>
		/// Reads the whole journal response into memory, replaces DeviceLogFile.txt with it, zips
		/// it to DeviceLogFile2.zip and calls SendDMail. Both the success path and the catch path
		/// hide the busy overlay that HandleAfterTextChanged showed.
		/// </summary>
		void AsyncContentHandler(IAsyncResult result)
		{
			string logFolder=Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
			logFolder = Path.Combine(logFolder, "BRATAZA Control");
			string listLocation = Path.Combine(logFolder, "DeviceLogFile.txt");
			string Ziplocation = Path.Combine(logFolder, "DeviceLogFile1.zip");
			try
			{

				using (WebResponse response = ((HttpWebRequest)result.AsyncState).EndGetResponse(result))
				{
					using (StreamReader stream = new StreamReader(response.GetResponseStream()))
					{
						string data;

						data = stream.ReadToEnd();
						stream.Close();


						DeviceLogFileExist = System.IO.File.Exists(listLocation);
						if (DeviceLogFileExist == true)
						{
							File.Delete(listLocation);
						}
						sw = new StreamWriter(listLocation);
						sw.WriteLine(data);
						
						sw.AutoFlush = true;
						sw.Close();
						Compress(logFolder,"DeviceLogFile.txt","DeviceLogFile2.zip");

						MainEngine me1 = MainEngine.Instance;
						me1.mainActivity.SendDMail("Test");
						me1.activity.RunOnUiThread(() =>
						{
							me1.mainActivity.DeviceLogBusyFrame.Visibility = ViewStates.Gone;
							me1.mainActivity.DeviceLogBusy.Visibility = ViewStates.Gone;
						});
					}
				}
			}
			catch (Exception e)
			{
				MainEngine me = MainEngine.Instance;
				WriteInLogFile("UcServer :\t\tGetLog_e :\t\t" + e.ToString());
				me.mainActivity.ShowToast("Error whie loading the LogFile");

				me.activity.RunOnUiThread(() =>
				{
					me.mainActivity.DeviceLogBusyFrame.Visibility = ViewStates.Gone;
					me.mainActivity.DeviceLogBusy.Visibility = ViewStates.Gone;
				});
			}

		}
		/// <summary>
		/// Writes a zip holding one entry named after the file, with the whole file read into
		/// memory; FileMode.Create overwrites an existing zip of the same name.
		/// </summary>
		public void Compress(string path, String filename, String zipname)
		{
			string zipLocation = Path.Combine(path, zipname);
			string fileLocation = Path.Combine(path, filename);
			FileStream outStream = new FileStream(zipLocation, FileMode.Create);
			ZipOutputStream zipOut =
				new ZipOutputStream(outStream);
			var zipEntry = new ZipEntry(filename);
			zipOut.PutNextEntry(zipEntry);
			var bytes = File.ReadAllBytes(fileLocation);
			zipOut.Write(bytes);
			zipOut.CloseEntry();
			zipOut.Close();
			zipOut.Dispose();
			outStream.Dispose();

		}
		public void SearchFilter(string str)
		{

		}
		/// <summary>
		/// Flips between add and normal mode; editStat ("Add" or "None") is what AddItem and
		/// UpdateEditStatus hand to each row.
		/// </summary>
		private void ButtonToggleModeClicked(object sender, EventArgs e)
		{
            ImageButton imgBtn = view.FindViewById<ImageButton>(Resource.Id.btnModeToogle);
			if (AddMode == false)
			{
				
				AddMode = true;
				editStat = "Add";
				
				adapter.NotifyDataSetChanged();
				showPlaylist = false;
				imgBtn.SetImageResource(Resource.Drawable.ic_menuedit_select);
				

			}
			else

			{
				showPlaylist = true;
				editStat = "None";
				AddMode = false;
				imgBtn.SetImageResource(Resource.Drawable.ic_menuedit_deselect);
				adapter.NotifyDataSetChanged();
			}

		}

		/// <summary>
		/// Unlike BrowseBack, this always asks the browser to go up, even at the root, and leaves
		/// renderer mode afterwards rather than instead.
		/// </summary>
		private void ButtonBackClicked(object sender, EventArgs e)
		{
			WriteInLogFile("ucServerList : \t\tButtonBackClicked");
			
			DisableSearch();
			var me = MainEngine.Instance;
			adapter.Clear();
			me.ServerBrowseBack = true;
			pbMain.Visibility = ViewStates.Visible;
			if (thread != null)
			{
				// ClearList also aborts the thread, so the views and the backing list are emptied
				// both before and after the abort.
				ClearList();
				thread.Abort();
				ClearList();
			}
			addIndex = 0;
			me.upnpBrowser.BrowseBack();
			if (me.mainActivity.ShowModeRenderer)
			{
				me.mainActivity.ButtonRendererClicked(null, null);
			}
		}
		/// <summary>
		/// Returns true when the back press was consumed, either by leaving renderer mode or by
		/// going up one level; at the browse root it returns false so the caller can handle the
		/// key.
		/// </summary>
		private bool BrowseBack()
		{
			WriteInLogFile("ucServerList : \t\tBrowseBack");
			DisableSearch();
			var me = MainEngine.Instance;
			bool handled = false;
			if (me.mainActivity.ShowModeRenderer)
			{
				me.mainActivity.ButtonRendererClicked(null, null);
				handled = true;
			}
			else
			{
				if (!me.upnpBrowser.BrowseRoot)
				{
					adapter.Clear();
					me.ServerBrowseBack = true;
					pbMain.Visibility = ViewStates.Visible;
					if (thread != null)
					{
						ClearList();
						thread.Abort();
						ClearList();
					}
					addIndex = 0;
					me.upnpBrowser.BrowseBack();
					handled = true;
				}
			}
			return handled;
		}
		/// <summary>
		/// Starts a smooth scroll, then 100 ms later the timer jumps exactly there:
		/// ScrollSmoothToPosition(40) saves 40, and ScrollToPosition(40) calls SetSelection(40) and
		/// resets savedposition to 0.
		/// </summary>
		public void ScrollSmoothToPosition(int position)
		{
			WriteInLogFile("ucServerList : \t\tScrollSmoothToPosition");
			lvServer.SmoothScrollToPosition(position);
			savedposition = position;
			BrowseBackTimer.Start();
		}
		public void ScrollToPosition(int position)
		{
			WriteInLogFile("ucServerList : \t\tScrollToPosition");
			var me = MainEngine.Instance;
			me.activity.RunOnUiThread(() =>
			{
				lvServer.IsItemChecked(position);
				lvServer.SetSelection(position);
				BrowseBackTimer.Stop();
				savedposition = 0;
			});
		}
		/// <summary>
		/// Runs its body once: the static InitLvserver flag it sets blocks later calls. It fixes
		/// the server list's height to its measured height and gives the playlist list the same
		/// height; a height above 32767 would make Convert.ToInt16 throw.
		/// </summary>
		private void HandleCompleted()
		{
			WriteInLogFile("ucServerList : \t\tHandleCompleted");
			var me = MainEngine.Instance;
			if (!MainActivity.InitLvserver)
			{
				WriteInLogFile("ucServerList : \t\tHandleCompleted_1");
			ViewGroup.LayoutParams parms = lvServer.LayoutParameters;
			double result = System.Math.Ceiling(
				(float)lvServer.MeasuredHeight);
				int height = System.Convert.ToInt16(result.ToString());
				parms.Height = height;
				me.activity.RunOnUiThread(() =>
				{
					lvServer.RequestLayout();
				});
				me.ucPlaylist.lvPlaylist.LayoutParameters.Height = height;
				me.activity.RunOnUiThread(() =>
				{
					me.ucPlaylist.lvPlaylist.RequestLayout();
					me.ucPlaylist.adapter.NotifyDataSetChanged();
				});
				MainActivity.InitLvplaylist = false;
				MainActivity.InitByClick = true;
				MainActivity.InitLvserver = true;
			}
		}

		/// <summary>
		/// Hides the progress bar, then on the UI thread swaps a snapshot of the browser content
		/// into adapter.Items under a lock and, in search mode, adds a second snapshot to the
		/// search items. With two copies the list handed to the adapter is not the one iterated for
		/// the search adds.
		/// </summary>
		public void DataChangedEvent()
		{
			WriteInLogFile("ucServerList : \t\tDataChangedEvent");
			var me = MainEngine.Instance;
			me.activity.RunOnUiThread(() =>
			{
				try
				{
					pbMain.Visibility = ViewStates.Invisible;
				}
				catch (Exception ex)
				{ WriteInLogFile("ucServerList : \t\tDataChangedEvent : " + ex.ToString()); }
				});
			if (adapter == null)
			{
				WriteInLogFile("ucServerList : \t\tDataChangedEvent_ad_nu ");
				return;
			}
			else
			{
				var tempItemList = new List<dbItem>(me.upnpBrowser.GetContent);
				var tempSearchItemList = new List<dbItem>(me.upnpBrowser.GetContent);
				me.activity.RunOnUiThread(() =>
				{
					try
					{
						lock (adapter.Items)
						{
							adapter.Items.Clear();
							adapter.Items = tempItemList;
							adapter.NotifyDataSetChanged();
						}
						if (isSearch)
						{
							lock (adapter.SearchItems)
							{
								foreach (var dbi in tempSearchItemList)
								{
									adapter.Add(dbi);
								}
							}
							adapter.NotifyDataSetChanged();
						}
					}
					catch (Exception ex)
					{ WriteInLogFile("ucServerList : \t\tDataChangedEvent_1 : " + ex.ToString()); }
				});
			}
		}

		/// <summary>
		/// Renders dbItemList from addIndex onward, posting each row to the UI thread and sleeping
		/// 75 ms between rows, so 20 rows block the caller for about 1.5 s. Count is reread on
		/// every pass, so items appended during the run are rendered too.
		/// </summary>
		public void AddItemsQuery()
		{
			WriteInLogFile("ucServerList : \t\tAddItemsQuery");
			var me = MainEngine.Instance;
			if (addIndex == 0)
			{
				me.activity.RunOnUiThread(() =>
				{
					linServerList.RemoveAllViews();
				});
			}
			int count = dbItemList.Count;
			for (int i = addIndex; i < count; i++)
			{
				var item = dbItemList[i];
				// The item variable is declared inside the loop, so each posted lambda keeps its
				// own item.
				me.activity.RunOnUiThread(() =>
				{
					AddItem(item);
				});
				Thread.Sleep(75);
				addIndex++;
				count = dbItemList.Count;
			}

			me.activity.RunOnUiThread(() =>
			{
				pbMain.Visibility = ViewStates.Invisible;
			});
			isRunning = false;
		}
		/// <summary>
		/// Sets the remote playlist's play flag to whether the shared network API exists and is
		/// connected.
		/// </summary>
		private void TimerTick(object sender, ElapsedEventArgs e)
		{
			WriteInLogFile("ucServerList : \t\tTimerTick");
			MainEngine engine = MainEngine.Instance;
			if ((net_api != null) && (net_api.Connected))
			{
				RemotePlaylist.RPlaylist.play = true;
			}
			else
			{
				RemotePlaylist.RPlaylist.play = false;
			}
		}


		public void AddItemRange(List<dbItem> dbiList)
		{
			WriteInLogFile("ucServerList : \t\tAddItemRange");
			foreach (var dbi in dbiList)
			{
				AddItem(dbi);
			}
		}

		/// <summary>
		/// Must run on the UI thread. The new row's index is the container's current child count,
		/// so rows are numbered in the order they are added, and the current search text is applied
		/// at once.
		/// </summary>
		public void AddItem(dbItem dbi)
		{
			WriteInLogFile("ucServerList : \t\tAddItem");
			var item = new ucServerListItem(MainEngine.Instance.context);
			item.InitElement(dbi, linServerList.ChildCount, editStat);
			linServerList.AddView(item);
			item.Search(tbSearch.Text);

		}
		public void AddToTempPlaylist()
		{
			WriteInLogFile("ucServerList : \t\tAddToTempPlaylist");
		}
		/// <summary>
		/// Stops the loading thread before emptying the views and the backing list.
		/// </summary>
		public void ClearList()
		{
			WriteInLogFile("ucServerList : \t\tClearList");
			if (thread != null)
			{
				thread.Abort();
			}
			linServerList.RemoveAllViews();
			dbItemList.Clear();
		}

		public void RefreshPlaylistDisplay()
		{
			WriteInLogFile("ucServerList : \t\tRefreshPlaylistDisplay");
			if (adapter != null)
				adapter.NotifyDataSetChanged();
		}

		/// <summary>
		/// Pushes the current editStat to every row; it casts each child, so the container may hold
		/// only ucServerListItem rows.
		/// </summary>
		public void UpdateEditStatus()
		{
			WriteInLogFile("ucServerList : \t\tUpdateEditStatus");
			MainEngine me = MainEngine.Instance;
			int count = linServerList.ChildCount; ;
			for (int i = 0; i < count; i++)
			{
				ucServerListItem item = (ucServerListItem)(linServerList.GetChildAt(i));
				item.SwitchEditStat(editStat);
			}
		}
		/// <summary>
		/// Appends every non-folder music item in the adapter to the playlist and to the playlist
		/// screen. Then it ensures a playlist exists: it creates one when none exist, and saves
		/// when the current one has the default name.
		/// </summary>
		public void AddFolder()
		{
			WriteInLogFile("ucServerList : \t\tAddFolder");
			var me = MainEngine.Instance;
				int count = adapter.Count;
			for (int i = 0; i < count; i++)
			{
				xmlPlaylistElement ple=new xmlPlaylistElement();
				ple.mediaItem =adapter.GetItemMediaItem(i);
				// Folders, non-music items and the case where no playlist is loaded are skipped.
				if( ple.mediaItem.music && ple. mediaItem.folder == false && me.playlist !=null && me.playlist.playlist != null)
				{
					me.playlist.playlist.mediaList.Add(ple.mediaItem);

					me.ucPlaylist.adapter.Add(ple.mediaItem);

				}

			}
			if( me.playlists.Count == 0)
			{
				me.SavePlaylist(true);
			}
			else
			{
				if(me.playlist.playlist != null && me.playlist.playlist.name ==me.mainActivity.PlNameDefault() )
				{
					me.SavePlaylist(false);
				}
			}
			me.activity.RunOnUiThread(() =>
			{
				adapter.NotifyDataSetChanged();
			});

			}

		/// <summary>
		/// Only Back is handled; its result tells the caller whether the press was consumed.
		/// </summary>
		public bool KeyDown(Keycode keyCode)
		{
			WriteInLogFile("ucServerList : \t\tKeyDown");
			if (keyCode == Keycode.Back)
			{
				return BrowseBack();
			}
			return false;
		}
		/// <summary>
		/// Every method logs through here, and nothing is written unless the log-file setting is
		/// on.
		/// </summary>
		public void WriteInLogFile(string message)
		{
			if (MainActivity.SettingsLogFile == true)
			{
				Linn.UserLog.WriteLine(message);
			}
		}
	}
}
