/*
 * Shows one saved playlist as a tappable list row and lets the user load or delete it. The
 * constructor inflates the row layout and wires the tap, long-press and info-icon handlers.
 * InitElement must run before any tap, because every handler reads mainPL. A plain tap loads the
 * playlist into the playlist view when that view's editStat is "None"; in other edit states it
 * loads only the default-named playlist. A long press or the info icon opens a dialog whose two
 * rows load or delete the playlist through MainEngine.Instance.
 */
using System;
using System.Threading;

using System.Timers;
using System.IO;
using System.Net.NetworkInformation;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TELLAVEL;
using Android.Graphics;
using Java.Lang;
using System.Linq;

namespace GarneTia
{
    public class LoadPlayListItem : LinearLayout
    {
        public LoadPlayListItem(Context context)
            : base(context)
        {
            // The row layout is inflated with a null root and added as this view's child, so the
            // later FindViewById calls on this row search inside it.
            LayoutInflater li = (LayoutInflater)MainEngine.Instance.context.GetSystemService("layout_inflater");
            this.AddView(li.Inflate(Resource.Layout.ucLoadPlayListItem, null));

            imgInfo = FindViewById<ImageView>(Resource.Id.imgPlInfo);
            // The info icon and a long press lead to the same action dialog.
            imgInfo.Click += new System.EventHandler(HandleIClick);

            this.Click += new System.EventHandler(HandleClick);
            this.LongClick += new System.EventHandler<View.LongClickEventArgs>(HandleLongClick);
        }

        AlertDialog.Builder ad;
        AlertDialog alertdialog;

        public int currentPosition;

        public void HandleIClick(object sender, System.EventArgs e)
        {
            longclicked();
        }


        private void HandleLongClick(object sender, View.LongClickEventArgs e)
        {
            longclicked();
        }

        /// <summary>
        /// The menu view and its click handlers are built on the calling thread, while the dialog
        /// is created and shown on the UI thread. The dialog is kept in alertdialog so that the
        /// load and delete handlers can dismiss it.
        /// </summary>
        private void longclicked()
        {
            MainEngine me = MainEngine.Instance;

            LayoutInflater inflater = (LayoutInflater)me.context.GetSystemService("layout_inflater");
            View layout = inflater.Inflate(Resource.Layout.MenueLongClick, null);


            layout.FindViewById<TextView>(Resource.Id.tvMenueTitle).Text = MainActivity.AktionsString;
            layout.FindViewById<TextView>(Resource.Id.tvOneLine).Text = MainActivity.LoadThisPLString;
            layout.FindViewById<TextView>(Resource.Id.tvAllLines).Text = MainActivity.RemoveThisPLString;


            // The same menu layout is shared with track rows. Here its first row
            // (relRemoveSelTrack) loads this playlist and its second row (relRemoveAllTracks)
            // deletes it.
            RelativeLayout relLoadList = (RelativeLayout)layout.FindViewById(Resource.Id.relRemoveSelTrack);
            RelativeLayout relDeleteList = (RelativeLayout)layout.FindViewById(Resource.Id.relRemoveAllTracks);

            relLoadList.Click += new System.EventHandler(HandleLoadListClick);
            relDeleteList.Click += new System.EventHandler(HandleDeleteListClick);


            me.activity.RunOnUiThread(delegate
            {
                ad = new AlertDialog.Builder(me.activity);

                alertdialog = ad.Create();
                alertdialog.SetView(layout);
                alertdialog.Show();
            });
        }

