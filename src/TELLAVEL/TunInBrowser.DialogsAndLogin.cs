/*
 * Runs the dialogs, history navigation and login traffic of a streaming browser. The playlist and
 * back dialogs are built on the UI thread and hand the chosen item to TunInBrowse. Text commands,
 * each ending in a newline, go over a socket tunnel on port 8466 to ask for the auth URL, the
 * password and per-service credentials. The Set* methods parse the replies into fields that Login
 * and the browse methods use for HTTP requests, and every response is handled by
 * AsyncContentHandler. The ad and alertdialog fields, CurItem and the password retry flag and
 * counter are shared by all of these methods.
 */
using System;
using System.Linq;
using System.Text;
using System.Timers;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Xml.Serialization;
using System.Data;

using OssToolkitDroid;

namespace TELLAVEL
{
	public partial class TunInBrowser
	{
		/// <summary>
		/// Builds the dialog inside RunOnUiThread, so it can be called from any thread, and
		/// exceptions are logged there rather than thrown. The spinner lists the PlistList keys.
		/// spinner_ItemSelected stores the picked key, OK goes to HandleSelOkButtonClick, and
		/// Cancel sends CancelURL through HandleCancelButtonClick.
		/// </summary>
		private void  ShowSelectPlayList()
{
	GarneTia.MainEngine me = GarneTia.MainEngine.Instance;
			me.activity.RunOnUiThread(() =>
			{
			try
			{
				Android.Views.View view	= (Android.Widget.LinearLayout)((Android.Views.LayoutInflater)me.context.GetSystemService(Android.Content.Context.LayoutInflaterService)).Inflate(GarneTia.Resource.Layout.tunein_select_playlist , null);

				Android.Widget.Spinner spinner = view.FindViewById<Android.Widget.Spinner>(GarneTia.Resource.Id.spinner1);
				Android.Widget.Button ButOk	   = view.FindViewById<Android.Widget.Button>(GarneTia.Resource.Id.ButOk);
				Android.Widget.Button ButCancel = view.FindViewById<Android.Widget.Button>(GarneTia.Resource.Id.ButCancel);

				ButOk.Click	  += new EventHandler(HandleSelOkButtonClick);
				ButCancel.Click += new EventHandler(HandleCancelButtonClick);

				var list = PlistList.Keys.ToArray();
				var adapter = new Android.Widget.ArrayAdapter<string>(me.context, Android.Resource.Layout.SelectDialogItem, list);
				// Cleared before the adapter is attached, so a stale name from an earlier dialog
				// is never looked up. Until a selection event arrives, OK searches for the empty
				// key.
				SelectedPlayList="";
				spinner.Adapter = adapter;
				spinner.ItemSelected += new EventHandler<Android.Widget.AdapterView.ItemSelectedEventArgs>(spinner_ItemSelected);

				// ad and alertdialog are shared fields that every dialog overwrites, so each
				// Dismiss in the handlers closes whichever dialog was shown last.
				ad = new Android.App.AlertDialog.Builder(me.activity);
				alertdialog = ad.Create();
				alertdialog.SetView(view);
				alertdialog.SetTitle(GarneTia.MainActivity.SelectPlaylist);
				alertdialog.Show();
			}
			catch (System.Exception _e)
			{
				WriteInLogFile("ucTuIn :\t\t\t", "ShSelPl :\t\t"+_e.ToString());
			}
			});
		}
		
		/// <summary>
		/// Collapses the browse history to its first entry, normally the root entry seeded by
		/// SetAutUrl, and browses that entry again. The fields are copied into a new item because
		/// the list is cleared before that item is re-added. An empty history does nothing.
		/// </summary>
		public void ShowSelectBack()
		{
			try
			{
				GarneTia.MainEngine me = GarneTia.MainEngine.Instance;
				VTunerItem bitem = new VTunerItem();
                if (me.vTunerHistory.Count >0)
                {
					bitem.Name = me.vTunerHistory[0].Name;
					bitem.BURL = me.vTunerHistory[0].BURL;
					bitem.ItemType = me.vTunerHistory[0].ItemType;
					bitem.ItemID = me.vTunerHistory[0].ItemID;
					me.vTunerHistory.Clear();
					me.vTunerHistory.Add(bitem);
					// Set before the browse starts so that loading already in progress can be
					// interrupted in favour of this URL.
					LoadingInterrupt = true;
					LoadingInterruptURL = bitem.BURL;
					TunInBrowse(bitem, true,2);
					me.activity.RunOnUiThread(()=>  {
	        			me.ucInternetRadio.pbMain.Visibility = Android.Views.ViewStates.Visible;
					});
					if (bitem.Name == "root") 
					{
						me.ucInternetRadio.SetLabelTitle ("Streaming");
					} 
					else 
					{
						me.ucInternetRadio.SetLabelTitle (bitem.Name);
					}
                }
			}
			catch (System.Exception _e)
			{
				WriteInLogFile("ucTuIn :\t\t\t", "ShSelBa :\t\t"+_e.ToString());
			}
		}

