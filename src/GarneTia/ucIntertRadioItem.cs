/*
 * Renders one row of the internet radio browser list and turns touches on it into browsing,
 * playback and info dialogs. InitElement binds a VTunerItem and fills the labels, icons and cover
 * art. It takes one path when MainEngine.VTunerEnable is set and another for tuneinBrowser, where
 * binding rows near a page end also requests the next page. OnTouchEvent tells a tap, sent to
 * HandleClick, from a held press, sent to HandleLongClick, whose dialog handlers act on the item
 * saved in long_click_item. Tapping a station entry sends its URL and starts a 25 s watchdog,
 * which SetItemInformations and SetAirableItemInformations stop and TimerTick answers with
 * ClearInfo.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using TELLAVEL;
using Android.Graphics;
using System.Threading;
using System.Collections.Generic;
using UrlImageViewHelper;
using System.Timers;
using Android.OS;
using Android.App;

namespace GarneTia
{
    /// <summary>
    /// 
    ///    Linearlayout für den Radioeditor
    /// 
    /// </summary>
    public class ucIntertRadioItem : LinearLayout
    {
        /// <summary>
        /// Stays -1 until InitElement stores the list index. InitElement also copies it into
        /// vti.position, which HandleClick later passes on with the history entry and as
        /// ClickedItemPosition.
        /// </summary>
        public int position = -1;                                                     // Aktuelle Position
        /// <summary>
        /// Replaced on every InitElement call and also by SetAirableItemInformations with the next
        /// info entry, so after that call the row's touch and click paths work on the new item
        /// rather than the bound one.
        /// </summary>
        public VTunerItem vti;                                                        // VTuner Element
        /// <summary>
        /// Set in HandleLongClick's info branch to the current vti, so the dialog handlers act on
        /// the item shown in the dialog even if vti changes while the dialog is open.
        /// </summary>
        public VTunerItem long_click_item;                                            // VTuner Element für ein Longclick
        public ProgressBar pbProgress;                                                // Fortschrittsanzeige
        public ImageView imgPlay;                                                     // Spielanzeige
        public ImageView imgLook;                                                     // Info anzeigen
        public ImageView imgEdit;                                                     // Edit
        /// <summary>
        /// Set true by a station tap in HandleClick's last branch. Cleared by SetItemInformations,
        /// by TimerTick, or at once when the tapped item lacks URL, Name or MIME. TimerTick only
        /// blanks the display while it is still true.
        /// </summary>
        public bool isLoading;                                                        // Gibt an, ob gerade eine Radiostation geladen wird
        /// <summary>
        /// Watchdog for a station tap. Its Elapsed event is raised on a thread-pool thread, because
        /// no SynchronizingObject is set, so any view work from TimerTick has to go through
        /// ClearInfo's RunOnUiThread.
        /// </summary>
        public System.Timers.Timer loadTimer;
        public bool isFolder;                                                         // Gibt an, ob es sich hier um einen Ordner handelt
        public String CurrentFolderString = "";                                       // Aktueller Ordner
        /// <summary>
        /// Static, so it is shared by every row: a tap on a ProgramDir entry sets it and a tap on a
        /// Stream or Track entry clears it. Nothing else in this class reads it.
        /// </summary>
        public static bool DeezerFlowIsActive;

        int mTouchSlop;

        private TextView lbTitle;                                                     // Item Name
        private TextView lbInterpret;                                                 // Item Info
        private ImageView imgCover;                                                   // Cover
        private ImageView imgNotAvailable;                                            // Nicht verfügbar
        private LinearLayout linBackground;                                           // Hintergrund
        AlertDialog.Builder ad;                                                       // AlertDialog f. Long Click
        /// <summary>
        /// Rebuilt on each HandleLongClick. Every dialog handler dismisses whichever dialog is held
        /// here, which is the one most recently shown by this row.
        /// </summary>
        AlertDialog alertdialog;                                                      // AlertDialog f. Long Click
        bool IsSetPage = false;                                                       // Gibt an ob die Seite geladen wurde oder gerade geladen wird

        Thread thread;
        /// <summary>
        /// True from a Down on this row until Up, Cancel, a horizontal drag or the long-press
        /// worker clears it. Up performs the tap only while it is still true, and that is how a
        /// completed long press suppresses the tap that would otherwise follow.
        /// </summary>
        bool TouchDownIsActive;
        /// <summary>
        /// Raised on each Down that arms a long-press worker. A worker compares the value it
        /// captured with the current one after sleeping. Example: press (count 1), release, press
        /// again (count 2) within a second: the first worker sees 1 != 2 and leaves the flag to the
        /// second.
        /// </summary>
        int TouchDownCount;
        /// <summary>
        /// X of the last Down, taken from MotionEvent.GetX in view coordinates. It is the centre of
        /// the band of 20 px either side inside which Move events keep the press alive.
        /// </summary>
        float StartDownX;
        /// <summary>
        /// Builds the row from the uc_IntertRadioList_Item layout, looks up its child views once,
        /// and sizes the two labels from the list's current width.
        /// </summary>
        public ucIntertRadioItem(Context context) : base(context)
        {


            MainEngine me = MainEngine.Instance;


            // Inflating with a null root ignores the layout root's own layout_ parameters; the
            // inflated tree is then added as the single child of this LinearLayout.
            LayoutInflater li = (LayoutInflater)me.context.GetSystemService(Context.LayoutInflaterService);
            this.AddView(li.Inflate(Resource.Layout.uc_IntertRadioList_Item, null));


            // The Tag on linBackground comes from the layout resource and selects the label width
            // below. If the layout gives no tag, ToString throws, and the constructor has no catch
            // around it.
            string style = FindViewById<LinearLayout>(Resource.Id.linBackground).Tag.ToString();

            imgCover = FindViewById<ImageView>(Resource.Id.imgLogo_sml);

            linBackground = FindViewById<LinearLayout>(Resource.Id.linBackground);
            pbProgress = FindViewById<ProgressBar>(Resource.Id.pbIntAnimate);
            imgEdit = FindViewById<ImageView>(Resource.Id.imgLogo_edit_sml);
            imgPlay = FindViewById<ImageView>(Resource.Id.imgPlay_sml);
            imgLook = FindViewById<ImageView>(Resource.Id.imgLook_sml);
            imgNotAvailable = FindViewById<ImageView>(Resource.Id.imgNotAvailable);

            lbTitle = FindViewById<TextView>(Resource.Id.lbName_sml);
            lbInterpret = FindViewById<TextView>(Resource.Id.lbMime_sml);


            // Each label gets the list width minus a margin for its style, height -1 (match
            // parent) and weight 1. Example: a list 800 px wide with style "middel" gives 800 -
            // 130 = 670 px, and an unrecognised tag takes the last branch, 800 - 110 = 690. The
            // width is read once here, so a later change of lvTunerList.Width does not resize a
            // row already built.
            if (style == "small")
            {
                lbTitle.LayoutParameters = new LinearLayout.LayoutParams(me.ucInternetRadio.lvTunerList.Width - 50, -1, 1.0f);
                lbInterpret.LayoutParameters = new LinearLayout.LayoutParams(me.ucInternetRadio.lvTunerList.Width - 50, -1, 1.0f);
            }
            else if (style == "middel")
            {

                lbTitle.LayoutParameters = new LinearLayout.LayoutParams(me.ucInternetRadio.lvTunerList.Width - 130, -1, 1.0f);
                lbInterpret.LayoutParameters = new LinearLayout.LayoutParams(me.ucInternetRadio.lvTunerList.Width - 130, -1, 1.0f);


            }
            else if (style == "xlarge")
            {

                lbTitle.LayoutParameters = new LinearLayout.LayoutParams(me.ucInternetRadio.lvTunerList.Width - 103, -1, 1.0f);
                lbInterpret.LayoutParameters = new LinearLayout.LayoutParams(me.ucInternetRadio.lvTunerList.Width - 103, -1, 1.0f);

            }
            else
            {
                lbTitle.LayoutParameters = new LinearLayout.LayoutParams(me.ucInternetRadio.lvTunerList.Width - 110, -1, 1.0f);
                lbInterpret.LayoutParameters = new LinearLayout.LayoutParams(me.ucInternetRadio.lvTunerList.Width - 110, -1, 1.0f);

            }

            // The info icon opens the same dialog as a long press, without the 1000 ms hold.
            imgLook.Click += HandleIClick;

            ViewConfiguration vc = ViewConfiguration.Get(context);
        }



        /// <summary>
        /// Click handler for imgLook. Android delivers view clicks on the UI thread, which is also
        /// where HandleLongClick inflates and shows its dialog.
        /// </summary>
        public void HandleIClick(object sender, EventArgs e)
        {

            HandleLongClick();
        }

        /// <summary>
        /// Setzt die Informationen wenn sie aus dem Recovery abgerufen werden
        /// </summary>
        public void SetupRecoveredElement()
        {
            // Puts a recovered row into a neutral state: no spinner, no play marker and not a
            // folder. Any exception is logged and not rethrown.
            try
            {
                pbProgress.Visibility = ViewStates.Invisible;
                imgPlay.Visibility = ViewStates.Gone;
                isFolder = false;
            }
            catch (Exception e)
            {
                WriteInLogFile("ucIntRaIt :\t\t", "SetReEl :\t\t" + e.ToString());
            }

        }

        /// <summary>
        /// HandleClick der Auswahl Listen
        /// </summary>
        private void HandleClick()
        {
            // Dispatches a tap by vti.ItemType into four groups. Folder-like entries open a
            // listing, and Stream and Track start playback through tuneinBrowser. NoStream,
            // NoContent, ProgramTrack and ProgramTrackPlayed do nothing. Any other type is sent by
            // URL to the network API when URL, Name and MIME are set. OnTouchEvent calls this on
            // the UI thread, so the slow parts are queued to the thread pool.
            MainEngine me = MainEngine.Instance;
            // The next layout may give this row view to another item; the work items keep the one tapped.
            VTunerItem vti = this.vti;
            WriteInLogFile("ucIntRaIt :\t\t", "OnToEvItSe :\t\t" + vti.URL + "  /  " + vti.Name);
            // Types are matched as exact, case-sensitive strings, so "playlist" must stay lower
            // case. A type missing from this list and from the two below falls to the last branch
            // and is played as a station URL.
            if (
                vti.ItemType == "Dir" ||
                vti.ItemType == "ProgramDir" ||
                vti.ItemType == "ShowOnDemand" ||
                vti.ItemType == "Album" ||
            	vti.ItemType == "Artist" ||
                vti.ItemType == "playlist" ||
                vti.ItemType == "NewPlaylist" ||
                vti.ItemType == "Artist" ||
                vti.ItemType == "Genre" ||
                vti.ItemType == "Radio" ||
                vti.ItemType == "Feed" ||
                vti.ItemType == "Sort" ||
                vti.ItemType == "Logout" ||
                vti.ItemType == "Certification" ||
                vti.ItemType == "ChoosePlaylist")
            {

                // The spinner is shown here on the UI thread; InitElement hides it again whenever
                // the row is bound.
                pbProgress.Visibility = ViewStates.Visible;
                // The new VTunerItem is replaced in both branches by the listing currently shown
                // in whichever browser is active, so the history entry records where the user came
                // from.
                VTunerItem historyEntry = new VTunerItem();

                if (me.VTunerEnable)
                {
                    historyEntry = me.vtBrowser.CurItem;
                }
                else
                {
                    historyEntry = me.tuneinBrowser.CurItem;
                }

                // The entry remembers which row was tapped, and ClickedItemPosition receives the
                // same index.
                historyEntry.position = vti.position;

                me.ucInternetRadio.ClickedItemPosition = vti.position;

                /// Setzen des Directory Stack, bis auf Sort und Logout
                if (vti.ItemType != "Logout" && vti.ItemType != "Sort")
                {
                    // Sort and Logout skip this push, so a back step after them does not return to
                    // an extra history entry.
                    me.vTunerHistory.Add(historyEntry);
                }


				// SetItemsID receives the ProgramDir's BURL before the browse is queued, so the ID
				// is already set when the pool thread starts browsing.
				if (vti.ItemType == "ProgramDir") {
					DeezerFlowIsActive = true;
					me.tuneinBrowser.SetItemsID ( vti.BURL);
				}

                ThreadPool.QueueUserWorkItem(o =>
                {
                    // With VTunerEnable the vTuner browser handles the item in one call. Otherwise
                    // the listing is rebuilt in several steps below.
                    if (me.VTunerEnable)
                    {
                        me.vtBrowser.Browse(vti);
                    }
                    else
                    {
                        // LoadPages holds page URLs that InitElement queued for the old listing,
                        // and emptying it drops those requests before the new listing loads.
                        me.tuneinBrowser.LoadPages.Clear();

                        // Sort keeps the current title, because sorting stays in the same listing.
                        if (vti.ItemType != "Sort")
                            me.ucInternetRadio.SetLabelTitle(vti.Name);

                        // Adapter items are changed on the UI thread. This post is queued before
                        // TunInBrowse starts, so it runs ahead of any UI work that the browse
                        // posts afterwards.
                        me.activity.RunOnUiThread(() =>
                        {
                            me.ucInternetRadio.adapter.Items.Clear();
                        });

                        me.tuneinBrowser.TunInBrowse(vti, true, 15);

                        me.tuneinBrowser.SetRaspCounter();

                    }
                });
                // HandleClick runs on the UI thread from OnTouchEvent, so RunOnUiThread executes
                // this at once.
                me.activity.RunOnUiThread(() =>
                {
                    me.ucInternetRadio.pbMain.Visibility = ViewStates.Visible;
                });

                // Jumps back to the first row so the new listing starts at its top.
                me.ucInternetRadio.ScrollToPosition(0);



            }
            else if (vti.ItemType == "Stream" || vti.ItemType == "Track")
            {
                // A direct Stream or Track tap clears the shared flow flag set by ProgramDir taps.
                DeezerFlowIsActive = false;
                ThreadPool.QueueUserWorkItem(o =>
                {
                    // If net_api reports a current item (Hash not 0), its Stop event URL is sent
                    // and the pending TunInBrowser.EventList is emptied. The worker then waits
                    // 1000 ms, which keeps the stop ahead of the start of the new stream.
                    if (TELLAVEL.TA_Net_API.net_api.current_item.Hash != 0)
                    {
                        me.tuneinBrowser.BrowseEventURL(TELLAVEL.TA_Net_API.net_api.current_item.Stop, false);
                        TunInBrowser.EventList.Clear();
                        System.Threading.Thread.Sleep(1000);
                    }
                    // Set on the worker after any stop, so code reading currentRadioItem finds
                    // this row only once the old item has been stopped.
                    me.currentRadioItem = this;
					// SendIndex restarts at 0 and SetItemList gets the tapped URL before
					// TunInBrowseStream starts the stream.
					me.tuneinBrowser.SendIndex = 0;
					me.tuneinBrowser.SetItemList(vti.URL);         
					me.tuneinBrowser.TunInBrowseStream(vti, true);
                    me.tuneinBrowser.SetRaspCounter();
                });
            }
            else if (vti.ItemType == "NoStream" ||
                vti.ItemType == "NoContent" ||
                vti.ItemType == "ProgramTrack" ||
                vti.ItemType == "ProgramTrackPlayed")
            {

            }
            else
            {
                

                // Reached by types not matched above, such as Station. The row that was playing
                // before, if any, loses its spinner and play marker before this row takes over.
                if (me.currentRadioItem != null)
                {
                    me.activity.RunOnUiThread(() =>
                    {
                        me.currentRadioItem.pbProgress.Visibility = ViewStates.Invisible;
                        me.currentRadioItem.imgPlay.Visibility = ViewStates.Invisible;
                    });
                }


                // This row becomes currentRadioItem, the media and playlist selections are
                // cleared, and the playlist is stopped before the station request is sent.
                me.currentRadioItem = this;
                me.currentMediaItem = null;
                me.playlist.currentMediaItem = null;
                me.ucPlaylist.StopPlaylist();

                // Stays true until SetItemInformations or TimerTick clears it, or until the
                // incomplete-data branch below resets it at once.
                isLoading = true;
                me.SetDefaultImages();
                me.activity.RunOnUiThread(() =>
                {
                    pbProgress.Visibility = ViewStates.Visible;
                });


                if (vti != null)
                {
                    // A station request needs URL, Name and MIME. If any of them is null, loading
                    // is undone at once and neither a request nor a watchdog is started.
                    if (vti.URL != null && vti.Name != null && vti.MIME != null)
                    {
                        WriteInLogFile("ucIntRaIt :\t\t", "OnToEvItSe_0 :\t\t" + vti.URL + "  /  " + vti.Name);


                        // A URL on the ta2 vTuner host is rewritten to the ta host before it is
                        // sent. The rewrite is stored back into vti.URL, and the second log line
                        // records the result.
                        if (vti.URL.Contains("http://ta2.vtuner.com"))
                        {
                            vti.URL = vti.URL.Replace("http://ta2.vtuner.com", "http://ta.vtuner.com");
                        }


                        WriteInLogFile("ucIntRaIt :\t\t", "OnToEvItSe_1 :\t\t" + vti.URL + "  /  " + vti.Name);
                        // The stream is requested directly from the network API with the item's
                        // name, the MIME type from vti.MimeType() and the source label "IRADIO".
                        TELLAVEL.TA_Net_API.net_api.SendURL(vti.URL, 0, vti.Name, vti.MimeType(), "IRADIO");
                        
                        me.currentFocus = MainEngine.FOCUS_IR;
                        // A 25 000 ms watchdog. If no item information has arrived by then,
                        // TimerTick clears the now-playing display. A new timer is created on each
                        // tap; the previous one is disposed, so it cannot fire for this tap.
                        if (loadTimer != null)
                            loadTimer.Dispose();
                        loadTimer = new System.Timers.Timer();
                        loadTimer.Elapsed += TimerTick;
                        loadTimer.Interval = 25000;
                        loadTimer.Start();
                    }
                    else
                    {
                        // Only the spinner shown above is hidden. The previous row's marker and
                        // the stopped playlist stay as they were set above.
                        isLoading = false;

                        pbProgress.Visibility = ViewStates.Invisible;

                    }



                }


            }




        }

        /// <summary>
        /// Click auf den Button löschen
        /// </summary>
        void HandleStationDelActionClick(object sender, EventArgs e)
        {
            // Dismisses the action dialog, passes the item's Bookmark string to
            // vtBrowser.Bookmark, then clears the adapter and calls Reload so the list is filled
            // again by the browser.
            MainEngine me = MainEngine.Instance;

            // The click arrives on the UI thread, so this dismissal runs immediately, before the
            // bookmark call.
            me.activity.RunOnUiThread(() =>
            {
                alertdialog.Dismiss();

            });
            if (vti != null && vti.Bookmark != null)
            {

                me.vtBrowser.Bookmark(vti.Bookmark);

                me.ucInternetRadio.adapter.Clear();

                me.vtBrowser.Reload();
            }
        }

        /// <summary>
        /// Click auf den Button hinzufügen
        /// </summary>
        void HandleStationAddActionClick(object sender, EventArgs e)
        {
            // Works like the remove handler but leaves the list as it is. A failure in the
            // Bookmark call is logged instead of propagating.
            MainEngine me = MainEngine.Instance;

            me.activity.RunOnUiThread(() =>
            {
                alertdialog.Dismiss();

            });


            try
            {
                if (vti != null && vti.Bookmark != null)
                {

                    me.vtBrowser.Bookmark(vti.Bookmark);

                }

            }
            catch (Exception ex)
            {
                WriteInLogFile("ucSCLIt :\t\t", "OnTouchEvent__ : " + ex.ToString());
            }
        }

        /// <summary>
        /// HandleLongClick der Auswahl Listen
        /// </summary>
        void HandleLongClick()
        {
            // Builds and shows one of two dialogs for vti. A Station gets a single action row
            // whose label and handler depend on its Bookmark string. Every other type gets the
            // info dialog, whose rows appear only when the matching URL or text is present. It
            // runs on the UI thread, from imgLook's click or posted by the long-press worker.
            MainEngine me = MainEngine.Instance;

            if (vti.ItemType == "Station")
            {

                LayoutInflater li = (LayoutInflater)me.context.GetSystemService(Context.LayoutInflaterService);
                View info = (RelativeLayout)li.Inflate(Resource.Layout.uc_action_buttons, null);
                ((TextView)info.FindViewById(Resource.Id.lbText)).Text = MainActivity.AktionsString;
                TextView tvAction = (TextView)info.FindViewById(Resource.Id.tvAction);
                RelativeLayout action = (RelativeLayout)info.FindViewById(Resource.Id.relAction);

                // "RemoveFavs" is tested before "AddFav", so a bookmark containing both becomes a
                // remove action. With no bookmark, the action row keeps the text from the layout
                // and gets no click handler.
                if (vti.Bookmark != null)
                {
                    if (vti.Bookmark.Contains("RemoveFavs"))
                    {
                        tvAction.Text = MainActivity.RemoveFavString;
                        action.Click += HandleStationDelActionClick;
                    }
                    else if (vti.Bookmark.Contains("AddFav"))
                    {
                        tvAction.Text = MainActivity.AddFavString;
                        action.Click += HandleStationAddActionClick;
                    }
                    else
                    {
                        tvAction.Text = MainActivity.NoActionsString;
                    }
                }
                ((RelativeLayout)info.FindViewById(Resource.Id.relSettings)).Visibility = ViewStates.Gone;

                // The dialog is created and shown on the UI thread, and ad and alertdialog keep it
                // so the action handlers can dismiss it.
                me.activity.RunOnUiThread(() =>
                {

                    ad = new AlertDialog.Builder(me.activity);
                    alertdialog = ad.Create();
                    alertdialog.SetView(info);
                    alertdialog.Show();

                });
            }
            else
            {

                // Saves the browser's current listing before any dialog action runs. The playlist
                // handlers set SetBacktoOldItem alongside this saved item.
                me.tuneinBrowser.old_item = me.tuneinBrowser.CurItem;

                LayoutInflater li = (LayoutInflater)me.context.GetSystemService(Context.LayoutInflaterService);
                View info = (LinearLayout)li.Inflate(Resource.Layout.ucinbfo_info, null);
                TextView tvInfo = (TextView)info.FindViewById(Resource.Id.tvInfo);
                TextView tvDel = (TextView)info.FindViewById(Resource.Id.tvDel);
                TextView tvAdd = (TextView)info.FindViewById(Resource.Id.tvAdd);
                TextView tvDelPl = (TextView)info.FindViewById(Resource.Id.tvDelPl);
                TextView tvAddPl = (TextView)info.FindViewById(Resource.Id.tvAddPl);
                TextView tvAlbum = (TextView)info.FindViewById(Resource.Id.tvAlbum);
                TextView tvInterpret = (TextView)info.FindViewById(Resource.Id.tvInterpret);

                LinearLayout linDel = (LinearLayout)info.FindViewById(Resource.Id.linDel);
                LinearLayout linAdd = (LinearLayout)info.FindViewById(Resource.Id.linAdd);
                LinearLayout linDelPl = (LinearLayout)info.FindViewById(Resource.Id.linDelPl);
                LinearLayout linAddPl = (LinearLayout)info.FindViewById(Resource.Id.linAddPl);
                LinearLayout linAlbum = (LinearLayout)info.FindViewById(Resource.Id.linAlbum);
                LinearLayout linInterpret = (LinearLayout)info.FindViewById(Resource.Id.linInterpret);

                /// Alle Elemente Initialisieren
                tvInfo.Visibility = ViewStates.Gone;
                linDel.Visibility = ViewStates.Gone;
                linAdd.Visibility = ViewStates.Gone;
                linDelPl.Visibility = ViewStates.Gone;
                linAddPl.Visibility = ViewStates.Gone;
                linAlbum.Visibility = ViewStates.Gone;
                linInterpret.Visibility = ViewStates.Gone;


                // tvInfo collects one line per field that is present, each followed by the \n\r
                // pair, and it stays hidden if no field adds a line.
                tvInfo.Text = "";

                // The dialog rows run their handlers later, and those handlers read this captured
                // item, not vti.
                long_click_item = vti;
                // Track and NoStream show every action the item carries plus full metadata, and
                // the branches below show smaller sets. A type in no branch, such as Dir, gets a
                // dialog with its title and no visible rows. Handlers are attached to the freshly
                // inflated view, so each row has exactly one handler per dialog.
                if (vti.ItemType == "Track" || vti.ItemType == "NoStream")
                {

                    if (vti.ActionDelURL != null && vti.ActionDelURL != "")
                    {
                        tvDel.Text = vti.ActionDelString;
                        linDel.Visibility = ViewStates.Visible;
                        linDel.Click += HandleFavDelTextClick;
                    }
                    if (vti.ActionAddURL != null && vti.ActionAddURL != "")
                    {
                        tvAdd.Text = vti.ActionAddString;
                        linAdd.Visibility = ViewStates.Visible;
                        linAdd.Click += HandleFavTextClick;
                    }
                    if (vti.ActionPLDelURL != null && vti.ActionPLDelURL != "")
                    {
                        tvDelPl.Text = vti.ActionPLDelString;
                        linDelPl.Visibility = ViewStates.Visible;
                        linDelPl.Click += HandlePlayListDelTextClick;
                    }
                    if (vti.ActionPLAddURL != null && vti.ActionPLAddURL != "")
                    {
                        tvAddPl.Text = vti.ActionPLAddString;
                        linAddPl.Visibility = ViewStates.Visible;
                        linAddPl.Click += HandlePlayListAddTextClick;
                    }
                    if (vti.AlbumURL != null && vti.AlbumURL != "")
                    {
                        tvAlbum.Text = MainActivity.ShowAlbum;
                        linAlbum.Visibility = ViewStates.Visible;
                        linAlbum.Click += HandleAlbumTextClick;
                    }
                    if (vti.InterpretURL != null && vti.InterpretURL != "")
                    {
                        tvInterpret.Text = MainActivity.ShowArtist;
                        linInterpret.Visibility = ViewStates.Visible;
                        linInterpret.Click += HandleInterpretTextClick;
                    }
                    if (vti.Name != null && vti.Name != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.Name + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    if (vti.Interpret != null && vti.Interpret != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.Interpret + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    if (vti.Album != null && vti.Album != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.Album + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    if (vti.Duration != null && vti.Duration != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.Duration + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    if (vti.ItemsCount != null && vti.ItemsCount != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.ItemsCount + "  items\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    if (vti.MIME != null && vti.MIME != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.MIME + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    // Bandwidth is skipped when its text already appears among the collected
                    // lines. Example: bandwidth "128" with a name containing "128" adds no
                    // separate bandwidth line.
                    if (vti.StationBandWidth != null && vti.StationBandWidth != ""  && tvInfo.Text.Contains(vti.StationBandWidth) == false)
                    {
                        tvInfo.Text = tvInfo.Text + vti.StationBandWidth + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    if (vti.StationDesc != null && vti.StationDesc != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.StationDesc + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }


                }
                else if (vti.ItemType == "playlist")
                {
                    // Playlists offer only the two favourite actions, and their info lists name,
                    // item count and description.
                    if (vti.ActionDelURL != null && vti.ActionDelURL != "")
                    {
                        tvDel.Text = vti.ActionDelString;
                        linDel.Visibility = ViewStates.Visible;
                        linDel.Click += HandleFavDelTextClick;
                    }
                    if (vti.ActionAddURL != null && vti.ActionAddURL != "")
                    {
                        tvAdd.Text = vti.ActionAddString;
                        linAdd.Visibility = ViewStates.Visible;
                        linAdd.Click += HandleFavTextClick;
                    }
                    if (vti.Name != null && vti.Name != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.Name + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    if (vti.ItemsCount != null && vti.ItemsCount != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.ItemsCount + "  items\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    if (vti.StationDesc != null && vti.StationDesc != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.StationDesc + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                }
                else if (vti.ItemType == "Album")
                {
                    // Albums add the playlist actions and the artist link but no album link, and
                    // their info holds the release and description.
                    if (vti.ActionDelURL != null && vti.ActionDelURL != "")
                    {
                        tvDel.Text = vti.ActionDelString;
                        linDel.Visibility = ViewStates.Visible;
                        linDel.Click += HandleFavDelTextClick;
                    }
                    if (vti.ActionAddURL != null && vti.ActionAddURL != "")
                    {
                        tvAdd.Text = vti.ActionAddString;
                        linAdd.Visibility = ViewStates.Visible;
                        linAdd.Click += HandleFavTextClick;
                    }
                    if (vti.ActionPLDelURL != null && vti.ActionPLDelURL != "")
                    {
                        tvDelPl.Text = vti.ActionPLDelString;
                        linDelPl.Visibility = ViewStates.Visible;
                        linDelPl.Click += HandlePlayListDelTextClick;
                    }
                    if (vti.ActionPLAddURL != null && vti.ActionPLAddURL != "")
                    {
                        tvAddPl.Text = vti.ActionPLAddString;
                        linAddPl.Visibility = ViewStates.Visible;
                        linAddPl.Click += HandlePlayListAddTextClick;
                    }
                    if (vti.InterpretURL != null && vti.InterpretURL != "")
                    {
                        tvInterpret.Text = MainActivity.ShowArtist;
                        linInterpret.Visibility = ViewStates.Visible;
                        linInterpret.Click += HandleInterpretTextClick;
                    }
                    if (vti.Released != null && vti.Released != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.Released + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    if (vti.StationDesc != null && vti.StationDesc != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.StationDesc + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }

                }
                else if (vti.ItemType == "Artist")
                {
                    // Artists get the same action and link rows as Track, but their info holds
                    // only the description.
                    if (vti.ActionDelURL != null && vti.ActionDelURL != "")
                    {
                        tvDel.Text = vti.ActionDelString;
                        linDel.Visibility = ViewStates.Visible;
                        linDel.Click += HandleFavDelTextClick;
                    }
                    if (vti.ActionAddURL != null && vti.ActionAddURL != "")
                    {
                        tvAdd.Text = vti.ActionAddString;
                        linAdd.Visibility = ViewStates.Visible;
                        linAdd.Click += HandleFavTextClick;
                    }
                    if (vti.ActionPLDelURL != null && vti.ActionPLDelURL != "")
                    {
                        tvDelPl.Text = vti.ActionPLDelString;
                        linDelPl.Visibility = ViewStates.Visible;
                        linDelPl.Click += HandlePlayListDelTextClick;
                    }
                    if (vti.ActionPLAddURL != null && vti.ActionPLAddURL != "")
                    {
                        tvAddPl.Text = vti.ActionPLAddString;
                        linAddPl.Visibility = ViewStates.Visible;
                        linAddPl.Click += HandlePlayListAddTextClick;
                    }
                    if (vti.AlbumURL != null && vti.AlbumURL != "")
                    {
                        tvAlbum.Text = MainActivity.ShowAlbum;
                        linAlbum.Visibility = ViewStates.Visible;
                        linAlbum.Click += HandleAlbumTextClick;
                    }
                    if (vti.InterpretURL != null && vti.InterpretURL != "")
                    {
                        tvInterpret.Text = MainActivity.ShowArtist;
                        linInterpret.Visibility = ViewStates.Visible;
                        linInterpret.Click += HandleInterpretTextClick;
                    }
                    if (vti.StationDesc != null && vti.StationDesc != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.StationDesc + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }

                }
                else if (vti.ItemType == "Radio" || vti.ItemType == "Stream" || vti.ItemType == "Feed")
                {

                    // Radio, Stream and Feed show the four actions without album or artist links,
                    // and their info lists name, slogan and description.
                    if (vti.ActionDelURL != null && vti.ActionDelURL != "")
                    {
                        tvDel.Text = vti.ActionDelString;
                        linDel.Visibility = ViewStates.Visible;
                        linDel.Click += HandleFavDelTextClick;
                    }
                    if (vti.ActionAddURL != null && vti.ActionAddURL != "")
                    {
                        tvAdd.Text = vti.ActionAddString;
                        linAdd.Visibility = ViewStates.Visible;
                        linAdd.Click += HandleFavTextClick;
                    }
                    if (vti.ActionPLDelURL != null && vti.ActionPLDelURL != "")
                    {
                        tvDelPl.Text = vti.ActionPLDelString;
                        linDelPl.Visibility = ViewStates.Visible;
                        linDelPl.Click += HandlePlayListDelTextClick;
                    }
                    if (vti.ActionPLAddURL != null && vti.ActionPLAddURL != "")
                    {
                        tvAddPl.Text = vti.ActionPLAddString;
                        linAddPl.Visibility = ViewStates.Visible;
                        linAddPl.Click += HandlePlayListAddTextClick;
                    }
                    if (vti.Name != null && vti.Name != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.Name + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    if (vti.Slogan != null && vti.Slogan != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.Slogan + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }
                    if (vti.StationDesc != null && vti.StationDesc != "")
                    {
                        tvInfo.Text = tvInfo.Text + vti.StationDesc + "\n\r";
                        tvInfo.Visibility = ViewStates.Visible;
                    }

                }


                // As in the station branch, the new dialog replaces the one held in alertdialog,
                // and it carries the InfoAndAction title.
                me.activity.RunOnUiThread(() =>
                {

                    ad = new AlertDialog.Builder(me.activity);
                    alertdialog = ad.Create();
                    alertdialog.SetView(info);
                    alertdialog.SetTitle(MainActivity.InfoAndAction);
                    alertdialog.Show();


                });
            }









        }

        /// <summary>
        /// Opens the artist listing of long_click_item. A new Dir item with the artist URL as BURL
        /// goes to TunInBrowse with false as its second argument, where HandleClick passes true. If
        /// no item was captured, only the dialog is dismissed.
        /// </summary>
        void HandleInterpretTextClick(object sender, EventArgs e)
        {
            MainEngine me = MainEngine.Instance;

            me.activity.RunOnUiThread(() =>
            {
                alertdialog.Dismiss();

                
            });

            VTunerItem vti = new VTunerItem();
            if (long_click_item != null)
            {
                me.ucInternetRadio.SetLabelTitle(MainActivity.ShowArtist);

                vti.ItemType = "Dir";
                vti.Name = "Interpret : " + long_click_item.Name;
                vti.BURL = long_click_item.InterpretURL;
                me.tuneinBrowser.TunInBrowse(vti, false,16);
                me.tuneinBrowser.SetRaspCounter();


            }
        }

        /// <summary>
        /// The title is the album name when it is known and the generic ShowAlbum text otherwise.
        /// The browse works like the artist link, but uses AlbumURL.
        /// </summary>
        void HandleAlbumTextClick(object sender, EventArgs e)
        {
            MainEngine me = MainEngine.Instance;

            me.activity.RunOnUiThread(() =>
            {
                alertdialog.Dismiss();
            });
            VTunerItem vti = new VTunerItem();
            if (long_click_item != null)
            {
                if (long_click_item.Album != null && long_click_item.Album != "")
                {
                    me.ucInternetRadio.SetLabelTitle(long_click_item.Album);
                }
                else
                {
                    me.ucInternetRadio.SetLabelTitle(MainActivity.ShowAlbum);
                }

                vti.ItemType = "Dir";
                vti.Name = "Album : " + long_click_item.Name;
                vti.BURL = long_click_item.AlbumURL;
                me.tuneinBrowser.TunInBrowse(vti, false,17);
                me.tuneinBrowser.SetRaspCounter();

            }

        }

        /// <summary>
        /// Sets SetBacktoOldItem before dismissing, pairing with the old_item saved when the dialog
        /// opened. The Action item is browsed only for a non-empty ActionPLDelURL, which the dialog
        /// already required before showing this row.
        /// </summary>
        void HandlePlayListDelTextClick(object sender, EventArgs e)
        {
            MainEngine me = MainEngine.Instance;

            me.tuneinBrowser.SetBacktoOldItem = true;

            me.activity.RunOnUiThread(() =>
            {
                alertdialog.Dismiss();


            });
            VTunerItem vti = new VTunerItem();
            if (long_click_item != null)
            {

                vti.ItemType = "Action";
                if (long_click_item.ActionPLDelURL != null && long_click_item.ActionPLDelURL != "")
                {
                    vti.BURL = long_click_item.ActionPLDelURL;
                    me.tuneinBrowser.TunInBrowse(vti, false,18);
                    me.tuneinBrowser.SetRaspCounter();

                }


            }


        }

        /// <summary>
        /// Same flow as the playlist removal, but it uses ActionPLAddURL.
        /// </summary>
        void HandlePlayListAddTextClick(object sender, EventArgs e)
        {
            MainEngine me = MainEngine.Instance;

            me.tuneinBrowser.SetBacktoOldItem = true;

            me.activity.RunOnUiThread(() =>
            {
                alertdialog.Dismiss();

            });
            VTunerItem vti = new VTunerItem();
            if (long_click_item != null)
            {

                vti.ItemType = "Action";
                if (long_click_item.ActionPLAddURL != null && long_click_item.ActionPLAddURL != "")
                {
                    vti.BURL = long_click_item.ActionPLAddURL;
                    me.tuneinBrowser.TunInBrowse(vti, false,19);
                    me.tuneinBrowser.SetRaspCounter();

                }


            }

        }

        /// <summary>
        /// The Action item is browsed whenever an item was captured, and the URL check only decides
        /// whether BURL is filled. The dialog shows this row only for a non-empty ActionDelURL.
        /// Unlike the playlist handlers, SetBacktoOldItem is not set here.
        /// </summary>
        void HandleFavDelTextClick(object sender, EventArgs e)
        {
            MainEngine me = MainEngine.Instance;

            me.activity.RunOnUiThread(() =>
            {
                alertdialog.Dismiss();

            });
            VTunerItem vti = new VTunerItem();
            if (long_click_item != null)
            {

                vti.ItemType = "Action";
                if (long_click_item.ActionDelURL != null && long_click_item.ActionDelURL != "")
                {
                    vti.BURL = long_click_item.ActionDelURL;
                }
                me.tuneinBrowser.TunInBrowse(vti, false,20);
                me.tuneinBrowser.SetRaspCounter();


            }

        }

        /// <summary>
        /// Mirrors the favourite removal, but uses ActionAddURL.
        /// </summary>
        void HandleFavTextClick(object sender, EventArgs e)
        {
            MainEngine me = MainEngine.Instance;

            me.activity.RunOnUiThread(() =>
            {
                alertdialog.Dismiss();

            });
            VTunerItem vti = new VTunerItem();
            if (long_click_item != null)
            {

                vti.ItemType = "Action";
                if (long_click_item.ActionAddURL != null && long_click_item.ActionAddURL != "")
                {
                    vti.BURL = long_click_item.ActionAddURL;
                }
                me.tuneinBrowser.TunInBrowse(vti, false,21);
                me.tuneinBrowser.SetRaspCounter();

            }


        }

        /// <summary>
        /// Initialisiert das angeklickte Element
        /// </summary>
        /// <param name="item">Clicked Item</param>
        /// <param name="_position">Aktuelle Position</param>
        public void InitElement(VTunerItem item, int _position)
        {
            // Binds item to the row. Both paths store vti and position, hide the spinner and set
            // the play marker from vti.IsPlaying. They differ in how the labels, the info icon and
            // the cover art are chosen. An exception is logged and leaves the row partly filled.
            MainEngine me = MainEngine.Instance;
            if (me.VTunerEnable)
            {
                try
                {
                    bool iswebfm = item.Name == "Web FM";
                    vti = item;
                    position = _position;
                    pbProgress.Visibility = ViewStates.Invisible;

                    lbTitle.Text = item.Name;
                    lbTitle.Selected = false;

                    lbInterpret.Text = "";


                    // Dir and ShowOnDemand rows get no format line and no info icon. Other types
                    // show format and bandwidth. Example: StationFormat "MP3" with bandwidth "128"
                    // gives "MP3  /  128 kbps", bandwidth alone gives "128 kbps", and format alone
                    // gives "MP3".
                    if (vti.ItemType != "Dir" && vti.ItemType != "ShowOnDemand")
                    {
                        if (vti.StationFormat != null)
                        {
                            lbInterpret.Text = vti.StationFormat;
                        }

                        if (vti.StationBandWidth != "" && vti.StationBandWidth != null)
                        {
                            if (vti.StationFormat != null)
                            {
                                lbInterpret.Text = vti.StationFormat + "  /  " + vti.StationBandWidth + " kbps";
                            }
                            else
                            {
                                lbInterpret.Text = vti.StationBandWidth + " kbps";
                            }
                        }

                        // In this mode the info icon depends only on a non-empty Bookmark, the
                        // string that HandleLongClick's Station branch turns into its action.
                        if (imgLook != null)
                        {
                            if (vti.Bookmark != null && vti.Bookmark != "")
                            {
                                imgLook.Visibility = ViewStates.Visible;
                            }
                            else
                            {
                                imgLook.Visibility = ViewStates.Gone;
                            }
                        }
                    }
                    else
                    {
                        if (imgLook != null)
                            imgLook.Visibility = ViewStates.Gone;

                    }



                    lbInterpret.Selected = true;

                    // In this mode the marker keeps whatever image the view already has; only the
                    // other path picks an image by transport state.
                    if (vti.IsPlaying)
                    {
                        imgPlay.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        imgPlay.Visibility = ViewStates.Gone;
                    }

                    // Copied into the item so that HandleClick can record it with the history
                    // entry.
                    vti.position = position;

                    // A remote logo loads only when the cover art setting is on and a logo URL
                    // exists. Otherwise the vtuner_icon resource is shown.
                    if (MainActivity.SettingsCoverArt)
                    {
                        if (vti.Logo != null && vti.Logo != "")
                        {
                            imgCover.SetUrlDrawableSmall(vti.Logo);
                        }
                        else
                        {
                            imgCover.SetImageResource(Resource.Drawable.vtuner_icon);
                        }
                    }
                    else
                    {
                        imgCover.SetImageResource(Resource.Drawable.vtuner_icon);
                    }
                }
                catch (Exception e)
                {
                    // Logs the exception together with the URL and position of the item being
                    // bound.
                    WriteInLogFile("ucIntRaIt :\t\t", "InitElement :\t\t" + e.ToString());
                    WriteInLogFile("ucIntRaIt :\t\t", "InitElement :\t\t" + item.URL);
                    WriteInLogFile("ucIntRaIt :\t\t", "InitElement :\t\t" + position);


                }
            }
            else
            {
                try
                {
                    vti = item;
                    position = _position;



                    // The not-available badge and the edit icon are hidden on every bind. Only the
                    // NoContent, NoStream and CommingSoon cases show the badge again, and nothing
                    // here shows the edit icon.
                    pbProgress.Visibility = ViewStates.Invisible;
                    imgNotAvailable.Visibility = ViewStates.Gone;
                    imgEdit.Visibility = ViewStates.Gone;

                    // The icon appears when the info dialog would offer something beyond plain
                    // metadata: an action URL, an album or artist link, or a description. Name,
                    // album and duration alone do not show it.
                    if (imgLook != null)
                    {
                        if ((item.ActionAddURL != null && item.ActionAddURL != "") ||
                              (item.ActionDelURL != null && item.ActionDelURL != "") ||
                              (item.ActionPLAddURL != null && item.ActionPLAddURL != "") ||
                              (item.ActionPLDelURL != null && item.ActionPLDelURL != "") ||
                              (item.AlbumURL != null && item.AlbumURL != "") ||
                              (item.InterpretURL != null && item.InterpretURL != "") ||
                              (item.StationDesc != null && item.StationDesc != ""))
                        {
                            imgLook.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            imgLook.Visibility = ViewStates.Gone;
                        }
                    }

                    // The marker mirrors the engine's transport state, checked in the order play,
                    // pause, fast forward, rewind, stop. Play shows the shuffle image when the
                    // playlist shuffles. With none of the flags set, the marker keeps its previous
                    // image.
                    if (vti.IsPlaying)
                    {
                        imgPlay.Visibility = ViewStates.Visible;
                        if (me.isPlay)
                        {
                            if (me.playlist.isShuffle)
                            {
                                imgPlay.SetImageResource(Resource.Drawable.random_r);
                            }
                            else
                            {
                                imgPlay.SetImageResource(Resource.Drawable.play_r);
                            }
                        }
                        else if (me.isPause)
                        {
                            imgPlay.SetImageResource(Resource.Drawable.pause_r);
                        }
                        else if (me.isFF)
                        {
                            imgPlay.SetImageResource(Resource.Drawable.ff_r);
                        }
                        else if (me.isFR)
                        {
                            imgPlay.SetImageResource(Resource.Drawable.fr_r);
                        }
                        else if (me.isStop)
                        {
                            imgPlay.SetImageResource(Resource.Drawable.stop1_r );
                        }
                    }
                    else
                    {
                        imgPlay.Visibility = ViewStates.Gone;
                    }

                    // Pages hold 25 entries, so nextPageStart is the index where the page after the current
                    // one starts. With CurrentPage 2, nextPageStart = 50.
                    int nextPageStart = item.CurrentPage * 25;

                    // A row with a PageURL is a page marker. When the listing has more than 25
                    // tracks and the row is the "---" placeholder, its page is queued once,
                    // provided it is neither loaded nor already queued. GetCurrentPassword is
                    // called only if IsLoadPage is false.
                    if (item.PageURL != null)
                    {
                        if (item.TotalTracks > 25 && item.Name == "---" && !me.tuneinBrowser.LoadedPages.Contains(item.PageURL) && !me.tuneinBrowser.LoadPages.Contains(item.PageURL))
                        {
                            me.tuneinBrowser.LoadPages.Add(item.PageURL);

                            if (!me.tuneinBrowser.IsLoadPage)
                            {
                                me.tuneinBrowser.GetCurrentPassword(19);
                            }

                        }
                    }
                    else if (item.CurrentPage < item.MaxPage && (item.TrackPosition >= nextPageStart - 7 && item.TrackPosition < item.TotalTracks) && !me.tuneinBrowser.LoadedPages.Contains(item.NextPageUrl))
                    {
                        // A row without a PageURL requests the following page when it is bound
                        // within 7 entries of the current page's end. Example: CurrentPage 2 of
                        // MaxPage 4 with TotalTracks 90 gives nextPageStart 50, so TrackPosition
                        // 43 to 89 qualifies unless NextPageUrl is already in LoadedPages.
                        IsSetPage = false;
                        if (!me.tuneinBrowser.LoadPages.Contains(item.PageURL))
                        {
                            // Every qualifying row repeats the check, and this LoadPages test
                            // limits the queue to one entry. Unlike the placeholder path, this
                            // path also sets tunein_pagination_request.
                            me.tuneinBrowser.LoadPages.Add(item.PageURL);
                            me.tuneinBrowser.tunein_pagination_request = true;
                            if (!me.tuneinBrowser.IsLoadPage)
                            {
                                me.tuneinBrowser.GetCurrentPassword(20);
                            }

                        }
                    }
                    // Reset on each bind so that gray left by an earlier NoContent binding of this
                    // row does not remain.
                    lbTitle.SetTextColor(Color.Black);

                    switch (item.ItemType)
                        													
                    {
                        // Placeholder and ProgramTrack return from the switch, so they skip the
                        // cover logic and the label deselection after it and set their icon here
                        // instead.
                        case "Placeholder":
                            lbTitle.Text = item.Name;
                            lbInterpret.Text = "";
                            imgCover.SetImageResource(Resource.Drawable.radio_icon1);
                            return;
                        case "ProgramTrack":
                            lbTitle.Text = "(flow)";
                            lbInterpret.Text = "";
                            imgCover.SetImageResource(Resource.Drawable.radio_icon1);
                            imgLook.Visibility = ViewStates.Gone;
                            return;
                        // The second line is the artist, then four spaces and the release when one
                        // is present. Example: "Band    2001".
                        case "Album":  
                            lbTitle.Text = item.Name;
                            lbInterpret.Text = item.Interpret;
                            if(item.Released != null && item.Released != "")
                            {
                                lbInterpret.Text = item.Interpret + "    " + item.Released;
                            }
                            break;
                        case "Artist":  
                            lbTitle.Text = item.Name;
                            lbInterpret.Text = item.Interpret;
                            if(item.Released != null && item.Released != "")
                            {
                                lbInterpret.Text = item.Interpret + "    " + item.Released;
                            }
                            break;

                        case "Sort":   
                            lbTitle.Text = item.Name;
                            lbInterpret.Text = " ";
                            break;
                        case "Certification":   
                            lbTitle.Text = item.Name;
                            lbInterpret.Text = "only for certification ";
                            break;
                        
                        // A null ItemsCount concatenates as empty and gives just "  items".
                        case "playlist":   
                            lbTitle.Text = item.Name;
                            lbInterpret.Text = item.ItemsCount + "  items";
                            break;

                        // NoContent and NoStream both show the NoStream text and the not-available
                        // badge, but only NoContent grays the title. The combined title needs both
                        // Interpret and Album to be non-null.
                        case "NoContent":
                            if (item.Interpret != null && item.Album != null)
                            {
                                lbTitle.SetTextColor(Color.DarkGray);
                                lbTitle.Text = item.Name + "  /  " + item.Interpret + "  /  " + item.Album;
                            }
                            else
                            {
                                lbTitle.SetTextColor(Color.DarkGray);
                                lbTitle.Text = item.Name;
                            }
                            lbInterpret.Text = MainActivity.NoStream;
                            imgNotAvailable.Visibility = ViewStates.Visible;
                            break;
                        case "NoStream":
                            if (item.Interpret != null && item.Album != null)
                            {
                                lbTitle.Text = item.Name + "  /  " + item.Interpret + "  /  " + item.Album;
                            }
                            else
                            {
                                lbTitle.Text = item.Name;
                            }
                            lbInterpret.Text = MainActivity.NoStream;
                            imgNotAvailable.Visibility = ViewStates.Visible;
                            break;

                        case "ProgramDir":  
                            lbTitle.Text = item.Name;
                            lbInterpret.Text = "(flow)";
                            break;

                        case "CommingSoon":  
                            lbTitle.Text = item.Name;
                            lbInterpret.Text = MainActivity.ComingSoon;
                            imgNotAvailable.Visibility = ViewStates.Visible;
                            break;
                        
                        // With TunInBrowser.IsQobuz, the title is the bare name and artist and
                        // album move to the second line. Otherwise the title joins name, artist
                        // and album, and the second line shows format, bandwidth and duration.
                        // Example: "AAC", "320" and "3:45" give "AAC  /  320   3:45", with no kbps
                        // suffix, unlike the vTuner path.
                        case "Stream":
                            if (item.Interpret != null && item.Album != null)
                            {
                                if (TunInBrowser.IsQobuz)
                                {
                                    lbTitle.Text = item.Name;
                                }
                                else
                                {
                                    lbTitle.Text = item.Name + "  /  " + item.Interpret + "  /  " + item.Album;
                                }
                            }
                            else
                            {
                                lbTitle.Text = item.Name;
                            }



                            if (TunInBrowser.IsQobuz)
                            {
                                if (item.Interpret != null && item.Album != null)
                                {
                                    lbInterpret.Text = item.Interpret + "  /  " + item.Album;
                                }
                                else if (item.Interpret != null)
                                {
                                    lbInterpret.Text = item.Interpret;
                                }
                                else
                                {
                                    lbInterpret.Text = "";
                                }
                            }
                            else
                            {

                                if (vti.StationFormat != null)
                                {
                                    lbInterpret.Text = vti.StationFormat;
                                }

                                if (vti.StationBandWidth != null && vti.StationBandWidth != "")
                                {
                                    if (vti.StationFormat != null)
                                    {
                                        lbInterpret.Text = vti.StationFormat + "  /  " + vti.StationBandWidth;
                                    }
                                    else
                                    {
                                        lbInterpret.Text = vti.StationBandWidth;
                                    }
                                }

                                if (vti.Duration != null && vti.Duration != "")
                                {
                                    lbInterpret.Text = lbInterpret.Text + "   " + vti.Duration;
                                }
                            }
                            break;
                        // Track and ProgramTrackPlayed follow the same label rules as Stream.
                        case "Track":
                        case "ProgramTrackPlayed":
                            if (item.Interpret != null && item.Album != null)
                            {
                                if (TunInBrowser.IsQobuz)
                                {
                                    lbTitle.Text = item.Name;
                                }
                                else
                                {
                                    lbTitle.Text = item.Name + "  /  " + item.Interpret + "  /  " + item.Album;
                                }

                            }
                            else
                            {
                                lbTitle.Text = item.Name;
                            }

                            if (TunInBrowser.IsQobuz)
                            {
                                if (item.Interpret != null && item.Album != null)
                                {
                                    lbInterpret.Text = item.Interpret + "  /  " + item.Album;
                                }
                                else if (item.Interpret != null)
                                {
                                    lbInterpret.Text = item.Interpret;
                                }
                                else
                                {
                                    lbInterpret.Text = "";
                                }
                            }
                            else
                            {

                                if (vti.StationFormat != null)
                                {
                                    lbInterpret.Text = vti.StationFormat;
                                }

                                if (vti.StationBandWidth != null && vti.StationBandWidth != "")
                                {
                                    if (vti.StationFormat != null)
                                    {
                                        lbInterpret.Text = vti.StationFormat + "  /  " + vti.StationBandWidth;
                                    }
                                    else
                                    {
                                        lbInterpret.Text = vti.StationBandWidth;
                                    }
                                }

                                if (vti.Duration != null && vti.Duration != "")
                                {
                                    lbInterpret.Text = lbInterpret.Text + "   " + vti.Duration;
                                }
                            }
                            break;

                        // Any other type, Dir for example, shows only its name.
                        default:
                            lbTitle.Text = item.Name;
                            lbInterpret.Text = "";
                            break;
                    }


                    vti.position = position;

                    // With cover art on and a non-null Logo, an empty Logo falls back to an icon
                    // chosen by type. With cover art off or a null Logo, the fallback also covers
                    // NoStream and the sort icons, and SortSel gets its active icon only in this
                    // second case.
                    if (MainActivity.SettingsCoverArt && vti.Logo != null)
                    {
                        if (vti.Logo != "")
                        {
                            imgCover.SetUrlDrawableSmall(vti.Logo);
                        }
                        else if (vti.ItemType == "Stream" || vti.ItemType == "Track")
                        {
                            imgCover.SetImageResource(Resource.Drawable.radio_icon1);
                        }
                        else if (item.ItemType == "Placeholder")
                        {
                            imgCover.SetImageResource(Resource.Drawable.placeholder);
                        }
                        else
                        {
                            imgCover.SetImageResource(Resource.Drawable.vtuner_icon);
                        }
                    }
                    else
                    {
                        if (vti.ItemType == "Stream" || vti.ItemType == "Track" || vti.ItemType == "NoStream")
                        {
                            imgCover.SetImageResource(Resource.Drawable.radio_icon1);
                        }
                        else if (item.ItemType == "Sort")
                        {
                            imgCover.SetImageResource(Resource.Drawable.A_Z);
                        }
                        else if (item.ItemType == "SortSel")
                        {
                            imgCover.SetImageResource(Resource.Drawable.A_ZActive);
                        }
                        else if (item.ItemType == "Placeholder")
                        {
                            imgCover.SetImageResource(Resource.Drawable.placeholder);
                        }
                        else
                        {
                            imgCover.SetImageResource(Resource.Drawable.vtuner_icon);
                        }
                    }

                    // Both labels are deselected on every bind that reaches this point;
                    // OnTouchEvent selects them again on a tap or a drag.
                    lbTitle.Selected = false;
                    lbInterpret.Selected = false;
                }
                catch (Exception ex)
                {
                    // Only the exception is logged on this path, without the item or position.
                    Linn.UserLog.WriteLine("GetCellExc : " + ex.ToString());
                }
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Implements tap, long press and drag for the row. Returning true claims every gesture
            // that starts on the row, so the row receives the following Move, Up and Cancel events
            // itself.
            MainEngine me = MainEngine.Instance;
            // Masking strips the pointer-index bits, so the multi-pointer forms of an action match
            // the plain values.
            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down: //Wenn das Element gedrückt wird
                    try
                    {
                        // Every Down arms the tap, but the long-press worker below is started only
                        // for Stream, Track, NoStream and Station.
                        TouchDownIsActive = true;
                        StartDownX = e.GetX();
                        this.Pressed = true;

                        if (vti.ItemType == "Stream" || vti.ItemType == "Track" || vti.ItemType == "NoStream" || vti.ItemType == "Station")
                        {
                            
                            // The long press is detected by polling, not by a system callback. A
                            // worker sleeps 1000 ms and opens the info dialog only if
                            // TouchDownIsActive is still set. Up, Cancel or a horizontal drag of
                            // 20 px or more clears the flag first and suppresses it. A worker
                            // whose press was followed by another leaves the flag to the newer one.
                            int down = ++TouchDownCount;
                            ThreadPool.QueueUserWorkItem(o =>
                            {
                                System.Threading.Thread.Sleep(1000);
                                if (down != TouchDownCount)
                                {
                                    return;
                                }
                                if (TouchDownIsActive)
                                {
                                	me.activity.RunOnUiThread(() =>
                                                              {
                                    	HandleLongClick();
                                	});
                                }
                                // The worker clears the flag after its check, so for these four
                                // types an Up after more than 1000 ms never performs a tap,
                                // whether or not the dialog opened. Other types have no worker and
                                // tap at any press length.
                                TouchDownIsActive = false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Linn.UserLog.WriteLine("OnTouchEvent : " + ex.ToString() + "  /  " + (e.Action & MotionEventActions.Mask));
                    }
                    break;
                case MotionEventActions.Move: //Durch scrollen wird ein Touchevent generiert --> Element verliert die Auswahl
                    try
                    {
                        // A Move within 20 px either side of StartDownX keeps the press, and
                        // vertical motion is not measured. Example: down at x 100, a move to 115
                        // keeps it, a move to 125 cancels it. Pressed is cleared on any Move, so
                        // the highlight goes as soon as the finger moves.
                        if (StartDownX > e.GetX() - 20f && StartDownX < e.GetX() + 20f) { }
                        else
                        {

                            // On a pool thread, labels that were selected are deselected, given 50
                            // ms, then selected again, and unselected labels are just selected.
                            // The view changes are posted, because views may only be changed on
                            // the UI thread.
                            ThreadPool.QueueUserWorkItem(o =>
                            {
                                if (lbTitle.Selected || lbInterpret.Selected)
                                {
                                    me.activity.RunOnUiThread(() =>
                                    {
                                        lbTitle.Selected = false;
                                        lbInterpret.Selected = false;
                                    });
                                    Thread.Sleep(50);
                                }
                                me.activity.RunOnUiThread(() =>
                                {
                                    lbTitle.Selected = true;
                                    lbInterpret.Selected = true;
                                });

                            });
                            TouchDownIsActive = false;
                        }
                        this.Pressed = false;
                    }
                    catch (Exception ex)
                    {
                        Linn.UserLog.WriteLine("OnTouchEvent : " + ex.ToString() + "  /  " + (e.Action & MotionEventActions.Mask));
                    }
                    break;
                case MotionEventActions.Up: //Durch loslassen 
                    try
                    {
                        // A tap counts only while the press is still armed: not dragged away, not
                        // cancelled and not taken by the long-press worker.
                        if (TouchDownIsActive)
                        {
                            if (lbTitle.Selected || lbInterpret.Selected)
                            {
                                // This handler already runs on the UI thread, so both posts
                                // execute at once, with the 50 ms Sleep between them.
                                me.activity.RunOnUiThread(() =>
                                {
                                    lbTitle.Selected = false;
                                    lbInterpret.Selected = false;
                                });
                                Thread.Sleep(50);
                            }
                            me.activity.RunOnUiThread(() =>
                            {
                                lbTitle.Selected = true;
                                lbInterpret.Selected = true;
                            });

                            // HandleClick runs before the flag is cleared. It may queue work, but
                            // it returns without waiting for that work.
                            HandleClick();
                            TouchDownIsActive = false;
                        }
                        this.Pressed = false;
                    }
                    catch (Exception ex)
                    {
                        Linn.UserLog.WriteLine("OnTouchEvent : " + ex.ToString() + "  /  " + (e.Action & MotionEventActions.Mask));
                    }
                    break;
                case MotionEventActions.Cancel: //gesten 
                    try
                    {

                        // Cancel arrives when the gesture is taken away from the row, and it
                        // disarms both the tap and the long press.
                        TouchDownIsActive = false;
                        this.Pressed = false;
                    }
                    catch (Exception ex)
                    {
                        Linn.UserLog.WriteLine("OnTouchEvent : " + ex.ToString() + "  /  " + (e.Action & MotionEventActions.Mask));
                    }
                    break;

                default:
                    break;
            }

            return true;
        }
		private void TimerTick(Object sender, EventArgs e)
		{
			// Stops the timer first, because a System.Timers.Timer repeats by default and would
			// otherwise fire every 25 s. The display is blanked only if SetItemInformations has
			// not ended loading in the meantime.
			loadTimer.Stop ();
            if (isLoading)
            {
                ClearInfo();
                isLoading = false;
            }
		}

        /// <summary>
        /// Leert die Informationen
        /// </summary>
        public void ClearInfo()
        {
            // Blanks the now-playing labels with single spaces, resets the sidebar cover and hides
            // this row's spinner inside one posted UI block. coverUrl becomes " " only if it was
            // set.
            WriteInLogFile("ucIntRaIt :\t\t", "ClearInfo");
            MainEngine me = MainEngine.Instance;
            if (me.coverUrl != null)
            {
                me.coverUrl = " ";
            }
            me.activity.RunOnUiThread(() =>
            {
                // If ucInternetRadio or its lbName is null, nothing in this block runs, including
                // the spinner reset.
                if (me.ucInternetRadio != null)
                {
                    if (me.ucInternetRadio.lbName != null)
                    {
                        me.ucInternetRadio.lbName.Text = " ";
                        me.ucInternetRadio.lbMime.Text = " ";
                        me.ucInternetRadio.lbUrl.Text = " ";
                        me.ucInternetRadio.lbDescribtion.Text = " ";

                        if (me.ucSidebarPlayer != null)
                        {
                            me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.default_cover);
                        }
                        pbProgress.Visibility = ViewStates.Invisible;
                    }
                }
            });
        }


        /// <summary>
        /// Aktualisiert Informationen für Airable
        /// </summary>
        public void SetAirableItemInformations()
        {
            // Replaces vti with the next info entry from tuneinBrowser and shows it in the
            // now-playing area. The watchdog is stopped before the lookup, and a null result
            // returns without touching the display or isLoading.
            WriteInLogFile("ucIntRaIt :\t\t", "SetAirableItemInformations");

            MainEngine me = MainEngine.Instance;
            if (loadTimer != null)
                loadTimer.Stop();
			VTunerItem next = me.tuneinBrowser.GetNextInfoSong(0,false);
            if (next == null)
            {
                return;
            }
            vti = next;

            me.activity.RunOnUiThread(() =>
            {
                // The full layout needs Interpret, Album, MIME and Name all non-empty. It then
                // shows name, artist, a centred album and a three-line description of bandwidth,
                // slogan and description. Otherwise the second line shows the bandwidth when
                // present and the MIME when not, and lbUrl stays empty.
                if (vti.Interpret != null && vti.Interpret != "" &&
                vti.Album != null && vti.Album != "" &&
                vti.MIME != null && vti.MIME != "" &&
                vti.Name != null && vti.Name != "")
                {
                    me.ucInternetRadio.lbName.Text = "";
                    me.ucInternetRadio.lbMime.Text = "";
                    me.ucInternetRadio.lbUrl.Text = "";
                    me.ucInternetRadio.lbDescribtion.Text = "";

                    me.ucInternetRadio.lbName.Text = vti.Name;
                    me.ucInternetRadio.lbMime.Text = vti.Interpret;
                    me.ucInternetRadio.lbUrl.Gravity = GravityFlags.CenterHorizontal;
                    me.ucInternetRadio.lbUrl.Text = vti.Album;
                    me.ucInternetRadio.lbDescribtion.Text = vti.StationBandWidth + "\r\n" + vti.Slogan + "\r\n" + vti.StationDesc;
                }
                else
                {
                    me.ucInternetRadio.lbName.Text = "";
                    me.ucInternetRadio.lbMime.Text = "";
                    me.ucInternetRadio.lbUrl.Text = "";
                    me.ucInternetRadio.lbDescribtion.Text = "";

                    me.ucInternetRadio.lbName.Text = vti.Name;
					if (vti.StationBandWidth != null && vti.StationBandWidth != "") {
						me.ucInternetRadio.lbMime.Text = vti.StationBandWidth;
					} else {
						me.ucInternetRadio.lbMime.Text = vti.MIME;
					}
                    me.ucInternetRadio.lbDescribtion.Text = vti.StationDesc;
                }
            });
            // coverUrl, the sidebar player and the play screen are updated together. An empty or
            // null logo gives default covers on both views and an empty coverUrl.
            if (vti.Logo != null && vti.Logo != "")
            {
                me.coverUrl = vti.Logo;
                me.ucSidebarPlayer.UpdateCoverArt(vti.Logo);
                me.ucPlayScreen.UpdateCoverArt(vti.Logo);
            }
            else
            {
                me.coverUrl = "";
                me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.default_cover);
                me.ucPlayScreen.DefaultCoverArt(Resource.Drawable.default_cover);
            }

            me.activity.RunOnUiThread(() =>
            {
                // Notifies the adapter on the UI thread so the list redraws its rows for the new
                // item.
                me.ucInternetRadio.adapter.NotifyDataSetChanged();
            });






        }

        /// <summary>
        /// Setzen der Radiostationsinformationen
        /// </summary>
        public void SetItemInformations()
        {
            // Ends loading for this row and shows its name, MIME and description together with its
            // play marker.
            WriteInLogFile("ucIntRaIt :\t\t", "SetItemInformations");

            MainEngine me = MainEngine.Instance;
            // isLoading is cleared before the timer is stopped, so a tick already in progress
            // finds it false and skips ClearInfo.
            this.isLoading = false;
            if (loadTimer != null)
                loadTimer.Stop();

            // Only an item with a bookmark becomes ucInternetRadio.selected_vti; without one, the
            // previous selection stays.
            if (vti.Bookmark != null)
            {
                me.ucInternetRadio.selected_vti = vti;

            }
            me.activity.RunOnUiThread(() =>
            {
                me.ucPlaylist.RefreshPlaylistDisplay();
                this.pbProgress.Visibility = ViewStates.Invisible;
                this.imgPlay.Visibility = ViewStates.Visible;
                me.ucInternetRadio.lbName.Text = vti.Name;
                me.ucInternetRadio.lbMime.Text = vti.MIME;
                me.ucInternetRadio.lbDescribtion.Text = vti.StationDesc;


            });
            // Only the empty string counts as "no logo" here. A null Logo takes the first branch
            // and is passed on as the cover URL, unlike SetAirableItemInformations, which also
            // tests for null.
            if (vti.Logo != "")
            {
                me.coverUrl = vti.Logo;
                me.ucSidebarPlayer.UpdateCoverArt(vti.Logo);
                me.ucPlayScreen.UpdateCoverArt(vti.Logo);

            }
            else
            {
                me.coverUrl = "";
                me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.default_cover);
                me.ucPlayScreen.DefaultCoverArt(Resource.Drawable.default_cover);
            }


        }

        /// <summary>
        /// Such Methode, falls benötigt
        /// </summary>
        /// <param name="str">String.</param>
        public void Search(string str)
        {
            // Hides the row unless either label contains str, comparing the lower-cased forms. An
            // empty str matches every row, and a null str throws at ToLower.
            WriteInLogFile("ucIntRaIt :\t\t", "Search :\t\t" + str);

            if (lbTitle.Text.ToLower().Contains(str.ToLower()) || lbInterpret.Text.ToLower().Contains(str.ToLower()))
            {
                this.Visibility = ViewStates.Visible;
            }
            else
            {
                this.Visibility = ViewStates.Gone;
            }
        }

        #region WriteInLogfile
        /// <summary>
        /// Schreibt die Einträge in eine Logdatei 
        /// </summary>
        private void WriteInLogFile(string routine, string message)
        {

            // Gated by MainActivity.SettingsLogFile. Callers still build their message strings
            // before the call, even when logging is off.
            if (MainActivity.SettingsLogFile)
            {
                Linn.UserLog.WriteLine(routine + message);
            }

        }
        #endregion

    }
}