        private void HandleLoadListClick(object sender, EventArgs e)
        {
            MainEngine me = MainEngine.Instance;


            // The dismiss is posted to the UI thread, and the loading below runs right away
            // without waiting for it.
            me.activity.RunOnUiThread(delegate
            {
                alertdialog.Dismiss();
            });


            // Any exception from loading or refreshing is caught and dropped, so the dialog closes
            // with nothing else shown.
            try
            {
                me.ucPlaylist.LoadPlaylistInit(this.mainPL);

                // The title joins the playlist view's name and this list's name. For example,
                // "Playlist" and "Rock" give "Playlist / Rock".
                me.ucPlaylist.lbTitle.Text = me.mainActivity.PlName() + " / " + this.mainPL.name;

                // This is called with a null sender and null args, as if the playlists button had
                // been tapped.
                me.mainActivity.ButtonPlaylistsClicked(null, null);

                me.ucServerList.adapter.NotifyDataSetChanged();
                me.ucPlaylist.adapter.NotifyDataSetChanged();
            }
            catch (System.Exception ex)
            {
            }
        }

        private void HandleDeleteListClick(object sender, EventArgs e)
        {
            MainEngine me = MainEngine.Instance;


            me.activity.RunOnUiThread(delegate
            {
                alertdialog.Dismiss();
            });



            try
            {
                // A playlist named like the default is never deleted. The check compares names, so
                // any list with that name is protected.
                if (this.mainPL.name != me.mainActivity.PlNameDefault())
                {

                    // DeletePlayList runs only for a list still in me.playlists, but the row list
                    // is rebuilt with UpdatePlayListItems in either case.
                    if (me.playlists.Contains(this.mainPL)) { me.mainActivity.DeletePlayList(this.mainPL); }

                    me.mainActivity.UpdatePlayListItems();
                }

            }
            catch (System.Exception ex)
            {
            }
        }

        private void HandleClick(object sender, EventArgs e)
        {
            MainEngine me = MainEngine.Instance;

            // In any edit state other than "None", only the default-named playlist can be loaded,
            // and that path skips the adapter refreshes.
            if (me.ucPlaylist.editStat == "None")
            {
                me.ucPlaylist.LoadPlaylistInit(this.mainPL);

                me.ucPlaylist.lbTitle.Text = me.mainActivity.PlName() + " / " + this.mainPL.name;

                me.mainActivity.ButtonPlaylistsClicked(null, null);

                me.ucServerList.adapter.NotifyDataSetChanged();
                me.ucPlaylist.adapter.NotifyDataSetChanged();
            }
            else
            {
                if (this.mainPL.name == me.mainActivity.PlNameDefault())
                {
                    me.ucPlaylist.LoadPlaylistInit(this.mainPL);

                    me.ucPlaylist.lbTitle.Text = me.mainActivity.PlName() + " / " + this.mainPL.name;

                    me.mainActivity.ButtonPlaylistsClicked(null, null);
                }
            }



        }

        #region Variables ---------------------------


        public System.Timers.Timer t;
        public ImageView imgEdit;
        public ImageView imgInfo;

        /// <summary>
        /// Main Medien Item
        /// </summary>
        public mediaItem mainMediaItem;

        /// <summary>
        /// Mein Item Playlist
        /// </summary>
        public xmlPlaylist mainPL;


        #endregion

        /// <summary>
        /// Stores the playlist that every click handler later reads, then fills the star, name and
        /// count views.
        /// </summary>
        public void InitElement(xmlPlaylist pl)
        {
            this.mainPL = pl;

            MainEngine me = MainEngine.Instance;

            ImageButton imgView = FindViewById<ImageButton>(Resource.Id.tvCoverArt);

            // The star is filled only when this list's name equals MainActivity.LastPlayList. The
            // match is by name, not by reference.
            if (MainActivity.LastPlayList == pl.name)
            {
                imgView.SetImageResource(Resource.Drawable.filled_star_icon);
            }
            else
            {
                imgView.SetImageResource(Resource.Drawable.empty_star_icon);
            }


            TextView lbName = FindViewById<TextView>(Resource.Id.tvTitle);
            lbName.Text = pl.name;
            lbName.SetTextColor(Color.WhiteSmoke);

            TextView tvBody = FindViewById<TextView>(Resource.Id.tvBody);
            // Shows the number of media entries. For example, a list with 12 entries reads "Title:
            // 12".
            tvBody.Text = "Title: " + pl.mediaList.Count;




        }


    }

}