		/// <summary>
		/// Works like ShowSelectBack, except that the history ends up empty, ItemID is not copied
		/// and the loading-interrupt fields are left as they are.
		/// </summary>
		private void HandleBackOkButtonClick(object sender, EventArgs e)
		{
		try
		{
			GarneTia.MainEngine me = GarneTia.MainEngine.Instance;
	        me.activity.RunOnUiThread(() =>  {
				alertdialog.Dismiss();
			});

			VTunerItem bitem = new VTunerItem();
            if (me.vTunerHistory.Count >0)
            {
				bitem.Name = me.vTunerHistory[0].Name;
				bitem.BURL = me.vTunerHistory[0].BURL;
				bitem.ItemType = me.vTunerHistory[0].ItemType;
				me.vTunerHistory.Clear();
				TunInBrowse(bitem, true,3);
				me.activity.RunOnUiThread(()=>  {
	        		me.ucInternetRadio.pbMain.Visibility = Android.Views.ViewStates.Visible;
				});
				if (bitem.Name == "root") 
				{
					me.ucInternetRadio.SetLabelTitle ("Streaming");
				} 
				else 
				{
					me.ucInternetRadio.SetLabelTitle (bitem.Name);
				}
            }
		}
		catch(System.Exception _e)
		{
				WriteInLogFile("ucTuIn :\t\t\t", "HaBaOkCl :\t\t"+_e.ToString());
		}
		}

		private void HandleBackCancelButtonClick(object sender, EventArgs e)
		{
		try
		{
	        GarneTia.MainEngine.Instance.activity.RunOnUiThread(() =>  {
				alertdialog.Dismiss();
			});
		}
		catch(System.Exception _e)
		{
				WriteInLogFile("ucTuIn :\t\t\t", "HaBaCaCl :\t\t"+_e.ToString());
		}
		}

		/// <summary>
		/// Jumps back to a named level of the history. Position 0 is logged and ignored as no
		/// choice. For any other position the first non-null entry whose Name equals the item text
		/// is found, the history is cut from that index on, and the entry is browsed.
		/// </summary>
		private void spinner_Back_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
		{
		    GarneTia.MainEngine me = GarneTia.MainEngine.Instance;
           	if (e.Position == 0) 
           	{
				WriteInLogFile("ucTuIn :\t\t\t", "SpiBaItSel :\t\te.Pos == 0");
				return;
        	}
        	me.activity.RunOnUiThread(() =>
			{
		    	   	alertdialog.Dismiss();
			});
        	try
			{
				string selectedItem = "";
				int itemCounter=0;
				int itemCounter_found=-1;
				int selc = selectedItemCount;
				selectedItem = ((Android.Widget.Spinner)sender).GetItemAtPosition( e.Position ).ToString();
				foreach(VTunerItem a in me.vTunerHistory)
                {
                    if (a!= null)
                    {
						if (a.Name == selectedItem)
						{
							itemCounter_found = itemCounter;
							itemCounter += 1;
							break;
						}
						itemCounter += 1;
                    }
                }
			VTunerItem bitem = new VTunerItem();
            // Example: the history is [root, A, B, C] and "B" is chosen. The found index is 2, cn
            // is 4 - 2 = 2, RemoveRange(2, 2) leaves [root, A], and B is browsed. If no name
            // matches, the index stays -1, the indexer throws and the catch logs it.
            if (me.vTunerHistory.Count > itemCounter_found)
            {
				bitem.Name = me.vTunerHistory[itemCounter_found].Name;
				bitem.BURL = me.vTunerHistory[itemCounter_found].BURL;
				bitem.ItemType = me.vTunerHistory[itemCounter_found].ItemType;
				int cn = me.vTunerHistory.Count -  itemCounter_found;
				me.vTunerHistory.RemoveRange(itemCounter_found, cn);
				TunInBrowse(bitem, true,4);
				me.activity.RunOnUiThread(()=>  {
	        		me.ucInternetRadio.pbMain.Visibility = Android.Views.ViewStates.Visible;
					});
				if (bitem.Name == "root") 
				{
					me.ucInternetRadio.SetLabelTitle ("Streaming");
				} 
				else 
				{
					me.ucInternetRadio.SetLabelTitle (bitem.Name);
				}
            }
		}
		catch (System.Exception _e)
		{
				WriteInLogFile("ucTuIn :\t\t\t", "SpBaItSel :\t\t"+_e.ToString());
		}
        }

		/// <summary>
		/// Only records the text of the selected entry. HandleSelOkButtonClick uses it later as the
		/// PlistList key.
		/// </summary>
		private void spinner_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
		{
			try
			{
				Android.Widget.Spinner spinner = (Android.Widget.Spinner)sender;

				SelectedPlayList = spinner.GetItemAtPosition( e.Position ).ToString();
			}
			catch (System.Exception _e)
			{
				WriteInLogFile("ucTuIn :\t\t\t", "SpiItSel :\t\t"+_e.ToString());
			}
		}

