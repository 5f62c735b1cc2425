/*
 * Builds the internet radio browsing screen from an inflated layout and fills its list from one of
 * two browser back ends, chosen by MainEngine.Instance.VTunerEnable: vtBrowser or tuneinBrowser.
 * InitRadio subscribes to the active browser's events and logs in. Data-changed events then copy
 * the browser's MediaList into the adapter and into SearchItems. Local search clears the adapter
 * and rebuilds it from SearchItems. Back navigation reloads the last entry of vTunerHistory, and
 * GoFav appends to that history. The in_progress and progress_req flags serialize list rebuilds,
 * and view changes are sent through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Util;
using TELLAVEL;
using System.Threading;
using static TELLAVEL.TA_Net_API;
using System.Timers;
using Linn;


namespace GarneTia
{
    public class ucInternetRadio
    {
        /// <summary>
        /// Set by LvTunerList_Scroll from the last scroll event and read by ScrollPlayingPosition
        /// to decide whether and where to scroll.
        /// </summary>
        private int ScrollTopItem;
        private int LastListItem;
        private int VisibleItems;
    
        public LinearLayout radioList;
		public ListView lvTunerList;
		public ProgressBar pbMain;
        public EditText tbSearch;
        public ImageButton btnBack;
        public ImageButton btnSearch;
		public ImageButton btnGoFav;
        public VtunerAdapter adapter;
		public RelativeLayout view;
		public static Thread thread;
		/// <summary>
		/// Name of the first item seen after a navigation; HandlevTunerBrowserDataChanged stops
		/// copying when this name comes round again.
		/// </summary>
		private string strName = "";
		/// <summary>
		/// Search text saved when the search box closes, and put back into the box when it reopens.
		/// </summary>
		private string last_search_message = "";
		/// <summary>
		/// SetHeight resizes the view only while this is false.
		/// </summary>
		private bool HeightIsSet;
		/// <summary>
		/// Re-entry guard for the data-changed handlers: a call that arrives while a rebuild runs
		/// only sets progress_req, and the running rebuild calls itself once more when it finishes.
		/// </summary>
		private bool in_progress;
		private bool progress_req;
		Random rnd = new Random();

		public TextView lbName;
		public TextView lbMime;
		public TextView lbUrl;
		public TextView lbDescribtion;
		public TextView lbRadio;
		public TextView lbInfo;
        public VTunerItem selected_vti;
		/// <summary>
		/// Stored into the history entry by GoFav, so the list position travels with that entry.
		/// </summary>
		public int ClickedItemPosition;
		/// <summary>
		/// True while the search box is shown; ButtonSearchClicked toggles it and DisableSearch
		/// clears it.
		/// </summary>
		private bool isSearch;
		/// <summary>
		/// Source list for AddListItem, which walks it from addIndex onward and advances addIndex
		/// as it goes.
		/// </summary>
		public List<VTunerItem> addList = new List<VTunerItem>();
		/// <summary>
		/// Static connection flag: set by HandleReceiveAck and by a successful LoginRadio, cleared
		/// by CleanUp. LogInTuneIn sends its login requests only while it is false.
		/// </summary>
		public static bool isConnected2Tuner = false;
		/// <summary>
		/// False after a navigation, so the next vTuner data change takes the name of its first
		/// item as strName.
		/// </summary>
		bool IsInCollection = false;
		/// <summary>
		/// Full copy of the loaded items, used to refill the adapter whenever the search filter
		/// changes.
		/// </summary>
		public List<VTunerItem> SearchItems;
		public int addIndex;


		/// <summary>
		/// Inflates the InternetRadio layout, finds its controls, attaches the event handlers and
		/// binds a new VtunerAdapter to the list. No browser events are attached here; that happens
		/// in InitRadio.
		/// </summary>
		public ucInternetRadio()
		{
			WriteInLogFile("ucIntRa", "");
			MainEngine me = MainEngine.Instance;
		
			LayoutInflater lManager = (LayoutInflater)me.context.GetSystemService(Context.LayoutInflaterService);
			view = (RelativeLayout)lManager.Inflate (Resource.Layout.InternetRadio, null);

			pbMain = view.FindViewById<ProgressBar>(Resource.Id.radioBrowserLoading);
			// Shown at start; HandlevTunerBrowserLoadCompleted hides it again.
			pbMain.Visibility = ViewStates.Visible;

			btnBack = view.FindViewById<ImageButton>(Resource.Id.btnBack);
			btnBack.Click += BrowseBack;
			btnBack.LongClick += BrowseBackLong;
			btnGoFav = view.FindViewById<ImageButton> (Resource.Id.btnGoFav);
			btnGoFav.Click += GoFav;

			lbName = view.FindViewById<TextView>(Resource.Id.lbName);
			lbMime = view.FindViewById<TextView>(Resource.Id.lbMime);
			lbUrl = view.FindViewById<TextView>(Resource.Id.lbUrl);
			lbDescribtion = view.FindViewById<TextView>(Resource.Id.lbDescribtion);
			lbRadio = view.FindViewById<TextView>(Resource.Id.lbRadio);
			lbInfo = view.FindViewById<TextView>(Resource.Id.lbInfo);

			tbSearch = view.FindViewById<EditText>(Resource.Id.tbSearch);
			tbSearch.AfterTextChanged += HandleAfterTextChanged;
			tbSearch.KeyPress += HandleSearchKeyPress;
			tbSearch.TextChanged += HandleTextChanged;
			btnSearch = view.FindViewById<ImageButton>(Resource.Id.btnSearch);
			// Stays disabled until EnableSearchButton runs in vTuner mode.
			btnSearch.Enabled = false;
			btnSearch.Click += ButtonSearchClicked;
			tbSearch.Selected = false;

			lvTunerList = view.FindViewById<ListView>(Resource.Id.lvTunList);
			lvTunerList.FastScrollEnabled = true;
			lvTunerList.Divider = null;
			lvTunerList.DividerHeight = 0;
			lvTunerList.Scroll += LvTunerList_Scroll;

			// The field has no initializer, so within the constructor this check is always true
			// and a new adapter is created.
			if (adapter == null) 
			{
				adapter = new VtunerAdapter (me.context, Resource.Layout.TunerListItem);
			}

			adapter.CreateItems ();
			lvTunerList.Adapter = adapter;

			if (SearchItems == null) {
				SearchItems = new List<VTunerItem> ();
			}
		}

		void LvTunerList_Scroll (object sender, AbsListView.ScrollEventArgs e)
		{
			// Example: first visible row 10 with 8 rows on screen gives ScrollTopItem 10,
			// LastListItem 18 and VisibleItems 8.
			ScrollTopItem = e.FirstVisibleItem;
			LastListItem = e.FirstVisibleItem + e.VisibleItemCount;
			VisibleItems = e.VisibleItemCount;

		}

		#region MediaStatusChanged

		public void MediaStatusChanged()
		{

		}
		#endregion

		#region Search events
		/// <summary>
		/// Only key-down events act. Enter hides the keyboard and, in TuneIn mode with text
		/// present, starts a remote search. Del deletes the character before the cursor itself and
		/// refilters. Menu opens settings, and Back closes the search.
		/// </summary>
		void HandleSearchKeyPress(object o, View.KeyEventArgs e)
		{
			MainEngine me = MainEngine.Instance;

			if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
			{
				me.activity.RunOnUiThread(() => {
					me.mainActivity.HideKeyboard(tbSearch);
				});

				// In vTuner mode, Enter does nothing more, because HandleAfterTextChanged already
				// filters the list on every change.
				if (!MainEngine.Instance.VTunerEnable) 
				{
					if (tbSearch != null && tbSearch.Text != "")
					{

						me.activity.RunOnUiThread(() => {
							me.ucInternetRadio.pbMain.Visibility = ViewStates.Visible;
						});

						// The search string and request flag are set before the password request,
						// and MediaList and the adapter are emptied so the results start from an
						// empty list.
						me.tuneinBrowser.tunein_current_search_string = tbSearch.Text;
						me.tuneinBrowser.tunein_search_request = true;
						me.tuneinBrowser.GetCurrentPassword((int)Enums.SendRaspPasswordFrom.from_TuneIn_Search);
						me.tuneinBrowser.SetRaspCounter();
						me.tuneinBrowser.MediaList.Clear();
						adapter.Items.Clear();
						adapter.NotifyDataSetChanged();
					}

				}
			}
			else if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Del)
			{
				string temp_search_message = tbSearch.Text;
				// Example: text "rock" with the cursor at 4 removes index 3, leaving "roc" with
				// the cursor at 3. With the cursor at 0 the position becomes -1, so nothing is
				// removed and the cursor stays at 0.
				int temp_position = tbSearch.SelectionStart - 1;

				if (temp_position >= 0) {
					temp_search_message = temp_search_message.Remove(temp_position, count: 1);
				}
				else {
					temp_position = 0;
				}
				me.activity.RunOnUiThread(() => {
					tbSearch.Text = temp_search_message;
					tbSearch.SetCursorVisible(true);
					tbSearch.SetSelection(temp_position);
				});
				// Filters with the computed text straight away instead of waiting for the UI
				// thread to write it into the box.
				SearchFilter(temp_search_message);
			}
			else if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Menu)
			{
				me.mainActivity.SwitchSettingsMenu();
			}
			else if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Back)
			{
				DisableSearch();
			}
		}

		/// <summary>
		/// Toggles the search box. Closing it saves its text and empties it; in vTuner mode,
		/// emptying the text fires HandleAfterTextChanged, which filters with the empty string.
		/// Opening it restores the saved text and shows the keyboard.
		/// </summary>
		void ButtonSearchClicked(object sender, EventArgs e)
		{
			WriteInLogFile("ucIntRa :\t\t\t", "ButtonSearchClicked :\t" + isSearch.ToString());
			MainEngine me = MainEngine.Instance;

			if (isSearch)
			{
				last_search_message = tbSearch.Text;
				isSearch = false;

				me.activity.RunOnUiThread(() => {
					tbSearch.Visibility = ViewStates.Gone;
					btnSearch.SetImageResource(Resource.Drawable.selector_search);
					tbSearch.Text = "";
					me.mainActivity.HideKeyboard(tbSearch);
				});
				adapter.searchStr = "";
			}
			else 
			{
				me.activity.RunOnUiThread(() => {
					tbSearch.SetCursorVisible(true);

					// isSearch is set inside the UI-thread action, so it only turns true once that
					// action has run.
					isSearch = true;
					tbSearch.Visibility = ViewStates.Visible;
					tbSearch.Text = last_search_message;
					// The text is selected after the cursor moves to its end, so the first key
					// typed replaces the restored search.
					tbSearch.SetSelection(tbSearch.Text.Length, tbSearch.Text.Length);
					tbSearch.SelectAll();

					btnSearch.SetImageResource(Resource.Drawable.selector_search_set);
					me.mainActivity.ShowKeyboard(tbSearch);
					tbSearch.RequestFocus();
				});
			}
		}


		/// <summary>
		/// Shares the toggle, so it closes the search box if it is already open.
		/// </summary>
		public void ShowSearch()
		{
			ButtonSearchClicked(null, null);
		}

		/// <summary>
		/// Does nothing when search is closed. Otherwise it saves and clears the text, then calls
		/// SearchFilter("") so the adapter is refilled from every item in SearchItems.
		/// </summary>
		public void DisableSearch()
		{
			MainEngine me = MainEngine.Instance;

			if (isSearch)
			{
				last_search_message = tbSearch.Text;
				isSearch = false;

				me.activity.RunOnUiThread(() => {
					tbSearch.Visibility = ViewStates.Gone;
					btnSearch.SetImageResource(Resource.Drawable.selector_search);
					tbSearch.Text = "";
					me.mainActivity.HideKeyboard(tbSearch);
				});
				adapter.searchStr = "";
				SearchFilter("");
			}
		}

		void HandleTextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			
		}


		/// <summary>
		/// vTuner mode filters locally on every change. TuneIn mode only logs here, because its
		/// search is sent on Enter.
		/// </summary>
		void HandleAfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
		{
			if (MainEngine.Instance.VTunerEnable) 
			{
				WriteInLogFile("ucIntRa :\t\t\t", "HaAfTeCh :\t\t" + tbSearch.Text);
				SearchFilter (tbSearch.Text);
			}
			else 
			{
				WriteInLogFile("ucIntRa :\t\t\t", "HaTuInAfTeCh :\t\t" + tbSearch.Text);
			}
		}

		/// <summary>
		/// Stores the filter text on the adapter, empties the adapter, then queues a rebuild from
		/// SearchItems.
		/// </summary>
		public void SearchFilter(string str)
		{
			WriteInLogFile("ucIntRa :\t\t\t", "SearchFilter :\t\t" + str);
			MainEngine me = MainEngine.Instance;
			adapter.searchStr = str;

			adapter.Clear();
			// Runs on the UI thread, after the clear just above, so the rebuilds for quickly typed
			// characters run one after another and not over each other.
			me.activity.RunOnUiThread(() => HandlevTunerBrowserSearchDataChanged());
		}

		#endregion

		#region Navigation events
		/// <summary>
		/// Goes to favorites.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event handler arguments.</param>
		public void GoFav(object sender, EventArgs e)
		{
			// Pushes the current item, with the last clicked position, onto vTunerHistory before
			// loading favorites on a pool thread, so that a later back navigation returns to it.
			MainEngine me = MainEngine.Instance;

            VTunerItem historyEntry = me.vtBrowser.CurItem;
            historyEntry.position = ClickedItemPosition;
			me.vTunerHistory.Add(historyEntry);

			ThreadPool.QueueUserWorkItem(o => me.vtBrowser.GoToFavorites());

			me.activity.RunOnUiThread(() => {
				me.ucInternetRadio.pbMain.Visibility = ViewStates.Visible;
			});
			DisableSearch();

			me.ucInternetRadio.ScrollToPosition(0);
		}

		///<summary>
		/// Back-button long click event
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">press event information param</param>
		public void BrowseBackLong(object sender, EventArgs e)
		{
			// Only TuneIn mode reacts to a long press on the back button.
			MainEngine me = MainEngine.Instance;

			if (!me.VTunerEnable) 
			{ 
				me.tuneinBrowser.ShowSelectBack (); 
			}
		}

		/// <summary>
		/// Go to first entry in history
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event handler arguments.</param>
		public void BrowseBack(object sender, EventArgs e)
		{
			// Reloads the last history entry without removing it from vTunerHistory. With an empty
			// history it only closes the search box.
			WriteInLogFile("ucIntRa :\t\t\t", "BrowseBack_");
			MainEngine me = MainEngine.Instance;

			CleanAddVariables();
			if (me.vTunerHistory.Count > 0) 
			{
				CleanAddVariables();
				me.ucInternetRadio.pbMain.Visibility = ViewStates.Visible;
				IsInCollection = false;
				strName = "";

				// Set before the reload starts.
				me.VTunerBrowseBack = true;
				if (me.VTunerEnable) {
					VTunerItem back = me.vTunerHistory[me.vTunerHistory.Count - 1];
					ThreadPool.QueueUserWorkItem(o => me.vtBrowser.Browse(back));
				} else {
					// While an earlier TuneIn back navigation is still pending, a second click
					// returns here and also skips DisableSearch.
					if (me.tuneinBrowser.browseback) {
						return;	
					}
					me.tuneinBrowser.browseback = true;

					me.activity.RunOnUiThread (() => {
						adapter.Items.Clear ();
						adapter.NotifyDataSetInvalidated ();
					});

					// Emptied before HandlevTunerBrowserDataChanged below copies it.
					me.tuneinBrowser.MediaList.Clear();
					// On a pool thread, the page caches are emptied and the counter is reset
					// before TunInBrowseBack. The title becomes "Streaming" for the entry named
					// "root" and the entry's name otherwise.
					ThreadPool.QueueUserWorkItem(o => {
						me.tuneinBrowser.LoadPages.Clear ();
						me.tuneinBrowser.LoadedPages.Clear ();
						me.tuneinBrowser.SetRaspCounter();
						me.tuneinBrowser.TunInBrowseBack (me.vTunerHistory [me.vTunerHistory.Count - 1]);
						if (me.vTunerHistory [me.vTunerHistory.Count - 1].Name == "root") {
							SetLabelTitle ("Streaming");

						} else {
							SetLabelTitle (me.vTunerHistory [me.vTunerHistory.Count - 1].Name);

						}
						me.tuneinBrowser.SetRaspCounter();

					});
				}
				me.activity.RunOnUiThread(() => {
					me.ucInternetRadio.pbMain.Visibility = ViewStates.Visible;
				});
				// Runs synchronously and copies whatever MediaList holds at this point: in vTuner
				// mode the current list, in TuneIn mode the list emptied above.
				HandlevTunerBrowserDataChanged();
			} 

			DisableSearch();
		}

        /// <summary>
        /// Handles the hardware Back key for KeyDown and returns whether it consumed the key.
        /// Renderer mode closes the renderer first. TuneIn mode with a single history entry returns
        /// false. An empty history also returns false, after closing search. Otherwise it reloads
        /// the last history entry as the click handler does, but without the browseback guard.
        /// </summary>
        private bool BrowseBack()
        {
            WriteInLogFile("ucIntRa :\t\t\t", "BrowseBack");
            MainEngine me = MainEngine.Instance;

            if (me.mainActivity.ShowModeRenderer)
            {
                me.mainActivity.ButtonRendererClicked(null, null);
                return true;
            } 
            else if (!me.VTunerEnable && me.vTunerHistory.Count == 1)
            {
                return false;
            }
            if (me.vTunerHistory.Count > 0)
            {
                CleanAddVariables();
                me.activity.RunOnUiThread(() =>
                {
                    me.ucInternetRadio.pbMain.Visibility = ViewStates.Visible;
                });
                IsInCollection = false;
                strName = "";

                if (me.VTunerEnable)
                {
                    VTunerItem back = me.vTunerHistory[me.vTunerHistory.Count - 1];
                    ThreadPool.QueueUserWorkItem(o => me.vtBrowser.Browse(back));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        me.activity.RunOnUiThread(() =>
                        {
                            me.ucInternetRadio.adapter.Items.Clear();
                            me.ucInternetRadio.adapter.NotifyDataSetInvalidated();
                        });
                        me.tuneinBrowser.LoadPages.Clear();
                        me.tuneinBrowser.LoadedPages.Clear();
                        me.tuneinBrowser.SetRaspCounter();
                        me.tuneinBrowser.TunInBrowseBack(me.vTunerHistory[me.vTunerHistory.Count - 1]);
                        if (me.vTunerHistory[me.vTunerHistory.Count - 1].Name == "root")
                        {
                            SetLabelTitle("Streaming");

                        }
                        else
                        {
                            SetLabelTitle(me.vTunerHistory[me.vTunerHistory.Count - 1].Name);

                        }
                    }
                    );
                }
                me.VTunerBrowseBack = true;
                DisableSearch();
                return true;
            }
            else
            {
                DisableSearch();
                return false;
            }
        }

        /// <summary>
        /// Moves the list selection on the UI thread, so it can be called from any thread.
        /// </summary>
        public void ScrollToPosition(int position) 
		{
			WriteInLogFile("ucIntRa :\t\t\t", "ScrollToPosition :\t" + position);

			MainEngine.Instance.activity.RunOnUiThread(() => {
				lvTunerList.SetSelection(position);
			});
		}

		/// <summary>
		/// Scrolls only when the first adapter item's ItemID matches id, and only when position is
		/// at or past the last row visible in the most recent scroll event. Example: position 30
		/// with 8 visible rows selects row 24, so rows 24 to 31 show and row 30 is second from the
		/// bottom.
		/// </summary>
		public void ScrollPlayingPosition(int position, string id) 
		{
			WriteInLogFile("ucIntRa :\t\t\t", "ScrollPlayingPosition :\t" + position);
			MainEngine me = MainEngine.Instance;

			try {

				if (adapter.Items != null && adapter.Items.Count > 0 && adapter.Items[0] != null && adapter.Items[0].ItemID == id)
				{
					me.activity.RunOnUiThread(() => {
						try
						{
							if (position >= LastListItem) {
								lvTunerList.SetSelection(position - (VisibleItems - 2));
							}
						} catch (Exception e) {
							WriteInLogFile("ucIntRa :\t\t\t", "ScrollPlayingPosition_e :\t" + e.ToString());
						}
					});
				}
			} catch (Exception ex) {
				WriteInLogFile("ucIntRa :\t\t\t", "ScrollPlayingPosition_ex :\t" + ex.ToString());
			}
		}
		#endregion Navigation events

		#region helpers
		public void CleanAddVariables()
		{
		}

		#endregion helpers

		#region Browse functions

		/// <summary>
		/// Removes and re-adds the handlers for the active browser. Both back ends share the
		/// acknowledge, item-click and load-completed handlers but use different data-changed
		/// handlers. vTuner mode shows search and logs in by MAC; TuneIn mode hides search and
		/// favorites and logs in over the tunnel.
		/// </summary>
		public void InitRadio()
		{
			MainEngine me = MainEngine.Instance;


			WriteInLogFile("ucIntRa :\t\t\t", "InitRadio");
			if (me.VTunerEnable) {
				// Every handler is removed before it is added, so calling InitRadio again never
				// attaches a handler twice.
				me.vtBrowser.vTunerBrowserReceiveAck -=						new vTunerBrowserReceiveAck(HandleReceiveAck);
				me.vtBrowser.vtuneritemclick -=								new vTunerItemClick(BrowserItemClick);
				me.vtBrowser.Message -=										new TELLAVEL.Message(HandleMessage);
				me.vtBrowser.vTunerBrowserLoadCompleted -=					new vTunerBrowserLoadCompleted(HandlevTunerBrowserLoadCompleted);
				me.vtBrowser.vTunerBrowserDataChanged -=						new vTunerBrowserDataChanged(HandlevTunerBrowserDataChanged);
				me.vtBrowser.vTunerBrowserReceiveAck +=						new vTunerBrowserReceiveAck(HandleReceiveAck);
				me.vtBrowser.vtuneritemclick +=								new vTunerItemClick(BrowserItemClick);
				me.vtBrowser.Message +=										new TELLAVEL.Message(HandleMessage);
				me.vtBrowser.vTunerBrowserLoadCompleted +=					new vTunerBrowserLoadCompleted(HandlevTunerBrowserLoadCompleted);
				me.vtBrowser.vTunerBrowserDataChanged +=						new vTunerBrowserDataChanged(HandlevTunerBrowserDataChanged);

				EnableSearchButton();

				LoginRadio();
			} 
			else 
			{
				me.tuneinBrowser.tuninBrowserReceiveAck -=					new TunInBrowserReceiveAck(HandleReceiveAck);
				me.tuneinBrowser.tuninitemclick -=							new TunInItemClick(BrowserItemClick);
				me.tuneinBrowser.tuninBrowserLoadCompleted -=				new TunInBrowserLoadCompleted(HandlevTunerBrowserLoadCompleted);
				me.tuneinBrowser.tuninBrowserDataChanged -=					new TunInBrowserDataChanged(HandleTuneInBrowserDataChanged);
				me.tuneinBrowser.tuninBrowserSetSkips -=					new TunInSetSkips(HandleTuneInSetSkips);
				me.tuneinBrowser.tuninBrowserReceiveAck +=					new TunInBrowserReceiveAck(HandleReceiveAck);
				me.tuneinBrowser.tuninitemclick +=							new TunInItemClick(BrowserItemClick);
				me.tuneinBrowser.tuninBrowserLoadCompleted +=				new TunInBrowserLoadCompleted(HandlevTunerBrowserLoadCompleted);
				me.tuneinBrowser.tuninBrowserDataChanged +=					new TunInBrowserDataChanged(HandleTuneInBrowserDataChanged);
				me.tuneinBrowser.tuninBrowserSetSkips +=					new TunInSetSkips(HandleTuneInSetSkips);

				DisableSearchButton();

				LogInTuneIn();
			}
		}

		/// <summary>
		/// Copies the main content's measured height into this view's layout parameters on the UI
		/// thread. Example: 1234.0 is rounded up to 1234.0, printed as "1234" and converted to
		/// 1234. Convert.ToInt16 throws OverflowException for values above 32767.
		/// </summary>
		public void SetHeight()
		{
			MainEngine me = MainEngine.Instance;
			if (!HeightIsSet) 
			{
				WriteInLogFile("ucIntRa :\t\t\t", "SetHeight");

            ViewGroup.LayoutParams view_Parms = view.LayoutParameters;

            double measuredHeight = System.Math.Ceiling ((float)(me.mainActivity.mainContent.MeasuredHeight));
			int height = System.Convert.ToInt16 (measuredHeight.ToString ());

            me.activity.RunOnUiThread(() => {
                view_Parms.Height = height;
                view.RequestLayout();
            });
			}
		}

		public void EnableSearchButton()
		{
			MainEngine.Instance.activity.RunOnUiThread(() => {
				if (btnSearch != null) {
					btnSearch.Enabled = true;
					btnSearch.Visibility = ViewStates.Visible;
				}
			});
		}

		/// <summary>
		/// Also hides the favorites button, which only the vTuner path uses.
		/// </summary>
		public void DisableSearchButton()
		{
			MainEngine.Instance.activity.RunOnUiThread(() => {
				if (btnSearch != null) {
					btnSearch.Enabled = false;
					btnSearch.Visibility = ViewStates.Invisible;
				}
				if (btnGoFav.Visibility != ViewStates.Gone) {
					btnGoFav.Visibility = ViewStates.Gone;
				}
			});

		}

		///<summary>
		/// vTuner class Message handling
		/// </summary>
		/// <param name="message">The received message</param>
		public void HandleMessage(string message)
		{
			MainEngine.Instance.mainActivity.ShowMessage(message);
		}

		///<summary>
		/// Connection status handler
		/// </summary>
		/// <returns>true if app is connected to a vTuner instance</returns>
		public bool Connected2Tuner()
		{
			WriteInLogFile("ucIntRa :\t\t\t", "Connected2vTuner");
			return isConnected2Tuner;
		}

		/// <summary>
		/// Marks the tuner as disconnected. When tuneinBrowser exists, it empties its MediaList and
		/// the adapter and rebuilds the tunnel; the browser's own CleanUp runs only when is_click
		/// is true.
		/// </summary>
		public void CleanUp(bool is_click)
		{
			WriteInLogFile("ucIntRa :\t\t\t", "CleanUp");
			MainEngine me = MainEngine.Instance;
			isConnected2Tuner = false;

			if (me.tuneinBrowser != null) {
				if (is_click) {
					me.tuneinBrowser.CleanUp();
				}

				me.tuneinBrowser.MediaList.Clear();
				me.activity.RunOnUiThread (() =>{
					adapter.Clear();
					adapter.NotifyDataSetInvalidated();
				});
				me.tuneinBrowser.DisposeAndCreateRaspTunnel();
			}
		}
			
		/// <summary>
		/// Looks for a source whose DeviceName is "SCL". If that source has a MAC, a successful
		/// Login sets isConnected2Tuner and returns, and a failed one stops the search. A source
		/// without a MAC gets a MAC request, the loop moves on, and this call does not wait for the
		/// reply.
		/// </summary>
		public void LoginRadio()
		{
			WriteInLogFile("ucIntRa :\t\t\t", "LoginRadio");
			MainEngine me = MainEngine.Instance;
			foreach (ta_source source in TA_Net_API.net_api.Sources.Values)
			{
				if (source.DeviceName == "SCL")
				{
					if (source.MAC != null)
					{
						if (!me.vtBrowser.Login(source.MAC))
						{
							break;
						}
						isConnected2Tuner = true;

						return;
					}
					else
					{
						TA_Net_API.net_api.RequestMAC(source.DeviceIndex);
					}
				}
			}
		}

		void HandleTuneInSetSkips()
		{
			MainEngine.Instance.ucPlayScreen.SetSkips();
		}

		/// <summary>
		/// TuneIn data-changed handler; comingfrom is only logged. In TuneIn mode, the adapter
		/// items and SearchItems are replaced on the UI thread with copies of MediaList. In vTuner
		/// mode, items not already in the adapter are appended to both. The same in_progress and
		/// progress_req guard as HandlevTunerBrowserDataChanged applies.
		/// </summary>
		void HandleTuneInBrowserDataChanged(string comingfrom)
		{
			WriteInLogFile("ucIntRa :\t\t\t", "HaTuIBrDaCa : " + comingfrom);
			MainEngine me = MainEngine.Instance;

			if (SearchItems == null) {
				SearchItems = new List<VTunerItem> ();
			}

			int i = 1;

			if (adapter == null) 
			{
				return ;
			}

			try
			{
				if (!in_progress)
				{
					in_progress = true;
					ObservableCollection<VTunerItem> wt_list = new ObservableCollection<VTunerItem>();
					if (me.VTunerEnable)
					{
						wt_list = new ObservableCollection<VTunerItem>((IEnumerable<VTunerItem>)me.vtBrowser.MediaList);
					}
					else
					{
						wt_list = new ObservableCollection<VTunerItem>(me.tuneinBrowser.MediaList);
						me.activity.RunOnUiThread(() =>
						{
							// In TuneIn mode the adapter and search lists are replaced wholesale
							// on the UI thread, and the AddNoContent check below reads the new list.
							adapter.Items = new List<VTunerItem>(me.tuneinBrowser.MediaList);
							SearchItems = new List<VTunerItem>(me.tuneinBrowser.MediaList);

							if (!me.VTunerEnable && wt_list.Count == 0)
							{
								adapter.AddNoContent();
							}
						});
					}

					if (me.VTunerEnable)
					{
						foreach (VTunerItem hit in wt_list)
						{
							if (hit != null)
							{
								if (!adapter.Items.Contains(hit))
								{
									SearchItems.Add(hit);
									adapter.Add(hit);
								}
								++i;
							}
						}
					}

					RefreshPlaylistDisplay();

					in_progress = false;
					IsInCollection = true;

					wt_list.Clear();

					if (progress_req)
					{
						progress_req = false;
						HandleTuneInBrowserDataChanged(comingfrom);
					}
				}
				else
				{
					progress_req = true;
				}
			}
			catch (Exception e)
			{
				in_progress = false;
				UserLog.WriteLine("HandleTunerBrowserDataChanged_0 : " + e.ToString());
			}
		}

		/// <summary>
		/// Appends to the adapter and SearchItems every MediaList item not already in the adapter,
		/// stopping where the list repeats. Example: items A, B, C, A right after a navigation set
		/// strName to A and stop at the fourth item, so A, B and C are added.
		/// </summary>
		void HandlevTunerBrowserDataChanged()
		{
			WriteInLogFile("ucIntRa :\t\t\t", "HaVTuBrDaCa");

			MainEngine me = MainEngine.Instance;

			if (SearchItems == null) {
				SearchItems = new List<VTunerItem> ();
			}

			int i = 1;

			if (adapter == null) 
			{
				return ;
			}

			try
			{
				if (!in_progress)
				{
					in_progress = true;

					ObservableCollection<VTunerItem> wt_list = new ObservableCollection<VTunerItem>();
					if (me.VTunerEnable)
					{
						wt_list = new ObservableCollection<VTunerItem>((IEnumerable<VTunerItem>)me.vtBrowser.MediaList);
					}
					else
					{
						wt_list = new ObservableCollection<VTunerItem>(me.tuneinBrowser.MediaList);
					}

					foreach (VTunerItem hit in wt_list)
					{
						if (hit != null)
						{
							// Only the first non-null item after a navigation sets strName; later
							// calls keep it because IsInCollection becomes true below.
							if (!IsInCollection && i == 1)
							{
								strName = hit.Name;
							}

							if (hit.Name == strName && i > 1)
							{
								break;
							}

							if (!adapter.Items.Contains(hit))
							{
								SearchItems.Add(hit);
								adapter.Add(hit);
							}
							++i;
						}
					}

					RefreshPlaylistDisplay();

					in_progress = false;
					IsInCollection = true;

					wt_list.Clear();
					// The queued extra pass runs before tuneinBrowser.MediaList is emptied on the
					// next line.
					if (progress_req)
					{
						progress_req = false;
						HandlevTunerBrowserDataChanged();
					}

					// Runs after every completed pass, in both modes.
					me.tuneinBrowser.MediaList.Clear();
				}
				else
				{
					progress_req = true;
				}
			}
			catch (Exception e)
			{
				in_progress = false;
				UserLog.WriteLine("HandleTunerBrowserDataChanged_1 : " + e.ToString());
			}
		}

		/// <summary>
		/// Runs on the UI thread through SearchFilter. It empties the adapter and adds every entry
		/// of SearchItems that it does not already hold, notifying the list only if something was
		/// added. It does not use the in_progress guard.
		/// </summary>
		void HandlevTunerBrowserSearchDataChanged()
		{
			WriteInLogFile("ucIntRa :\t\t\t", "HaVTuBrDaCa");

			MainEngine me = MainEngine.Instance;

			int i = 1;

			if (adapter == null) 
			{
				return ;
			}

			adapter.Clear();

			try
			{
				bool addition = false;
				foreach (VTunerItem hit in SearchItems)
				{
					if (!adapter.Items.Contains(hit))
					{
						adapter.Add(hit);
						addition = true;
					}

					++i;
				}

				if (addition) {
					me.activity.RunOnUiThread (() => {
						adapter.NotifyDataSetChanged ();
					});
					addition = false;
				}

			}
			catch (Exception e)
			{
				UserLog.WriteLine("HandleTunerBrowserDataChanged_2 : " + e.ToString());
			}
		}

		/// <summary>
		/// Creates a radio item view for each addList entry from addIndex onward and sleeps on the
		/// calling thread between items. When addIndex is 0, it first clears radioList on the UI
		/// thread.
		/// </summary>
		public void AddListItem()
		{
			WriteInLogFile("ucIntRa :\t\t\t", "AddListItem");
			try
			{
				MainEngine me = MainEngine.Instance;

				if (addIndex == 0)
				{
					me.activity.RunOnUiThread(() => {
						radioList.RemoveAllViews();
					});
				}
				int j = 0;

				for (int i = addIndex; i < addList.Count; i++)
				{
					VTunerItem hit = addList[i];

					ucIntertRadioItem radioItem = new ucIntertRadioItem(me.context);
					radioItem.InitElement(hit, j);

					me.activity.RunOnUiThread(() =>
					{
						// Reads addIndex and addList when the UI action runs, not when it was
						// queued.
						if (addIndex < addList.Count)
						{
							radioItem.Search(tbSearch.Text);
						}
					});

					int waitTime = 100;
					int sleepEvery = 1;

					// Example: up to index 50, it sleeps 100 ms after every item. From 51 to 150,
					// it sleeps 200 ms after every item. Above 150 the second block runs last, so
					// at index 200 it sleeps 550 ms, and at 201 it skips the sleep because 201 % 5
					// is not 0.
					if (addIndex > 50)
					{
						waitTime = 200;
					}
					if (addIndex > 150)
					{
						waitTime = 350;
						sleepEvery = 2;
					}
					if (addIndex > 150)
					{
                        waitTime = 550;
                        sleepEvery = 5;
                    }

					if (addIndex % sleepEvery == 0) {
						Thread.Sleep(waitTime);
					}

					addIndex++;
				}
			}
			catch (Exception e)
			{
				UserLog.WriteLine("AddListItem::Exception -> " + e);
			}
		}

		/// <summary>
		/// Called on an item click in either browser. It resets the repeat detection so the next
		/// load captures a new first name, and empties the adapter and SearchItems so that load
		/// starts from an empty list.
		/// </summary>
		void BrowserItemClick()
		{
			MainEngine me = MainEngine.Instance;
			IsInCollection = false;
			strName = "";

			DisableSearch();

			adapter.Clear();
			SearchItems.Clear();
		}

		/// <summary>
		/// Acknowledge received from the radio browser
		/// </summary>
		void HandleReceiveAck()
		{
			WriteInLogFile("ucIntRa :\t\t\t", "HandleReceiveAck");

			isConnected2Tuner = true;
		}

		/// <summary>
		/// In TuneIn mode, adds the adapter's no-content entry before hiding the progress bar;
		/// vTuner mode only hides the bar.
		/// </summary>
		void HandlevTunerBrowserLoadCompleted()
		{
			WriteInLogFile("ucIntRa :\t\t\t", "HaVTuBrLoCo");

			MainEngine me = MainEngine.Instance;


			if (!MainEngine.Instance.VTunerEnable)
			{
				adapter.AddNoContent();
			}
				me.activity.RunOnUiThread(() =>
				{
				me.ucInternetRadio.pbMain.Visibility = ViewStates.Invisible;
				});

		}

		public void CleanLoadingIcon()
		{
		}

		///<summary>
		/// Update the radio display data
		/// </summary>
		public void RefreshPlaylistDisplay()
		{
			WriteInLogFile("ucIntRa :\t\t\t", "RefreshPlaylistDisplay");

			MainEngine me = MainEngine.Instance;

			me.activity.RunOnUiThread(() =>
			{
				adapter.NotifyDataSetChanged();
			});
		}

		/// <summary>
		/// Clears every playback flag on MainEngine and then redraws the play display.
		/// </summary>
		public void StopPlaying()
		{
			WriteInLogFile("ucIntRa :\t\t\t", "StopPlaying");

			MainEngine me = MainEngine.Instance;
			me.isDirectPlay = false;
			me.isPlayLiPlay = false;
			me.isPause = false;
			me.isPlay = false;
			me.RefreshPlayDisplay();
		}
		#endregion

		#region UI events

		/// <summary>
		/// Returns true when the Back key was consumed by BrowseBack. It returns false for every
		/// other key and when BrowseBack does not handle Back.
		/// </summary>
		public bool KeyDown(Keycode keyCode)
		{
			WriteInLogFile("ucIntRa :\t\t\t", "keyCode" + keyCode);
			if (keyCode == Keycode.Back)
			{
				return BrowseBack();
			}
			return false;
		}
		#endregion

		#region OTHERS

		/// <summary>
		/// Writes only when file logging is switched on in the settings.
		/// </summary>
		void WriteInLogFile(string routine, string message)
		{
			if (MainActivity.SettingsLogFile) {
				UserLog.WriteLine (routine + message);
			}
		}
		#endregion


		///<summary>
		/// Set the heading of the radio screen
		/// </summary>
		public void SetLabelTitle(string message) 
		{
			MainEngine.Instance.activity.RunOnUiThread(() => {
				this.lbRadio.Text = message;
			});
		}

		#region LOGIN TO TUNEIN
		///<summary>
		/// Login to the TuneIn radio broswer
		/// </summary>
		public void LogInTuneIn()
		{
			SetLabelTitle("Streaming");
			MainEngine me = MainEngine.Instance;

			if (!MainEngine.Instance.tuneinBrowser.RaspIsConnected()) { me.tuneinBrowser.CreateRaspIpTunnel();Thread.Sleep(400); }

			Thread.Sleep (100);

			if (MainEngine.Instance.tuneinBrowser.RaspIsConnected() && !isConnected2Tuner)
			{
				ThreadPool.QueueUserWorkItem(o =>
				{
					me.tuneinBrowser.SendMessageRasp("LogInRadio", "GET AIRABLE_ROOT_URL");
					// The auth request carries the TuneIn language setting and the connected IP
					// address, separated by spaces.
					me.tuneinBrowser.SendMessageRasp("LogInRadio", "GET AIRABLE_AUTH_URL " + MainActivity.TuneInLanguage + " " + TA_Net_API.net_api.connectedIP);
				});


			}
		}


		#endregion
    }
}
