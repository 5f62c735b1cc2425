/*
 * Holds the playlist pane: it inflates the layout, wires the edit, load and save buttons, and
 * binds a PlaylistAdapter to the list view. Its shared state is the MainEngine singleton, whose
 * playlist and playlists it reads and replaces. Loading starts on a thread-pool thread in the
 * constructor, and LoadPlaylist then picks the remembered playlist by name. Every change to the
 * adapter's data flows through MediaSourceChanged or RemoveItem, which post that work to the UI
 * thread. The edit and lock toggles record the current mode in editStat and ask the adapter to
 * redraw.
 */
using Android.Widget;
using TELLAVEL;
using System.Linq;
using Android.Graphics.Drawables;
using System;
using Android.Content;
using Android.Views;
using System.Collections.Generic;
using Android.OS;
using Android.Views.InputMethods;
using Android.App;
using Android.Graphics;
using Linn;
using System.Threading;

namespace GarneTia
{
    public class ucPlaylist
    {
        /// <summary>
        /// Container that AddFolder and AddItem fill with ucListItem views; HideFolder walks its
        /// children.
        /// </summary>
        private LinearLayout linPlaylist;
        public RelativeLayout view;

        public Android.Widget.LinearLayout MenuFrame; 
        public Android.Widget.TextView lbTitle;
        public ListView lvPlaylist;

        public PlaylistAdapter adapter;

        public Android.Widget.ImageButton btnEditPlaylist;
        public bool editPlaylist;
        public bool lockMusic;
        /// <summary>
        /// Holds "None", "Delete" or "Lock". The edit and lock toggles both write it, so the last
        /// toggle pressed decides its value.
        /// </summary>
        public String editStat = "None";

        public ucPlaylist()
        {
            WriteInLogFile("ucPl :\t\t\t", "");

            MainEngine me = MainEngine.Instance;

            LayoutInflater inflater = (LayoutInflater)me.context.GetSystemService(Context.LayoutInflaterService);
            this.view = (RelativeLayout)inflater.Inflate(Resource.Layout.activity_main_playlist, null);
            View uc = this.view;

            linPlaylist = uc.FindViewById<LinearLayout>(Resource.Id.linearLayoutPlaylist);
            // Must stay before the title assignment below, which reaches lbTitle through
            // me.ucPlaylist.
            me.ucPlaylist = this;

            btnEditPlaylist = uc.FindViewById<Android.Widget.ImageButton>(Resource.Id.playlist_edit);
            btnEditPlaylist.Click += ButtonEditPlaylistClicked;

            Android.Widget.ImageButton btnLoadPlaylist = uc.FindViewById<Android.Widget.ImageButton>(Resource.Id.playlist_load);
            btnLoadPlaylist.Click += me.mainActivity.ButtonPlaylistsClicked;

            Android.Widget.ImageButton btnSavePlaylist = uc.FindViewById<Android.Widget.ImageButton>(Resource.Id.playlist_save);
            btnSavePlaylist.Click += me.mainActivity.ButtonSaveClicked;

            lbTitle = uc.FindViewById<TextView>(Resource.Id.lvHeadline);
            me.ucPlaylist.lbTitle.Text = (me.mainActivity.PlName() + " / " + MainActivity.LastPlayList);

            lvPlaylist = uc.FindViewById<ListView>(Resource.Id.lvList_play);
            lvPlaylist.FastScrollEnabled = true;
            lvPlaylist.ChoiceMode = ChoiceMode.Single;
            lvPlaylist.Divider = null;
            lvPlaylist.DividerHeight = 0;

            if(adapter == null)
            {
                adapter = new PlaylistAdapter(me.context, Resource.Layout.playlist_item);
            }
            lvPlaylist.Adapter = adapter;

            // Loading runs off the UI thread, so the title and adapter updates that follow it are
            // posted back with RunOnUiThread. FirstStart stays true only while this load runs.
            ThreadPool.QueueUserWorkItem(o => {
                MainActivity.FirstStart = true;
                me.playlists = me.LoadPlaylist();
                this.LoadPlaylist(null);
                MainActivity.FirstStart = false;
            });

        }

        private void ButtonMenuClick(object sender, EventArgs e)
        {
            ToggleMenu();
        }