		private void HandleSelOkButtonClick(object sender, EventArgs e)
		{
			GarneTia.MainEngine me = GarneTia.MainEngine.Instance;
	        me.activity.RunOnUiThread(() =>  {
		    	   	alertdialog.Dismiss();
			});
			try
			{
				VTunerItem curPlist = new VTunerItem();
				// IndexOfKey returns -1 for a missing key. The Values indexer then throws, and the
				// catch logs the failure instead of browsing.
				int plindex = PlistList.IndexOfKey(SelectedPlayList);
				curPlist = PlistList.Values[plindex];
				TunInBrowse(curPlist, true,5);
			}
			catch (System.Exception _e)
			{
				WriteInLogFile("ucTuIn :\t\t\t", "HaSelOkCl :\t\t"+_e.ToString());
			}
		}

		/// <summary>
		/// Shows a text field prefilled with the default name and fully selected, so typing
		/// replaces it. Each edit sets CreatePlaylistURL to the prefix followed by the current
		/// text.
		/// </summary>
		private void ShowCreatePlayList()
		{
			GarneTia.MainEngine me = GarneTia.MainEngine.Instance;
	        me.activity.RunOnUiThread(() =>  {
			try
			{
				Android.Views.View view	= (Android.Widget.LinearLayout)((Android.Views.LayoutInflater)me.context.GetSystemService(Android.Content.Context.LayoutInflaterService)).Inflate(GarneTia.Resource.Layout.tunein_create_playlist , null);
				Android.Widget.EditText EdNewList = view.FindViewById<Android.Widget.EditText>(GarneTia.Resource.Id.new_playlist_name);
				Android.Widget.Button ButOk = view.FindViewById<Android.Widget.Button>(GarneTia.Resource.Id.ButOk);
				Android.Widget.Button ButCancel = view.FindViewById<Android.Widget.Button>(GarneTia.Resource.Id.ButCancel);

				ButOk.Click	  += new EventHandler(HandleOkButtonClick);
				ButCancel.Click += new EventHandler(HandleCancelButtonClick);
				EdNewList.Text = GarneTia.MainActivity.NewPlayListName;
				EdNewList.SelectAll();
				EdNewList.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) => 
				{
					CreatePlaylistURL = CreatePlayListString + e.Text.ToString();
				};
				// Runs after the prefill, so the URL stays the bare prefix until the user edits
				// the field. Pressing OK on the untouched default name therefore sends nothing.
				CreatePlaylistURL = CreatePlayListString;
				ad = new Android.App.AlertDialog.Builder(me.activity);
				alertdialog = ad.Create();
				alertdialog.SetView(view);
				alertdialog.SetTitle(GarneTia.MainActivity.EnterPlayListName);
				alertdialog.Show();
			}
			catch (System.Exception _e)
			{
				WriteInLogFile("ucTuIn :\t\t\t", "ShCrPl :\t\t"+_e.ToString());
			}
			});
		}

		/// <summary>
		/// Sends the create request only when the URL differs from the bare prefix, meaning a name
		/// was typed. It is sent as an "Action" item with false passed to TunInBrowse, and the
		/// tunnel reconnect counter is then reset.
		/// </summary>
		private void HandleOkButtonClick(object sender, EventArgs e)
		{
		GarneTia.MainEngine me = GarneTia.MainEngine.Instance;
        me.activity.RunOnUiThread(() =>  {
		    	   	alertdialog.Dismiss();
			});
		try
		{
			if (CreatePlaylistURL != CreatePlayListString) 
			{
			VTunerItem bitem = new VTunerItem ();
				bitem.ItemType = "Action";
				bitem.BURL = CreatePlaylistURL;
				me.tuneinBrowser.TunInBrowse (bitem,false,6);
				me.tuneinBrowser.SetRaspCounter ();
			}
		}
		catch(System.Exception _e)
		{
				WriteInLogFile("ucTuIn :\t\t\t", "HaOkBuCl :\t\t"+_e.ToString());
		}
		}

		/// <summary>
		/// Shared by both dialogs' Cancel buttons. It always sends CancelURL as an action and
		/// resets the reconnect counter.
		/// </summary>
		private void HandleCancelButtonClick(object sender, EventArgs e)
		{
		GarneTia.MainEngine me = GarneTia.MainEngine.Instance;
        me.activity.RunOnUiThread(() =>  {
			alertdialog.Dismiss();
		});
		try
		{
			VTunerItem bitem = new VTunerItem ();
				bitem.ItemType = "Action";
				bitem.BURL = CancelURL;
				me.tuneinBrowser.TunInBrowse(bitem,false,7);
				me.tuneinBrowser.SetRaspCounter();
		}
		catch(System.Exception _e)
		{
				WriteInLogFile("ucTuIn :\t\t\t", "HaCaBuCl :\t\t"+_e.ToString());
		}
		}
		
