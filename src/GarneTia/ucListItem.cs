/*
 * Builds a list row that can show a playlist track, a playlist folder or an internet radio entry,
 * chosen by which init method is called. A tap collapses a folder, removes the track in playlist
 * edit mode, opens the renderer selector when the row is locked or no renderer is connected, or
 * starts playback. Playback sets the play flags on the MainEngine singleton and sends the track on
 * a pool thread. IsPlayingItem, ShowPlaySymbol and SwitchEditStat set the play marker and edit
 * icon from engine state. xmlPlaylistElement is the playlist tree node: a node with children
 * counts as a folder, any other as a song, and GetItem walks the tree one level deep.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Linq;



using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using TELLAVEL;
using Java.Lang;
using System.Timers;

namespace GarneTia
{
    public class ucListItem : LinearLayout
    {
        #region app specific --------------------------------------

        public xmlPlaylistElement mainEle;
        public TELLAVEL.mediaItem mainMediaItem;

        AlertDialog.Builder ad;
        AlertDialog alertdialog;

        /// <summary>
        /// Counts down ticks of t in HandleElapsed. Starting from 3, the timer is stopped on the
        /// third tick.
        /// </summary>
        private int timerCount = 3;

        public System.Timers.Timer t;

        public ImageView imgPlay;
        public ImageView imgEdit;
        public ImageView imgInfo;
        public LinearLayout linProgress;
        public ProgressBar pbMain;
        

        /// <summary>
        /// The row's index in the playlist adapter, set by InitElement(mediaItem, position). It is
        /// compared with me.playlist.currentIndex when this row is removed or played.
        /// </summary>
        public int currentPosition;

        /// <summary>
        /// variable for moving indexes
        /// </summary>
        public int tempIndex;

        /// <summary>
        /// Stating the current status from the element
        /// None : 
        /// Lock :
        /// Delete : show Delete Map 
        /// Add :   show Add Map
        /// </summary>
        public string editStat = "None";

        /// <summary>
        /// Element in the Mediaelement
        /// </summary>
        public ImageView imgLook;

        public xmlPlaylistElement parentFolder;

        public ucListItem(Context context)
            : base(context)
        {
            
            WriteInLogFile("ucListIt :\t\t", "ucListItem");
            

            LayoutInflater li = (LayoutInflater)MainEngine.Instance.context.GetSystemService("layout_inflater");
            // The row layout is inflated with a null root and added as this view's child, so
            // FindViewById searches inside it.
            this.AddView(li.Inflate(Resource.Layout.ucListItem, null));

            #region event Handling
            this.Click += new System.EventHandler(HandleClick);
            this.LongClick += new System.EventHandler<View.LongClickEventArgs>(HandleLongClick);

            imgInfo = FindViewById<ImageView>(Resource.Id.imgInfo);
            // The info icon and a long press both open ShowLongClickMenu.
            imgInfo.Click += new System.EventHandler(HandleIClick);
            #endregion

        }

        public void HandleIClick(object sender, System.EventArgs e)
        {
            ShowLongClickMenu();
        }

        void HandleLongClick(object sender, System.EventArgs e)
        {
            ShowLongClickMenu();
        }

        /// <summary>
        /// The dialog is created inside a UI-thread delegate and kept in alertdialog. The two
        /// delete handlers dismiss it, so they rely on this menu having been shown first.
        /// </summary>
        private void ShowLongClickMenu()
        {
            MainEngine me = MainEngine.Instance;

            LayoutInflater inflater = (LayoutInflater)me.context.GetSystemService("layout_inflater");
            View layout = inflater.Inflate(Resource.Layout.MenueLongClick, null);


            layout.FindViewById<TextView>(Resource.Id.tvMenueTitle).Text = MainActivity.AktionsString;
            layout.FindViewById<TextView>(Resource.Id.tvOneLine).Text = MainActivity.RemoveOneTrackString;
            layout.FindViewById<TextView>(Resource.Id.tvAllLines).Text = MainActivity.RemoveAllTrackString;


            RelativeLayout relRemoveOne = (RelativeLayout)layout.FindViewById(Resource.Id.relRemoveSelTrack);
            RelativeLayout relRemoveAll = (RelativeLayout)layout.FindViewById(Resource.Id.relRemoveAllTracks);


            // The first menu row removes only this track, and the second clears the whole
            // playlist.
            relRemoveOne.Click += new System.EventHandler(HandleDeleteTrackClick);
            relRemoveAll.Click += new System.EventHandler(HandleDeleteAllTracksClick);


            me.activity.RunOnUiThread(delegate
            {
                ad = new AlertDialog.Builder(me.activity);

                alertdialog = ad.Create();
                alertdialog.SetView(layout);
                alertdialog.Show();
            });

        }

        private void HandleDeleteTrackClick(object sender, EventArgs e)
        {
            MainEngine me = MainEngine.Instance;


            me.activity.RunOnUiThread(delegate
            {
                alertdialog.Dismiss();
            });

            try
            {
                // Removing a row at or before the playing index shifts later tracks down by one,
                // so currentIndex is lowered to match. For example, with index 5 playing, removing
                // row 2 gives 4, which is still the same track.
                if (currentPosition <= me.playlist.currentIndex) { me.playlist.currentIndex--; }


                // The row is removed first, then the playlist display is rebuilt, and then the
                // server list is told to redraw.
                me.ucPlaylist.RemoveItem(this);
                me.ucPlaylist.RefreshPlaylistDisplay();
                me.ucServerList.adapter.NotifyDataSetChanged();








            }
            catch (System.Exception ex)
            {
                WriteInLogFile("ucSCLIt :\t\t", "OnTouchEvent__ : " + ex.ToString());

            }




        }

        private void HandleDeleteAllTracksClick(object sender, EventArgs e)
        {

            MainEngine me = MainEngine.Instance;


            me.activity.RunOnUiThread(delegate
            {
                alertdialog.Dismiss();
            });


            WriteInLogFile("ucPl :\t\t\t", "ButtonEditDeletePlaylistClicked");



            // The model list is cleared before the adapter, and then the adapter change is posted
            // to the UI thread.
            me.playlist.playlist.ClearList();
            me.ucPlaylist.adapter.Clear();

            me.activity.RunOnUiThread(delegate
            {
                me.ucPlaylist.adapter.NotifyDataSetChanged();
            });


            try
            {
                // Only the server-list refresh is guarded. An exception there is written to the
                // log.
                me.activity.RunOnUiThread(delegate
                {
                    me.ucServerList.adapter.NotifyDataSetChanged();
                });
            }
            catch (System.Exception ex)
            {
                WriteInLogFile("ucPl :\t\t\t", "ButtonEditAllPlaylistClicked : " + ex.ToString());

            }



        }

        void HandleClick(object sender, EventArgs e)
        {
            WriteInLogFile("ucListIt :\t\t", "HandleClick");

            MainEngine me = MainEngine.Instance;

            // Only the first tap changes these flags: InitByClick becomes true and InitLvplaylist
            // becomes false.
            if (MainActivity.InitByClick == false)
            {
                MainActivity.InitByClick = true;
                MainActivity.InitLvplaylist = false;
            }

            // mainEle is set only by the folder overload of InitElement, so track rows skip this
            // check.
            if (mainEle != null)
            {

                // Only a row holding child elements, which is a folder, collapses its contents; it
                // holds no track to play or remove.
                if (mainEle.elements.Count > 0)
                {

                    HideElementsInFolder();
                    return;

                }


            }

            // In playlist edit mode a tap removes the row, with the same currentIndex adjustment
            // as the menu's remove action, and nothing is played.
            if (me.ucPlaylist.editPlaylist == true)
            {
                if (currentPosition <= me.playlist.currentIndex) { me.playlist.currentIndex--; }

                me.ucPlaylist.RemoveItem(this);
                me.ucPlaylist.RefreshPlaylistDisplay();
                me.ucServerList.adapter.NotifyDataSetChanged();

                return;

            }


            // A row locked with editStat "Lock", a missing active renderer or no connection opens
            // the renderer selector instead of playing.
            if (editStat == "Lock" || me.activeRenderer == null || MainEngine.isConnected == false)
            {

                me.mainActivity.ShowRenderSelector();

                return;
            }

            // The play flags are set before the send is queued, so RefreshPlayDisplay below
            // already reads the playing state.
            me.isPlay = true;
            me.isPause = false;
            me.isDirectPlay = false;
            me.isPlayLiPlay = true;

            // FOCUS_PL marks the playlist as the playback source, which ShowPlaySymbol and
            // IsPlayingItem check.
            me.currentFocus = MainEngine.FOCUS_PL;

            me.currentMediaItem = this.mainMediaItem;

            // The track is sent on a pool thread so the UI thread doesn't wait. The steps below
            // run without waiting for the send to finish.
            ThreadPool.QueueUserWorkItem(o => me.SendTrackToServer(this.mainMediaItem, "UPNP"));
            // coverUrl is set even when it is null, but the two cover views are updated only for a
            // non-null URL.
            me.coverUrl = this.mainMediaItem.AlbumArtURL;

            if (mainMediaItem.AlbumArtURL != null)
            {
                me.ucSidebarPlayer.UpdateCoverArt(mainMediaItem.AlbumArtURL);
                me.ucPlayScreen.UpdateCoverArt(mainMediaItem.AlbumArtURL);
            }

            me.ucServerList.adapter.NotifyDataSetChanged();
            me.RefreshPlayDisplay();


            // currentIndex becomes this row's position. That position then goes to the adapter's
            // Shuffle, together with whether shuffle is on.
            me.playlist.currentIndex = this.currentPosition;

            /// Shuffle
            if (me.playlist.isShuffle != true)
            {
                me.ucPlaylist.adapter.Shuffle(this.currentPosition, false);

            }
            else
            {
                me.ucPlaylist.adapter.Shuffle(this.currentPosition, true);

            }



        }

        private void HandleElapsed(object sender, ElapsedEventArgs e)
        {
            WriteInLogFile("ucListIt :\t\t", "HandleElapsed");


            timerCount--;
            if (timerCount <= 0)
            {
                t.Stop();
            }

            MainEngine me = MainEngine.Instance;

            ImageView coverView = FindViewById<ImageView>(Resource.Id.tvCoverArt);
        }

        #endregion

        #region setup UPNP elements & visibility

        /// <summary>
        /// Adding all UPNP items in the server list, making how the item should behave after clicking it.
        /// </summary>
        /// <param name="item">current UPNP item</param>
        /// <param name="position">current index</param>
        public void InitRadioElement(VTunerItem item, int position)
        {
            // The whole setup is guarded. On failure, the exception, the item's URL and the
            // position are logged.
            try
            {
                bool isInternetRadio = false;

                if (item.Name == "Web FM")
                {
                    isInternetRadio = true;
                }

                VTunerItem myItem = new VTunerItem();

                MainEngine me = MainEngine.Instance;
                myItem = item;

                imgPlay = FindViewById<ImageView>(Resource.Id.buPlay);
                imgPlay.Visibility = Android.Views.ViewStates.Gone;

                TextView lbName = FindViewById<TextView>(Resource.Id.tvTitle);
                lbName.Text = item.Name;

                TextView lbCount = FindViewById<TextView>(Resource.Id.tvBody);
                lbCount.Text = "";

                // Folders ("Dir") and on-demand entries hide the info icon and leave the body
                // empty. Other entries show the format and bandwidth. For example, "MP3" and "128"
                // give "MP3  /  128 kbps", bandwidth alone gives "128 kbps", and format alone
                // gives "MP3".
                if (myItem.ItemType != "Dir" && myItem.ItemType != "ShowOnDemand")
                {
                    imgInfo.Visibility = Android.Views.ViewStates.Visible;

                    if (myItem.StationFormat != null)
                    {
                        lbCount.Text = myItem.StationFormat;
                    }

                    if (myItem.StationBandWidth != "" && myItem.StationBandWidth != null)
                    {
                        if (myItem.StationFormat != null)
                        {
                            lbCount.Text = myItem.StationFormat + "  /  " + myItem.StationBandWidth + " kbps";
                        }
                        else
                        {
                            lbCount.Text = myItem.StationBandWidth + " kbps";
                        }
                    }

                }
                else
                {
                    imgInfo.Visibility = Android.Views.ViewStates.Gone;
                }

                myItem.position = position;

                ImageView coverView = FindViewById<ImageView>(Resource.Id.tvCoverArt);

                // The logo is loaded from its URL only when the cover-art setting is on and Logo
                // is non-empty. Otherwise the default cover drawable is shown.
                if (MainActivity.SettingsCoverArt && myItem.Logo != null)
                {
                    if (myItem.Logo != "")
                    {

                        UrlImageViewHelper.ExtensionMethods.SetUrlDrawableSmall(coverView, myItem.Logo);

                    }
                    else
                    {
                        coverView.SetImageResource(Resource.Drawable.cover);
                    }
                }
                else
                {
                    coverView.SetImageResource(Resource.Drawable.cover);
                }

            }
            catch (System.Exception ex)
            {
                WriteInLogFile("ucIntRaIt :\t\t", "InitElement :\t\t" + ex.ToString());
                WriteInLogFile("ucIntRaIt :\t\t", "InitElement :\t\t" + item.URL);
                WriteInLogFile("ucIntRaIt :\t\t", "InitElement :\t\t" + position);

            }
        }

        /// <summary>
        /// Adding all UPNP items in the server list, making how the item should behave after clicking it.
        /// </summary>
        /// <param name="mi">current UPNP item</param>
        /// <param name="position">current index</param>
        public void InitElement(TELLAVEL.mediaItem mi, int position)
        {
            try
            {
                // The position and media item are kept for HandleClick, the remove paths and
                // IsPlayingItem.
                this.currentPosition = position;
                this.mainMediaItem = mi;

                MainEngine me = MainEngine.Instance;

                TextView lbName = FindViewById<TextView>(Resource.Id.tvTitle);
                lbName.Text = mi.Name;

                TextView lbCount = FindViewById<TextView>(Resource.Id.tvBody);
                // The body joins artist, converted MIME type and duration. For example, "A", "M"
                // and "D" give "A  /  M  /  D".
                lbCount.Text = mi.Interpret + "  /  " + mi.ConvMimeType(mi.MIME) + "  /  " + mi.Duration;

                imgEdit = FindViewById<ImageView>(Resource.Id.imgEdit);

                pbMain = FindViewById<ProgressBar>(Resource.Id.pbMain);

                imgPlay = FindViewById<ImageView>(Resource.Id.buPlay);

                imgInfo = FindViewById<ImageView>(Resource.Id.imgInfo);
                imgInfo.Visibility = Android.Views.ViewStates.Visible;

                linProgress = FindViewById<LinearLayout>(Resource.Id.linProgress);
                linProgress.Visibility = Android.Views.ViewStates.Gone;


				ImageView coverView = FindViewById<ImageView>(Resource.Id.tvCoverArt);
			
				// The dummy drawable is set in both branches, so a placeholder shows until any URL
				// image loads.
				if (mi.AlbumArtURL != null && mi.AlbumArtURL != "" ) {
					
					coverView.SetImageResource (Resource.Drawable.dummy);

					UrlImageViewHelper.ExtensionMethods.SetUrlDrawableSmall (coverView, mi.AlbumArtURL);
				}
				else {
					coverView.SetImageResource (Resource.Drawable.dummy);
				}

            }
            catch (System.Exception ex)
            {
                WriteInLogFile("ucListIt :\t\t", "InitElement_ :\t\t" + ex.ToString());
                WriteInLogFile("ucListIt :\t\t", "InitElement_ :\t\t" + mi.ContentURI);
                WriteInLogFile("ucListIt :\t\t", "InitElement_ :\t\t" + position);

            }
        }

        /// <summary>
        /// Adding all UPNP items in the server list, making how the item should behave after clicking it.
        /// </summary>
        /// <param name="ele">current UPNP element(folder)</param>
        public void InitElement(xmlPlaylistElement ele)
        {

            WriteInLogFile("ucListIt :\t\t", "InitElement :\t\t" + ele.name);


            // Setting mainEle makes HandleClick treat this row as a folder whenever it has
            // children. This overload sets neither currentPosition nor mainMediaItem.
            this.mainEle = ele;

            MainEngine me = MainEngine.Instance;

            TextView lbName = FindViewById<TextView>(Resource.Id.tvTitle);
            lbName.Text = ele.name;

            TextView lbCount = FindViewById<TextView>(Resource.Id.tvBody);
            // Shows the direct child count. For example, 7 children read "7 Title".
            lbCount.Text = ele.elements.Count + " Title";

            imgEdit = FindViewById<ImageView>(Resource.Id.imgEdit);
            pbMain = FindViewById<ProgressBar>(Resource.Id.pbMain);
            imgPlay = FindViewById<ImageView>(Resource.Id.buPlay);

            ImageView coverView = FindViewById<ImageView>(Resource.Id.tvCoverArt);

            coverView.SetImageResource(Resource.Drawable.cover);

            linProgress = FindViewById<LinearLayout>(Resource.Id.linProgress);
            linProgress.Visibility = Android.Views.ViewStates.Gone;

        }

        /// <summary>
        /// Hiding all folder content in the next folder.
        /// If you do this, only one folder can be opend.
        /// </summary>
        public void HideElementsInFolder()
        {
            WriteInLogFile("ucListIt :\t\t", "HideElementsInFolder");


            // Only direct children are passed to HideFolder. The children's own elements are not
            // visited here, and mainEle must not be null.
            for (int i = 0; i < mainEle.elements.Count; i++)
            {
                MainEngine me = MainEngine.Instance;
                xmlPlaylistElement tmpEle = mainEle.elements[i];

                me.ucPlaylist.HideFolder(tmpEle);
            }

        }
        #endregion

        #region setup UPNP elements sign


        /// <summary>
        /// Hides the progress bar, edit icon and play icon for this row.
        /// </summary>
        public void SetupRecoveredElement()
        {

            pbMain = FindViewById<ProgressBar>(Resource.Id.pbMain);
            pbMain.Visibility = Android.Views.ViewStates.Gone;

            imgEdit = FindViewById<ImageView>(Resource.Id.imgEdit);
            imgEdit.Visibility = Android.Views.ViewStates.Gone;

            imgPlay = FindViewById<ImageView>(Resource.Id.buPlay);
            imgPlay.Visibility = Android.Views.ViewStates.Gone;
        }

        public void IsPlayingItem(bool isPlaying)
        {
            // The marker shows only when isPlaying is true, mainMediaItem is set, the engine is
            // playing or paused, and focus is FOCUS_PL. The other paths hide the marker, and
            // Invisible keeps its space. With isPlaying true but no media item, nothing changes.
            MainEngine me = MainEngine.Instance;

            if (isPlaying == true)
            {

                if (this.mainMediaItem != null)
                {
                    if (isPlaying == true)
                    {
                        if (me.isPlay == true || me.isPause == true)
                        {
                            if (me.currentFocus == MainEngine.FOCUS_PL)
                            {
                                this.imgPlay.Visibility = ViewStates.Visible;
                                me.ucPlayScreen.imgPlay.Visibility = ViewStates.Visible;

                                if (this.mainMediaItem != null)
                                {
                                    if (this.mainMediaItem.AlbumArtURL != null)
                                    {
                                        me.ucSidebarPlayer.UpdateCoverArt(this.mainMediaItem.AlbumArtURL);
                                    }
                                    else
                                    {
                                        me.SetDefaultImages();
                                    }

                                }
                                else
                                {
                                    me.SetDefaultImages();
                                }


                                // This row becomes the engine's current item and playing row.
                                // Clearing currentRadioItem stops a radio entry from counting as
                                // current.
                                me.playlist.currentMediaItem = this.mainMediaItem;
                                me.currentMediaItem = this.mainMediaItem;
                                me.currentRadioItem = null;

                                me.playingItem = this;

                                // The icon follows the first true flag in order. When playing, it
                                // shows the shuffle icon if shuffle is on and the play icon if
                                // not.
                                if (me.isPlay == true) { if (me.playlist.isShuffle == true) { imgPlay.SetImageResource(Resource.Drawable.ic_popup_sync_shuffle); } else { imgPlay.SetImageResource(Resource.Drawable.PlayIconSmall); } }
                                else if (me.isPause == true) { imgPlay.SetImageResource(Resource.Drawable.PauseIconSmall); }
                                else if (me.isFF == true) { imgPlay.SetImageResource(Resource.Drawable.BackwardIconSmall); }
                                else if (me.isFR == true) { imgPlay.SetImageResource(Resource.Drawable.ForwardIconSmall); }
                                else if (me.isStop == true) { imgPlay.SetImageResource(Resource.Drawable.ic_media_pause); }

                            }
                            else
                            {
                                this.linProgress.Visibility = Android.Views.ViewStates.Gone;
                                this.imgPlay.Visibility = ViewStates.Invisible;
                                me.ucPlayScreen.imgPlay.Visibility = ViewStates.Invisible;
                            }
                        }
                        else
                        {
                            this.linProgress.Visibility = Android.Views.ViewStates.Gone;
                            this.imgPlay.Visibility = ViewStates.Invisible;
                            me.ucPlayScreen.imgPlay.Visibility = ViewStates.Invisible;
                        }
                    }
                    else
                    {
                        this.linProgress.Visibility = Android.Views.ViewStates.Gone;
                        this.imgPlay.Visibility = ViewStates.Invisible;
                        me.ucPlayScreen.imgPlay.Visibility = ViewStates.Invisible;
                    }
                }
            }
            else
            {
                this.linProgress.Visibility = Android.Views.ViewStates.Gone;
                this.imgPlay.Visibility = ViewStates.Invisible;
                me.ucPlayScreen.imgPlay.Visibility = ViewStates.Invisible;
            }

        }

        /// <summary>
        /// Add change Image in the right corner, the item stat has been changed
        /// </summary>
        /// <param name="status">current Status</param>
        public void SwitchEditStat(string status)
        {
            try
            {
                // Each known status sets the edit icon, and "None" hides it. An unknown status
                // changes no icon but is still stored in editStat, and imgEdit must already be set
                // by an init method.
                if (status == "Add")
                {
                    imgEdit.Visibility = ViewStates.Visible;
                    imgEdit.SetImageResource(Resource.Drawable.PlusIcon);
                }
                if (status == "Delete")
                {
                    imgEdit.Visibility = ViewStates.Visible;
                    imgEdit.SetImageResource(Resource.Drawable.MinusIcon);
                }
                if (status == "Lock")
                {
                    imgEdit.Visibility = ViewStates.Visible;
                    imgEdit.SetImageResource(Resource.Drawable.lock_sym);
                }
                if (status == "None")
                {
                    imgEdit.Visibility = ViewStates.Gone;
                }

                this.editStat = status;
            }
            catch (System.Exception ex)
            {
                WriteInLogFile("ucListIt :\t\t", "SwitchEditStat :\t" + ex.ToString());
                WriteInLogFile("ucListIt :\t\t", "SwitchEditStat :\t" + status);

            }
        }

        /// <summary>
        /// With shuffle on, the row matches when its ContentURI equals that of the item at
        /// ShuffleIndexCount[currentIndex]. An empty shuffle list means no row matches. Without
        /// shuffle, the position must equal currentIndex and focus must be FOCUS_PL.
        /// </summary>
        public bool ShowPlaySymbol(int position)
        {
            MainEngine me = MainEngine.Instance;

            if (me.playlist.isShuffle == true)
            {
                if (me.ucPlaylist.adapter.ShuffleIndexCount.Count != 0)
                {
                    // Rows are matched by ContentURI, so every row holding the same URI as the
                    // shuffled current item matches. For example, if
                    // ShuffleIndexCount[currentIndex] is 4, Items[4].ContentURI is the one
                    // compared.
                    if (me.ucPlaylist.adapter.Items[position].ContentURI == me.ucPlaylist.adapter.Items[me.ucPlaylist.adapter.ShuffleIndexCount[me.playlist.currentIndex]].ContentURI)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (position == me.playlist.currentIndex)
                {
                    if (me.currentFocus == MainEngine.FOCUS_PL)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        private void WriteInLogFile(string routine, string message)
        {
            // Lines are written only while the log-file setting is on.
            if (MainActivity.SettingsLogFile)
            {
                Linn.UserLog.WriteLine(routine + message);
            }
        }
    }

    /// <summary>
    /// A node of the playlist tree. Its children sit in elements, each child points back through
    /// parent, and type is derived from whether it has children.
    /// </summary>
    public class xmlPlaylistElement {

        public xmlPlaylistElement()
        {
            WriteInLogFile("xmPlLiEl :\t\t", "xmlPlaylistElement_");

        }

        public string name = "";
        public TELLAVEL.mediaItem mediaItem;

        public List<xmlPlaylistElement> elements = new List<xmlPlaylistElement>();

        /// <summary>
        /// parent is left out of XML serialization, so the back-reference does not form a cycle. As
        /// a result, it is not restored from XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public xmlPlaylistElement parent;

        public bool isLocked = false;

        /// <summary>
        /// A folder built with no children reports "song", since only a non-empty elements list
        /// counts as a folder.
        /// </summary>
        public string type
        {
            get
            {
                if (elements.Count > 0) { return "folder"; }
                else { return "song"; }

            }
        }

        /// <summary>
        /// create new Element
        /// </summary>
        /// <param name="name">name of element</param>
        /// <param name="list">item list</param>
        public void AddItem(string name, List<TELLAVEL.mediaItem> list)
        {
            WriteInLogFile("xmPlLiEl :\t\t\t", "AddItem_ :\t\t" + list.Count);

            // One child node is made for each media item. All of them are then reparented to the
            // new folder, which is appended to this node. An empty list gives a childless folder.
            List<xmlPlaylistElement> children = new List<xmlPlaylistElement>();

            foreach (var item in list)
            {
                xmlPlaylistElement ele = new xmlPlaylistElement();
                ele.mediaItem = item;
                children.Add(ele);
            }


            xmlPlaylistElement folder = new xmlPlaylistElement();
            folder.parent = this;
            folder.name = name;

            folder.elements.AddRange(children);
            children.ForEach(e => e.parent = folder);

            this.elements.Add(folder);




        }

        /// <summary>
        /// AAdd a new Element in the folder
        /// </summary>
        /// <param name="item">meadia item</param>
        public void AddItem(TELLAVEL.mediaItem item)
        {
            WriteInLogFile("xmPlLiEl :\t\t\t", "AddItem :\t\t" + item.ContentURI);


            // The new node is linked both ways: its parent points here, and it is appended to
            // elements.
            xmlPlaylistElement element = new xmlPlaylistElement();
            element.mediaItem = item;
            element.parent = this;

            this.elements.Add(element);
        }

        /// <summary>
        /// Getting media item by UPNP list position
        /// </summary>
        /// <param name="index">current index</param>
        /// <returns></returns>
        public xmlPlaylistElement GetItem(int index)
        {
            WriteInLogFile("xmPlLiEl :\t\t\t", "xmlPlaylistElement :\t\t" + index);

            // Unlocked entries are counted in order, expanding each folder one level while
            // skipping locked ones. For example, with [A, folder{B locked, C}, D], index 0 gives
            // A, 1 gives C, 2 gives D and 3 gives null. A folder's own isLocked is not checked.
            int count = 0;

            foreach (var element in elements)
            {

                if (element.type == "folder")
                {
                    foreach (var child in element.elements)
                    {
                        if (child.isLocked == false)
                        {
                            if (count == index)
                            {

                                return child;

                            }
                            else
                            {
                                count += 1;
                            }

                        }

                    }
                }
                else
                {
                    if (element.isLocked == false)
                    {
                        if (count == index)
                        {

                            return element;

                        }
                        else
                        {
                            count += 1;
                        }
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Getting XML item by UPNP lsit position
        /// </summary>
        /// <param name="index">current index</param>
        public void GetXmlItem(int index)
        {
            WriteInLogFile("xmPlLiEl :\t\t\t", "GetXmlItem :\t\t" + index);



            this.GetItem(index);


        }

        /// <summary>
        /// Getting Media item by UPNP list position
        /// </summary>
        /// <param name="index">current index</param>
        public TELLAVEL.mediaItem GetMediaItem(int index)
        {
            WriteInLogFile("xmPlLiEl :\t\t\t", "GetMediaItem :\t\t" + index);


            return mediaItem;

        }

        /// <summary>
        /// Remove item from current PL
        /// </summary>
        /// <param name="delElement"></param>
        public void RemoveItem(xmlPlaylistElement delElement)
        {
            WriteInLogFile("xmPlLiEl :\t\t\t", "RemoveItem :\t\t" + delElement.name);



            // Called on the element itself it leaves its parent; called on a parent it removes
            // that child.
            if (delElement == this) { this.parent.elements.Remove(this); }
            else { this.elements.Remove(delElement); }


        }

        private void WriteInLogFile(string routine, string message)
        {
            if (MainActivity.SettingsLogFile)
            {
                Linn.UserLog.WriteLine(routine + message);
            }
        }
    }

}