        private void ToggleMenu()
        {
            // Any state other than Gone, including Invisible, counts as shown, so the next toggle
            // hides the menu.
            if (MenuFrame.Visibility != ViewStates.Gone)
            {
                MenuFrame.Visibility = ViewStates.Gone;
                return;
            }
            MenuFrame.Visibility = ViewStates.Visible;
            return;
        }

        /// <summary>
        /// Checks the row and scrolls to it. Exceptions, for example from a position outside the
        /// list, are swallowed, so a bad index leaves the list unchanged.
        /// </summary>
        public void ScrollSmoothToPosition(int position)
        {
            try
            {
                this.lvPlaylist.ChoiceMode = ChoiceMode.Single;
                this.lvPlaylist.SetItemChecked(position, true);
                this.lvPlaylist.SmoothScrollToPosition(position);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Clears every play flag on the engine and then redraws the play display so that nothing
        /// shows as playing.
        /// </summary>
        public void StopPlaylist()
        {
            WriteInLogFile("ucPl :\t\t\t", "StopPlaylist");

            MainEngine me = MainEngine.Instance;
            me.playlist.currentIndex = 9999999;
            me.isDirectPlay = false;
            me.isPlayLiPlay = false;
            me.isPause = false;
            me.isPlay = false;

            me.RefreshPlayDisplay();
        }

        /// <summary>
        /// Replaces the engine's current playlist. With pl null, the saved playlist whose name
        /// equals LastPlayList is chosen. A non-null pl is used as passed, and the search result is
        /// ignored. With no saved playlists, only the current media list is cleared. For example,
        /// with playlists [A, null, B] and LastPlayList "B", i counts A and null and stops at 2, so
        /// B loads. With "X", i reaches 3, is reset to 0, and A loads and becomes LastPlayList.
        /// </summary>
        public void LoadPlaylist(xmlPlaylist pl)
        {
            if(pl != null) WriteInLogFile("ucPl :\t\t\t", "LoadPlaylist_ : \t\t" + pl.name);
            else WriteInLogFile("ucPl :\t\t\t", "LoadPlaylist");

            MainEngine me = MainEngine.Instance;
            // Empties the old playlist object's media list in place before the reference is
            // replaced.
            me.playlist.playlist.mediaList.Clear();
            if (me.playlists.Count > 0)
            {
                me.playlist.playlist.mediaList.Clear();

                int i = 0;
                // Null entries are counted too, so i is the list index of the match.
                foreach (var currPlaylist in me.playlists)
                {
                    if (currPlaylist != null)
                    {
                        if (MainActivity.LastPlayList == currPlaylist.name)
                        {
                            break;
                        }
                        else
                        {
                            i++;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
                try
                {
                    if (pl == null)
                    {
                        // With no name match, i equals Count and the first saved playlist is
                        // loaded instead.
                        if(i == me.playlists.Count)
                        {
                            i = 0;
                        }
                        if(i < me.playlists.Count)
                        {
                            // If this entry is null, reading pl.name throws. The catch logs it,
                            // and the null is still assigned below, so MediaSourceChanged shows an
                            // empty list.
                            pl = me.playlists[i];
                            // LastPlayList is only written on a name change, that is when no
                            // match was found above; the header then names the loaded playlist.
                            if(MainActivity.LastPlayList != pl.name)
                            {
                                MainActivity.LastPlayList = pl.name;
                                me.activity.RunOnUiThread(() => lbTitle.Text = me.mainActivity.PlName() + " / " + MainActivity.LastPlayList);
                            }
                        }
                    }
                }
                catch(System.Exception e)
                {
                    WriteInLogFile("ucPl :\t\t\t", "LoadPlaylist_e : \t\t" + e.ToString());
                }

                me.playlist.playlist = pl;
                this.MediaSourceChanged();
            }
        }

        /// <summary>
        /// Makes pl current and persists its name through saveSettings so the next start's
        /// LoadPlaylist finds it. pl must not be null, because its name is read unconditionally.
        /// </summary>
        public void LoadPlaylistInit(xmlPlaylist pl)
        {
            if(pl != null) WriteInLogFile("ucPl :\t\t\t", "LoadPlaylistInit_ : \t\t" + pl.name);
            else WriteInLogFile("ucPl :\t\t\t", "LoadPlaylistInit");

            MainEngine me = MainEngine.Instance;

            me.playlist.playlist = pl;
            MainActivity.LastPlayList = pl.name;
            me.mainActivity.saveSettings();
            this.MediaSourceChanged();
        }

        /// <summary>
        /// An element with children is shown as a folder row followed by one item row per child,
        /// each child linked to the element as its parent folder.
        /// </summary>
        public void AddElement(xmlPlaylistElement tempElement)
        {
            WriteInLogFile("ucPl :\t\t\t", "AddElement : \t\t" + tempElement.name);
            if (tempElement.elements.Count > 0)
            {
                AddFolder(tempElement);
                foreach (xmlPlaylistElement pli in tempElement.elements)
                {
                    AddItem(pli.mediaItem, pli, tempElement);
                }
            }
            else
            {
                AddItem(tempElement.mediaItem, tempElement);
            }
        }

        /// <summary>
        /// Runs at most once per process: InitLvplaylist is set afterwards, so later calls do
        /// nothing. It fixes the list view's layout height to its current measured height.
        /// </summary>
        public void RefreshPlaylistHeight()
        {
            MainEngine me = MainEngine.Instance;
            if(MainActivity.InitLvplaylist == false)
            {
                ViewGroup.LayoutParams layoutParams = lvPlaylist.LayoutParameters;
                double d = System.Math.Ceiling((double)lvPlaylist.MeasuredHeight);
                int height = System.Convert.ToInt16(d.ToString());
                layoutParams.Height = height;
                lvPlaylist.RequestLayout();
                MainActivity.InitLvplaylist = true;
            }
        }

        public void RefreshPlaylist()
        {
            if (adapter != null)
            {
                this.adapter.NotifyDataSetChanged();
            }
        }

        public void AddItemRange(List<mediaItem> miList)
        {
            WriteInLogFile("ucPl :\t\t\t", "AddItemRange : \t\t" + miList.Count);
            foreach (var mi in miList)
            {
                this.AddItem(mi);
            }
        }

        public void AddFolder(xmlPlaylistElement ele)
        {
            WriteInLogFile("ucPl :\t\t\t", "AddFolder : \t\t" + ele.name);
            ucListItem nli = new ucListItem(MainEngine.Instance.context);
            nli.InitElement(ele);
            linPlaylist.AddView(nli);
        }

        public void AddItem(mediaItem mi)
        {
        }

        /// <summary>
        /// The new item gets the container's current child count as its position, so it is numbered
        /// by its place in the container at the time it is added.
        /// </summary>
        public void AddItem(mediaItem mi, xmlPlaylistElement ele, xmlPlaylistElement parent)
        {
            WriteInLogFile("ucPl :\t\t\t", "AddItem : \t\t" + mi.ContentURI);
            ucListItem nli = new ucListItem(MainEngine.Instance.context);
            nli.mainEle = ele;
            nli.parentFolder = parent;
            nli.InitElement(mi, this.linPlaylist.ChildCount);
            linPlaylist.AddView(nli);
        }

        public void AddItem(mediaItem mi, xmlPlaylistElement ele)
        {
        }

        /// <summary>
        /// The model is changed at once on the calling thread, while the adapter removal and redraw
        /// are posted to the UI thread.
        /// </summary>
        public void RemoveItem(ucListItem li)
        {
            WriteInLogFile("ucPl :\t\t\t", "RemoveItem : \t\t" + li.mainMediaItem.ContentURI);

            MainEngine me = MainEngine.Instance;
            me.playlist.playlist.RemoveItem(li.mainMediaItem);
            Action action = delegate
            {
                this.adapter.Remove(li.mainMediaItem);
                this.adapter.NotifyDataSetChanged();
            };
            me.activity.RunOnUiThread(action);
        }

        /// <summary>
        /// Rebuilds the adapter from the current playlist's media list on the UI thread. A null
        /// playlist leaves the adapter empty. The catch only covers posting the action, not
        /// exceptions raised while it runs.
        /// </summary>
        public void MediaSourceChanged()
        {
            MainEngine me = MainEngine.Instance;

            try
            {
                Action action = delegate
                {
                    this.adapter.Clear();
                    if (me.playlist.playlist != null)
                    {
                        this.adapter.Add(me.playlist.playlist.mediaList);
                    }
                    this.adapter.NotifyDataSetChanged();
                };
                me.activity.RunOnUiThread(action);
            }
            catch (System.Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Empties the current playlist and the adapter, then redraws both this list and the server
        /// list. adapter.Clear runs on the calling thread; only the redraws are posted to the UI
        /// thread.
        /// </summary>
        public void ButtonEditAllPlaylistClicked(object sender, EventArgs e)
        {
            WriteInLogFile("ucPl :\t\t\t", "ButtonEditAllPlaylistClicked");
            MainEngine me = MainEngine.Instance;

            me.playlist.playlist.ClearList();

            this.adapter.Clear();
            Action refreshPlaylist = delegate
            {
                this.adapter.NotifyDataSetChanged();
            };
            me.activity.RunOnUiThread(refreshPlaylist);

            try
            {
                Action action = delegate
                {
                    me.ucServerList.adapter.NotifyDataSetChanged();
                };
                me.activity.RunOnUiThread(action);
                return;
            }
            catch (System.Exception ex)
            {
                WriteInLogFile("ucPl :\t\t\t", "ButtonEditAllPlaylistClicked : " + ex.ToString());
            }
        }

        /// <summary>
        /// Toggles delete mode. On, the button shows the close icon and editStat becomes "Delete";
        /// off, the edit icon returns and editStat goes back to "None". The icon change and list
        /// redraw are posted to the UI thread before the main activity refreshes its playlist
        /// items.
        /// </summary>
        public void ButtonEditPlaylistClicked(object sender, EventArgs e)
        {
            WriteInLogFile("ucPl :\t\t\t", "ButtonEditPlaylistClicked");
            MainEngine me = MainEngine.Instance;

            if (this.editPlaylist == true)
            {
                this.editPlaylist = false;
                Action showEditIcon = delegate
                {
                    this.btnEditPlaylist.SetImageResource(Resource.Drawable.edit);
                };
                me.activity.RunOnUiThread(showEditIcon);
                this.editStat = "None";
            }
            else
            {
                this.editPlaylist = true;
                Action showCloseIcon = delegate
                {
                    this.btnEditPlaylist.SetImageResource(Resource.Drawable.close);
                };
                me.activity.RunOnUiThread(showCloseIcon);
                this.editStat = "Delete";
            }
            Action refreshPlaylist = delegate
            {
                this.adapter.NotifyDataSetChanged();
            };
            me.activity.RunOnUiThread(refreshPlaylist);

            me.mainActivity.UpdatePlayListItems();
        }

        /// <summary>
        /// Toggles lock mode between "Lock" and "None". Unlike the edit toggle, it notifies the
        /// adapter directly on the calling thread.
        /// </summary>
        private void ButtonLockEdit(object sender, EventArgs e)
        {
            WriteInLogFile("ucPl :\t\t\t", "ButtonLockEdit");

            if (this.lockMusic == true)
            {
                this.lockMusic = false;
                this.editStat = "None";
            }
            else
            {
                this.lockMusic = true;
                this.editStat = "Lock";
            }
            this.adapter.NotifyDataSetChanged();
        }

        public void RefreshPlaylistDisplay()
        {
            MainEngine me = MainEngine.Instance;
            Action action = delegate
            {
                this.adapter.NotifyDataSetChanged();
            };
            me.activity.RunOnUiThread(action);
        }

        /// <summary>
        /// Toggles the visibility of every row whose mainEle is this same element object. Every
        /// child is cast to ucListItem, so any other view type in the container throws.
        /// </summary>
        public void HideFolder(xmlPlaylistElement ele)
        {
            WriteInLogFile("ucPl :\t\t\t", "HideFolder :\t\t" + ele.name);
            for (int i = 0; i < this.linPlaylist.ChildCount; i++)
            {
                ucListItem li = (ucListItem)this.linPlaylist.GetChildAt(i);
                if (li.mainEle == ele)
                {
                    if (li.Visibility == ViewStates.Gone)
                    {
                        li.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        li.Visibility = ViewStates.Gone;
                    }
                }
            }
        }

        /// <summary>
        /// Writes only when the log-file setting is on; routine is the tab-padded prefix that tags
        /// each line with this class.
        /// </summary>
        private void WriteInLogFile(string routine, string message)
        {
            if (MainActivity.SettingsLogFile == true)
                UserLog.WriteLine(routine + message);
        }

    }
}