		/// <summary>
		/// Clears credentials, tokens and URLs. Setting CurItem to null makes the next SetAutUrl
		/// seed a fresh root history entry.
		/// </summary>
		public void CleanUp()
		{
			airable_auth_url = "";
			airable_root_url = "";
			airable_password = "";
			airable_com_auth = "";
			airable_token = "";
			airable_time = "";
			tunein_tidal_password = "";
			tunein_tidal_username = "";
			tunein_tidal_logout_url = "";
			tunein_deezer_password = "";
			tunein_deezer_username = "";
			tunein_deezer_logout_url = "";
			tunein_qobuz_password = "";
			tunein_qobuz_username = "";
			tunein_qobuz_logout_url = "";
			tunein_search_url = "";
			CreatePlayListString = "";
			CreatePlaylistURL = "";
			NextPageUrl = "";
			BrowsingURL = "";
			CancelURL = "";
			ItemsID = "";
			CurItem = null;
			CurrStreamItem = null;
		}

		public bool RaspIsConnected()
		{
			if (Rasp_tunnel != null) 
			{
				WriteInLogFile("ucTuIn :\t\t\t", "RaIsCo :\t\t"+Rasp_tunnel.connected.ToString());
				return Rasp_tunnel.connected;
			}
			 WriteInLogFile("ucTuIn :\t\t\t", "RaIsCo :\t\tfalse");
			 return false;
		}
			
		/// <summary>
		/// Needs a known device address and does nothing without one. Any existing tunnel is
		/// disposed, then there is a 200 ms pause before the new tunnel is opened on port 8466.
		/// </summary>
		public void CreateRaspIpTunnel ()
		{
		if (TA_Net_API.net_api.connectedIP != null) 
		{
			WriteInLogFile("ucTuIn :\t\t\t", "CreateRaTun :\t\t"+TA_Net_API.net_api.connectedIP);

			if (Rasp_tunnel != null) 
			{
				    Rasp_tunnel.Dispose ();
					Rasp_tunnel = null;
					System.Threading.Thread.Sleep(200);
			}
			Rasp_tunnel = new IP_Rasp_Tunnel (TA_Net_API.net_api.connectedIP, 8466);
	    }
		}
		
		/// <summary>
		/// Only disposes the tunnel and clears the reference; no new tunnel is opened here.
		/// </summary>
		public void DisposeAndCreateRaspTunnel ()
		{
		  	WriteInLogFile("ucTuIn :\t\t\t", "DisposeRa");
			if (Rasp_tunnel != null) 
			{
				    Rasp_tunnel.Dispose();
					Rasp_tunnel = null;
			}
		}

		/// <summary>
		/// Opens a tunnel when an address is known, then calls Login either way. Login returns at
		/// once until SetAutUrl has stored an auth URL.
		/// </summary>
		public void CreateNewRaspIpTunnel ()
		{
			if (TA_Net_API.net_api.connectedIP != null) 
			{
			   WriteInLogFile("ucTuIn :\t\t\t", "CreateNewRaTun :\t\t"+TA_Net_API.net_api.connectedIP);
			   Rasp_tunnel = new IP_Rasp_Tunnel (TA_Net_API.net_api.connectedIP, 8466);
			}
			WriteInLogFile("ucTuIn :\t\t\t", "CreatenNewRaTun");
			Login ();
		}

		/// <summary>
		/// Zeroes the tunnel's reconnect counter when a tunnel exists; otherwise it only logs.
		/// </summary>
		public void SetRaspCounter()
		{
		if (Rasp_tunnel != null) 
		{
			Rasp_tunnel.reconncounter=0;
			WriteInLogFile("ucTuIn :\t\t\t", "SetRaspCounter");
		} 
		else 
		{
			WriteInLogFile("ucTuIn :\t\t\t", "SetRaspCounter==null");
		}
		}
		
		/// <summary>
		/// Password commands carry a token, so only a masked form is written to the log. Without a
		/// tunnel the message is dropped silently.
		/// </summary>
		public void SendMessageRasp(string id, string message)
		{
			string logMessage = message.StartsWith("GET AIRABLE_PASSWORD") ? "GET AIRABLE_PASSWORD ***" : message;
	    	WriteInLogFile("ucTuIn :\t\t\t", "SeMesRa :\t\t"+id +"  /  "+logMessage);
		
			// A space is one UTF-8 byte, so replacing the last byte turns the message into a
			// newline-terminated line. Example: "GET X" becomes 5 bytes plus 0x0a, 6 bytes in all.
			byte[] mbytes = System.Text.Encoding.UTF8.GetBytes(message+" ");
			mbytes[mbytes.Length-1] = 0x0a;
			if (Rasp_tunnel != null) 
			{
				Rasp_tunnel.RaspSend(mbytes,mbytes.Length);
			}
		}

		/// <summary>
		/// Does nothing until SetAutUrl has set the auth URL. The response goes to
		/// AsyncContentHandler, the same callback the browse requests use.
		/// </summary>
		public void  Login()
		{
		if (airable_auth_url=="") 
		{
			WriteInLogFile("ucTuIn :\t\t\t", "LogInReturn");
			return;
		}
			
			WriteInLogFile("ucTuIn :\t\t\t", "LogIn");
			httpsLogin = (HttpWebRequest)WebRequest.Create( airable_auth_url );
           	httpsLogin.BeginGetResponse(new AsyncCallback( AsyncContentHandler ), httpsLogin);
		}
		
