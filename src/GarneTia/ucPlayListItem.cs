/*
 * A list row for one saved playlist: it inflates a row layout, shows the playlist's name and item
 * count, and opens that playlist when tapped. InitElement must run before a click, since the click
 * hands the stored mainPL to the playlist view. IsPlayingItem and SwitchEditStat update the row's
 * play and edit icons. They also push the playing item's art and text to the sidebar player and
 * the play screen. They write it into the engine's current-item fields as well.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using TELLAVEL;
using Android.App;
using System.Timers;

namespace GarneTia
{
    public class ucPlayListItem : LinearLayout
    {
        public ImageView imgPlay;
        public ProgressBar pbProgress;
        public Timer t;
        public ImageView imgEdit;
        public ImageView imgInfo;
        public int currentPosition;
        public mediaItem mainMediaItem;
        public xmlPlaylist mainPL;

        public ucPlayListItem (Context context) : base (context)
        {
            WriteInLogFile ("ucListPlIt :\t\t", "ucPlayListItem");
            var inflater = MainEngine.Instance.context.GetSystemService (Context.LayoutInflaterService) as Android.Views.LayoutInflater;
            // The inflater comes from the engine's context, not from the constructor's. The layout
            // is inflated without a parent and then added as this layout's only child.
            this.AddView (inflater.Inflate (Resource.Layout.pluListDetailItem, null));

            imgInfo = FindViewById<ImageView> (Resource.Id.imgInfo);
            imgInfo.Click += new EventHandler (HandleIClick);

            Click += HandleClick;
            LongClick += HandleLongClick;
        }

        public void HandleIClick (object sender, EventArgs e)
        {
        }

        void HandleLongClick (object sender, EventArgs e)
        {
        }

        /// <summary>
        /// In delete mode, the click first goes through the edit-button handler. Then the row's
        /// playlist is loaded, and the playlists button handler runs last.
        /// </summary>
        void HandleClick (object sender, EventArgs e)
        {

            WriteInLogFile ("ucListPlIt :\t\t", "HandleClick");
            MainEngine me = MainEngine.Instance;
            if (me.ucPlaylist.editStat == "Delete") {
                me.ucPlaylist.ButtonEditPlaylistClicked (null,null);
            }
            me.ucPlaylist.LoadPlaylistInit(this.mainPL);
            me.mainActivity.ButtonPlaylistsClicked (null, null);
        }

        /// <summary>
        /// Stores the playlist for the click handler and fills the row's two text fields. The
        /// second one reads "Title: " plus the number of items in the playlist.
        /// </summary>
        public void InitElement (xmlPlaylist pl)
        {
            WriteInLogFile ("ucListPlIt :\t\t", "InitElement :\t\t" + pl.name);
            mainPL = pl; 
            MainEngine me = MainEngine.Instance;
            TextView txtName = FindViewById<TextView> (Resource.Id.txtPlaylistItemPlaylistname);
            txtName.Text = pl.name;
            txtName.SetTextColor (Android.Graphics.Color.WhiteSmoke);

            TextView txtCount = FindViewById<TextView> (Resource.Id.txtPlaylistItemPlaylistitems);
            txtCount.Text = "Title: " + pl.mediaList.Count;
        }

        private void HandleElapsed (object sender, ElapsedEventArgs e)
        {
        }

        public void RefreshBackground (int position)
        {
        }

        /// <summary>
        /// When playing, the row's item becomes the current item of both the playlist and the
        /// engine, and any current radio item is cleared. The cover falls back to the default
        /// images when the item or its art URL is null.
        /// </summary>
        public void IsPlayingItem (bool isPlaying)
        {
            MainEngine me = MainEngine.Instance;

            if (isPlaying == true) {
                imgPlay.Visibility = ViewStates.Visible;
                me.ucPlayScreen.imgPlay.Visibility = ViewStates.Visible;
                if (mainMediaItem != null) {
                    if (mainMediaItem.AlbumArtURL != null) {
                        me.ucSidebarPlayer.UpdateCoverArt (mainMediaItem.AlbumArtURL);
                    } else {
                        me.SetDefaultImages();
                    }
                } else {
                    me.SetDefaultImages();
                }
                if (mainMediaItem != null) {
                    me.ucSidebarPlayer.UpdateInformation (mainMediaItem.Name, mainMediaItem.Interpret, mainMediaItem.Album);
                    me.ucPlayScreen.UpdateTextInformation (mainMediaItem.Name, mainMediaItem.Interpret, mainMediaItem.Album);
                }
                me.playlist.currentMediaItem = mainMediaItem;
                me.currentMediaItem = mainMediaItem;
                me.currentRadioItem = null;
            } else {
                imgPlay.Visibility = ViewStates.Invisible;
                me.ucPlayScreen.imgPlay.Visibility = ViewStates.Invisible;
                if (me.isPause == true) {
                    imgPlay.SetImageResource (Resource.Drawable.Play);
                    me.ucPlayScreen.imgPlay.SetImageResource (Resource.Drawable.Play);
                } else {
                    imgPlay.SetImageResource(Resource.Drawable.Play);
                    me.ucPlayScreen.imgPlay.SetImageResource (Resource.Drawable.Play);
                }
            }
            ImageView imgView = FindViewById <ImageView> (Resource.Id.imgItemAlbumArt);
            // This last step sets the icon in both cases and replaces the one picked above: Pause
            // while isPause is set, Play otherwise.
            if (me.isPause == true) {
                imgPlay.SetImageResource (Resource.Drawable.Pause);
                me.ucPlayScreen.imgPlay.SetImageResource (Resource.Drawable.Pause);
            } else {
                imgPlay.SetImageResource(Resource.Drawable.Play);
                me.ucPlayScreen.imgPlay.SetImageResource (Resource.Drawable.Play);
            }
        }

        /// <summary>
        /// Each of the three known states sets the edit icon: "Add" shows it unchecked, "Delete"
        /// shows it checked, and "None" hides it. Any other string leaves the icon as it was.
        /// </summary>
        public void SwitchEditStat (string status)
        {
            WriteInLogFile ("ucListPlIt :\t\t", "SwitchEditStat :\t" + status);

            if (status == "Add") {
                imgEdit.Visibility = ViewStates.Visible;
                imgEdit.SetImageResource (Resource.Drawable.cbUnchecked);
            } 
            if (status == "Delete") {
                imgEdit.Visibility = ViewStates.Visible;
                imgEdit.SetImageResource (Resource.Drawable.cbchecked);
            }
            if (status == "None") {
                imgEdit.Visibility = ViewStates.Gone;
            }
        }

        void WriteInLogFile (string routine, string message)
        {
            if (MainActivity.SettingsLogFile == true) {
                Linn.UserLog.WriteLine (routine + message);
            }
        }
    }
}