		/// <summary>
		/// Decodes first and then escapes, so values that are already encoded are not encoded
		/// twice: "a%40b" decodes to "a@b" and escapes back to "a%40b". Decoding also turns "+"
		/// into a space, so "a+b" is sent as "a%20b". Null becomes an empty value.
		/// </summary>
		private static string LoginQuery(string username, string password)
		{
			return "/login?username=" + Uri.EscapeDataString(System.Net.WebUtility.UrlDecode(username ?? "") ?? "")
				+ "&password=" + Uri.EscapeDataString(System.Net.WebUtility.UrlDecode(password ?? "") ?? "");
		}

		private void LoginTidal()
		{
			WriteInLogFile("ucTuIn :\t\t\t", "LoginTidal");
			// Needs CurItem to be set. The current item's URL is decoded and the login query is
			// appended. Clearing the data-request flag keeps later credential replies from
			// starting another login.
			CurItem.BURL = System.Net.WebUtility.UrlDecode(CurItem.BURL) + LoginQuery(tunein_tidal_username, tunein_tidal_password);
			TidalLogInReq = true;
			tidal_data_request = false;
			TunInBrowse(CurItem,true,8);
		}

		private void LoginDeezer()
		{
			WriteInLogFile("ucTuIn :\t\t\t", "LoginDeezer");
			CurItem.BURL = System.Net.WebUtility.UrlDecode(CurItem.BURL) + LoginQuery(tunein_deezer_username, tunein_deezer_password);
			DeezerLogInReq = true;
			deezer_data_request = false;
			TunInBrowse(CurItem,true,9);
		}

		private void LoginQobuz()
		{
			WriteInLogFile("ucTuIn :\t\t\t", "LoginQuboz");
		    CurItem.BURL = System.Net.WebUtility.UrlDecode(CurItem.BURL) + LoginQuery(tunein_qobuz_username, tunein_qobuz_password);
			QobuzLogInReq = true;
			qobuz_data_request = false;
			TunInBrowse(CurItem,true,10);
		}

		/// <summary>
		/// The time is Unix seconds plus TimeDiff. The id only labels the log line. Setting the
		/// flag lets the retries in GetPassword and CheckPassword continue.
		/// </summary>
		public void GetCurrentPassword(int id)
		{
		WriteInLogFile("ucTuIn :\t\t\t", "GetCurrentPass");

		string time = ((long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds + TimeDiff).ToString ();
		Password_Request_Is_Send = true;
		SendMessageRasp(id.ToString(),"GET AIRABLE_PASSWORD "+airable_token+" "+time);
		}

		/// <summary>
		/// Timer Elapsed handler. It stops, disposes and clears CheckTimer first, so each timer
		/// fires once and a new one must be created for another check. While a reply is still
		/// awaited, counters 0, 1 and 2 allow up to three resends before the flag and counter are
		/// reset.
		/// </summary>
		protected void CheckPassword(object sender, ElapsedEventArgs e)
		{
			CheckTimer.Stop();
            CheckTimer.Dispose();
            CheckTimer = null;
		if (Password_Request_Is_Send && Passwordrequestcounter <= 2) 
		{
			Passwordrequestcounter++;
			WriteInLogFile("ucTuIn :\t\t\t", "GetCurrentPass");
			string time = ((long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds + TimeDiff).ToString ();
			Password_Request_Is_Send = true;
			SendMessageRasp("CheckPass","GET AIRABLE_PASSWORD "+airable_token+" "+time);
		} 
		else 
		{
				Password_Request_Is_Send = false;
				Passwordrequestcounter = 0;
		}
		}

		/// <summary>
		/// Sends the app language and the connected device address along with the request.
		/// </summary>
		public void GetRaspAutUrl()
		{
			SendMessageRasp("GetRaspAut","GET AIRABLE_AUTH_URL "+GarneTia.MainActivity.TuneInLanguage+" "+TA_Net_API.net_api.connectedIP);
		}

		/// <summary>
		/// The three credential requests differ only in the service name and log id.
		/// </summary>
		public void GetDeezerData()
		{
			SendMessageRasp("GetDeezerData","GET SERVICE_CREDENTIALS deezer");
		}

		public void GetTidalData()
		{
			SendMessageRasp("GetTidalData","GET SERVICE_CREDENTIALS tidal");
		}

		public void GetQobuzData()
		{
			SendMessageRasp("GetQobuzData","GET SERVICE_CREDENTIALS qobuz");
		}

		/// <summary>
		/// A follow-up request is sent after three seconds while Password_Request_Is_Send is still
		/// set, sharing the same counter limit as CheckPassword.
		/// </summary>
		public void GetPassword(string token, string time)			//sent "GET AIRABLE_PASSWORD" to radio twice becaus it sometimes doesnot arrive a login page at connecting
		{
		// The follow-up goes through GetCurrentPassword, which takes the time from the clock again
		// and uses the airable_token field rather than the token argument.
		WriteInLogFile("ucTuIn :\t\t\t", "GetData :\t\t"+time);

		Password_Request_Is_Send = true;
		SendMessageRasp("GetPas","GET AIRABLE_PASSWORD "+token+" "+time);

			// Waits on a pool thread so the caller is not blocked for the three seconds.
			ThreadPool.QueueUserWorkItem(o => 
			{
	    		Thread.Sleep(3000);
	    		if (Password_Request_Is_Send &&  Passwordrequestcounter <= 2) 
	    		{
		    		Passwordrequestcounter++;

	    			GetCurrentPassword(2);
				} 
				else 
				{
					Password_Request_Is_Send = false;
					Passwordrequestcounter = 0;
				}
			});
		}
		
		/// <summary>
		/// Requests the root URL plus "/id/" plus the item's info id, so R with id 42 gives
		/// R/id/42. Passing false to TunInBrowse keeps the request out of history navigation.
		/// </summary>
		public void TunInBrowseInfo(VTunerItem clickedItem)
		{
			string url = airable_root_url;
		   	    url += "/id/" + clickedItem.itemInfo;

			WriteInLogFile("ucTuIn :\t\t\t", "TunInBrowseInfo :\t\t"+clickedItem.itemInfo);
			VTunerItem bitem = new VTunerItem();
			bitem.Name ="Test";
			bitem.BURL = url;
			TunInBrowse(bitem, false,11);
		}
		
	    /// <summary>
	    /// Null, empty or non-absolute URLs are logged and ignored. Clearing the list and firing
	    /// the click callback happen before the absolute check. Only exceptions thrown while
	    /// creating or starting the request are retried, once, on a pool thread. second_try stops a
	    /// third attempt, and failures during the asynchronous response surface in
	    /// AsyncContentHandler.
	    /// </summary>
	    public void TunInBrowseUrl(string url, bool clear_list, bool second_try, bool clicked)
		{
        if (url == null) 
        {
			WriteInLogFile("ucTuIn :\t\t\t", "TuInBrRe_0");
            return;
        }
        if (url == "")
        {
			WriteInLogFile("ucTuIn :\t\t\t", "TuInBrRe_1");
            return;
        }

		if (clear_list)
						MediaList.Clear ();
        if (clicked && tuninitemclick != null)
                tuninitemclick.Invoke();

        Uri uri;
        if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
        {
			WriteInLogFile("ucTuIn :\t\t\t", "TuInBrRe_2");
            return;
        }
			try
			{
				httpsBrowse = (HttpWebRequest)WebRequest.Create(uri);
			    httpsBrowse.Headers["Accept-Language"] = "Accept-Language: " + GarneTia.MainActivity.TuneInLanguage;
			    httpsBrowse.Headers["Authorization"] = "Basic " + airable_com_auth;
			    httpsBrowse.BeginGetResponse(new AsyncCallback(AsyncContentHandler), httpsBrowse);
			}
			catch (System.Exception asx)
			{
			WriteInLogFile("ucTuIn :\t\t\t", "TuInBrRe_3 : "+asx.ToString());
				ThreadPool.QueueUserWorkItem(o => 
				{
			    	if (!second_try)
					TunInBrowseUrl (url, clear_list, true, clicked);
				});
			}
		}

		/// <summary>
		/// Same request and single retry as TunInBrowseUrl, but it never clears MediaList or fires
		/// the click callback.
		/// </summary>
		public void TunInBrowseSkip(string url, bool second_try)
		{
        if (url == null) 
        {
			WriteInLogFile("ucTuIn :\t\t\t", "TuInBrSkRe_0");
            return;
        }
        if (url == "")
        {
			WriteInLogFile("ucTuIn :\t\t\t", "TuInBrSkRe_1");
            return;
        }

        Uri uri;
        if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
        {
			WriteInLogFile("ucTuIn :\t\t\t", "TuInBrSkRe_2");
            return;
        }
			try
			{
				httpsBrowse = (HttpWebRequest)WebRequest.Create(uri);
			    httpsBrowse.Headers["Accept-Language"] = "Accept-Language: " + GarneTia.MainActivity.TuneInLanguage;
			    httpsBrowse.Headers["Authorization"] = "Basic " + airable_com_auth;
			    httpsBrowse.BeginGetResponse(new AsyncCallback(AsyncContentHandler), httpsBrowse);
			}
			catch (System.Exception asx)
			{
			WriteInLogFile("ucTuIn :\t\t\t", "TuInBrSkRe_3 : "+asx.ToString());
				ThreadPool.QueueUserWorkItem(o => 
				{
			    	if (!second_try)
					TunInBrowseSkip (url, true);
				});
			}
		}
		
		/// <summary>
		/// While LoginREQ is set, Login runs instead and the page URL is neither fetched nor
		/// recorded. The URL is not checked for being absolute, so a bad URL ends in the catch with
		/// no retry. Successful starts are appended to LoadedPages.
		/// </summary>
		public void TunInBrowsePage(string url)
		{
        if (url == null) 
        {
			WriteInLogFile("ucTuIn :\t\t\t", "TuInBrPaRe_0");
            return;
        }
        if (url == "")
        {
			WriteInLogFile("ucTuIn :\t\t\t", "TuInBrPaRe_1");
            return;
        }
			try
			{
				if (LoginREQ) 
				{
					Login ();
				} 
				else 
				{
					httpsPage = (HttpWebRequest)WebRequest.Create( url );
					httpsPage.Headers ["Accept-Language"] = "Accept-Language: " + GarneTia.MainActivity.TuneInLanguage;
					httpsPage.Headers ["Authorization"] = "Basic " + airable_com_auth;
					httpsPage.BeginGetResponse (new AsyncCallback (AsyncContentHandler), httpsPage);
					LoadedPages.Add (url);
				}
			}
			catch (System.Exception asx)
			{
			WriteInLogFile("ucTuIn :\t\t\t", "TuInBrPaEx : "+asx.ToString());
			}
		}

		public void SetAutUrl(string message)
		{
			WriteInLogFile("ucTuIn :\t\t\t", "SetAutURL");
			// If the marker is missing, LastIndexOf gives -1, so start falls short of the marker
			// length and the guard below rejects the message, as it does one with nothing after
			// the marker (end zero).
			int start = message.LastIndexOf(AIRABLE_AUTH_URL) + AIRABLE_AUTH_URL.Length;
		    int end = message.Length;
            end -= start;

		if (start >= AIRABLE_AUTH_URL.Length && end >0 )
		{
			airable_auth_url = message.Substring(start, end);
			// Joined with "&", so the URL from the device is expected to already carry a query
			// part.
			airable_auth_url = airable_auth_url + "&name=" + tunein_client_type_id+ "&version=" + tunein_firmware_version;
		}
		// Cleared even when the message was rejected, so TunInBrowsePage stops routing requests to
		// Login.
		LoginREQ= false;
		// The first call seeds the browse history with a root entry pointing at the root URL, so
		// SetRootUrl should have run before this for that entry to hold a real address.
		if (CurItem == null) 
		{
			CurItem = new VTunerItem ();
			CurItem.Name = "root";
			CurItem.ItemID = "index";
			CurItem.BURL = airable_root_url;
			GarneTia.MainEngine.Instance.vTunerHistory.Add (CurItem);
						
			// When already connected to the tuner, the first call only seeds the history and skips
			// Login.
			if (GarneTia.ucInternetRadio.isConnected2Tuner) 
			{
				return;
			} 
			else 
			{
				Login ();
			}
		} 
		else 
		{
			Login ();
		}
		}
		
		/// <summary>
		/// Parsed the same way as the auth URL. A rejected message leaves the previous root URL in
		/// place.
		/// </summary>
		public void SetRootUrl(string message)
		{
			WriteInLogFile("ucTuIn :\t\t\t", "SetRootURL");
			int start = message.LastIndexOf(AIRABLE_ROOT_URL) + AIRABLE_ROOT_URL.Length;
		    int end = message.Length;
            end -= start;

		if (start >= AIRABLE_ROOT_URL.Length && end >0 )
		{
			airable_root_url = message.Substring(start, end);
		}
		}

		/// <summary>
		/// Each service named in the message is logged out in turn: credentials are cleared, a new
		/// password is requested and an alert is shown. A service whose logout flag is already set
		/// makes the whole method return, so later services in the same message are skipped.
		/// Nothing in these methods resets the flags.
		/// </summary>
		public void SetServiceLogout(string message)
		{
		if (message.ToUpper().Contains("TIDAL"))
            { //logout tidal
				if (tidal_logout_req) 
				{
		    		return;
				}
				// Only when this service is the one playing is the stop command sent to the selected
				// device.
				if (TA_Net_API.PlayMode == "TIDAL") 
				{
					TA_Net_API.net_api.SendCmdCheckMaster (TA_CMD.CMD_STOP,TA_Net_API.net_api.SelectedDevice);
				}
				tidal_logout_req =true;
				tunein_tidal_username = "";
				tunein_tidal_password = "";
				GetCurrentPassword(3);
				ShowAlert("Tidal logged out");
            }
            if (message.ToUpper().Contains("DEEZER"))
            { //logout deezer
		    if (deezer_logout_req) 
		    {
		    	return;
		    }
			if (TA_Net_API.PlayMode == "DEEZER") 
			{
				TA_Net_API.net_api.SendCmdCheckMaster (TA_CMD.CMD_STOP,TA_Net_API.net_api.SelectedDevice);
			}
			deezer_logout_req =true;
			tunein_deezer_username = "";
			tunein_deezer_password = "";
			GetCurrentPassword(4);
			ShowAlert("Deezer logged out");
		    }
            if (message.ToUpper().Contains("QOBUZ"))
            { //logout qobuz
		    if (qobuz_logout_req) 
		    {
	    		return;
			}
			if (TA_Net_API.PlayMode == "QOBUZ") 
			{
				TA_Net_API.net_api.SendCmdCheckMaster (TA_CMD.CMD_STOP,TA_Net_API.net_api.SelectedDevice);
			}
			qobuz_logout_req =true;
			tunein_qobuz_username="";
			tunein_qobuz_password="";
			GetCurrentPassword(5);
			ShowAlert("Qobuz logged out");
		    }
		}
		
		/// <summary>
		/// Splits the text after the marker on single spaces and alerts "&lt;second&gt; logged in :
		/// &lt;third&gt;". Example: the remainder " tidal u1" splits into ["", "tidal", "u1"] and
		/// shows "tidal logged in : u1". Fewer than three parts shows nothing.
		/// </summary>
		public void SetServiceLogin(string message)
		{
		string logInString = "";
		WriteInLogFile("ucTuIn :\t\t\t", "SetServiceLogin");
		
		int start = message.LastIndexOf(service_login) + service_login.Length;
		int end = message.Length;
        end -= start;
		if (start > 0 && end >0 )
		{
			string str1 = message.Substring(start, end);
			string[] mstr = str1.Split(' ');
			if (mstr.Length > 2) 
			{
				logInString = " logged in : ";
				logInString = mstr[1] + logInString;
				logInString += mstr[2];
					ShowAlert(logInString);
			}
		}
		}
		
		/// <summary>
		/// The three services are checked independently, so one message can update several of them.
		/// A known marker is followed by "user password", so "u1 p1" sets u1 and p1 and logs in if
		/// that service requested data. A remainder without a space has no second part, and
		/// indexing it throws out of this method.
		/// </summary>
		public void SetServiceData(string message)
		{
		WriteInLogFile("ucTuIn :\t\t\t", "SetServiceData");

		if (message.Contains(tidal_known)) 
		{
		    WriteInLogFile("ucTuIn :\t\t\t", "SetTidalData");
			int start = message.LastIndexOf(tidal_known) + tidal_known.Length;
		    int end = message.Length;
            end -= start;
            if (start > 0 && end >0 )
            {
			string str1 = message.Substring(start, end);
			string[] mstr = str1.Split(' ');
			string tidalUsr =  mstr[0];
			string tidalPas = mstr[1];
			if (mstr[0] != null && mstr[1] != null) 
			{
				tunein_tidal_username = tidalUsr;
				tunein_tidal_password = tidalPas;
				if (tidal_data_request) 
				{
					LoginTidal();
				}
			}
            }
		}
		else if (message.Contains(tidal_unknown)) 
		{
			tunein_tidal_username = "";
			tunein_tidal_password = "";
			ShowAlert("No tidal login data ");
			if (tidal_data_request) 
			{
				tidal_data_request = false;
			}
			ShowSelectBack ();
		}
		if (message.Contains(deezer_known)) 
		{
		    WriteInLogFile("ucTuIn :\t\t\t", "SetDeezerData");
			int start = message.LastIndexOf(deezer_known) + deezer_known.Length;
		    int end = message.Length;
            end -= start;
            if (start > 0 && end >0 )
            {
			string str1 = message.Substring(start, end);
			string[] mstr = str1.Split(' ');
			string deezerUsr =  mstr[0];
			string deezerPas = mstr[1];
			if (mstr[0] != null && mstr[1] != null) 
			{
				tunein_deezer_username = deezerUsr;
				tunein_deezer_password = deezerPas;
				if (deezer_data_request) 
				{
					LoginDeezer();
				}
			}
            }
		}
		else if (message.Contains(deezer_unknown)) 
		{
			tunein_deezer_username = "";
			tunein_deezer_password = "";
			ShowAlert("No deezer login data ");
			if (deezer_data_request) 
			{
				deezer_data_request = false;
			}
			ShowSelectBack ();
		}
		if (message.Contains(qobuz_known)) 
		{
		    WriteInLogFile("ucTuIn :\t\t\t", "SetQubozData");
			int start = message.LastIndexOf(qobuz_known) + qobuz_known.Length;
		    int end = message.Length;
            end -= start;
            if (start > 0 && end >0 )
            {
			string str1 = message.Substring(start, end);
			string[] mstr = str1.Split(' ');
			string qobuzUsr =  mstr[0];
			string qobuzPas = mstr[1];
			if (mstr[0] != null && mstr[1] != null) 
			{
				tunein_qobuz_username = qobuzUsr;
				tunein_qobuz_password = qobuzPas;
				if (qobuz_data_request) 
				{
					LoginQobuz();
				}
			}
            }
		}
		else if (message.Contains(qobuz_unknown)) 
		{
			tunein_qobuz_username = "";
			tunein_qobuz_password = "";
			ShowAlert("No quboz login data ");
			if (qobuz_data_request) 
			{
				qobuz_data_request = false;
			}
			ShowSelectBack ();
		}
		}
	}
}
