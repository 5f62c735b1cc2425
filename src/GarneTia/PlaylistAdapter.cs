/*
 * Keeps the media items shown in the playlist list view and feeds them to the list by position.
 * Items enter through Add, which skips duplicates and any item whose name does not match
 * searchStr, and each change asks the view to redraw. GetView builds or reuses a ucListItem per
 * row and marks the row that is playing. Shuffle fills ShuffleIndexCount with a random play order
 * whose first slot is the start track. GetShuffleItem then reads items through that order.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using TELLAVEL;
using Android.Graphics.Drawables;
using Android.Util;

namespace GarneTia
{
    public class PlaylistAdapter : BaseAdapter<mediaItem>
    {
        /// <summary>
        /// Counts GetView calls: it rises by one for each row drawn and is never reset here.
        /// </summary>
        public int countplaylist = 0;
        private Context context;
        public MainActivity mainActivity;
        public List<mediaItem> Items;
        public string searchStr = "";
        public int playingIndex = -1;
        /// <summary>
        /// Shuffle order, one slot per item: each value is an index into Items, and slot 0 is the
        /// track shuffling started from.
        /// </summary>
        public List<int> ShuffleIndexCount = new List<int> ();

        public PlaylistAdapter (Context context, int textViewResourceId)
        {
            WriteInLogFile ("PLA : \t\t\t", "PLA");
            Items = new List<mediaItem> ();
            this.context = context;
        }

        /// <summary>
        /// An item goes in only if it is not already in Items and its name matches searchStr. The
        /// redraw is posted through RunOnUiThread, so a caller on another thread can add items.
        /// Outside the first start the list also scrolls to the item's position.
        /// </summary>
        public void Add (mediaItem item)
        {
            MainEngine me = MainEngine.Instance;

            if (!Items.Contains (item) && Search (searchStr, item)) {
                Items.Add (item);
                me.activity.RunOnUiThread (() => {
                    NotifyDataSetChanged ();
                });
            }
            if (MainActivity.FirstStart == false) {
                int pos = Items.IndexOf (item);
                me.ucPlaylist.ScrollSmoothToPosition (pos);
            }

        }

        public void Remove (mediaItem item)
        {
            WriteInLogFile ("PLA : \t\t\t", "Remove :\t\t" + item.ContentURI);
            WriteInLogFile ("PLA : \t\t\t", "Remove :\t\t" + item.Name);
            Items.Remove (item);
        }

        /// <summary>
        /// Adds items one at a time through Add. A redraw is also posted every 25th item (items 25,
        /// 50, 75, ...), since count goes back to 0 after each one. If one item throws, the
        /// exception is logged and the loop goes on with the next item.
        /// </summary>
        public void Add (List<mediaItem> items)
        {
            MainEngine me = MainEngine.Instance;
            WriteInLogFile ("PLA : \t\t\t", "AddItems :\t\t" + items.Count);
            int count = 0;
            foreach (mediaItem item in items) {
                count++;
                if (count >= 25) {
                    WriteInLogFile ("PLA : \t\t\t", "AddItem RefreshData");
                    me.activity.RunOnUiThread (() => {
                        NotifyDataSetChanged ();
                    });
                    count = 0;
                }
                try {
                    Add (item);
                    WriteInLogFile ("PLA : \t\t\t", "AddItem :\t\t" + item.Name + " : " + item.ContentURI);
                } catch (Exception ex) {
                    WriteInLogFile ("PLA : \t\t\t", "AddItem :\t\t" + ex.ToString ());
                }
            }
        }

        /// <summary>
        /// Empties the list in place and posts a redraw. When Items is null nothing happens.
        /// </summary>
        public void Clear ()
        {
            WriteInLogFile ("PLA : \t\t\t", "ClearItems :");
            MainEngine me = MainEngine.Instance;
            if (Items != null) {
                Items.Clear ();
                me.activity.RunOnUiThread (() => {
                    NotifyDataSetChanged ();
                });
            }
        }

        /// <summary>
        /// Removes every item whose name does match str. Matches are collected first and removed in
        /// a second loop, because removing from a List while a foreach walks it throws
        /// InvalidOperationException. Unlike Add and Clear, the redraw here is not posted through
        /// RunOnUiThread.
        /// </summary>
        public void SearchRemove (string str)
        {
            WriteInLogFile ("PLA : \t\t\t", "SearchRemove :\t\t" + str);
            List<mediaItem> removeList = new List <mediaItem> ();
            foreach (mediaItem item in Items) {
                if (Search (str, item)) {
                    removeList.Add (item);
                }
            }
            foreach (mediaItem mi in removeList) {
                Items.Remove (mi);
            }
            NotifyDataSetChanged ();
        }

        public mediaItem Getitem (int position)
        {
            WriteInLogFile ("PLA : \t\t\t", "Getitem :\t\t" + position + " :/: " + Items.Count);

            lock (Items) {
                if (position <= Items.Count) {
                    return Items [position];
                } else {
                    return Items [Items.Count];
                }
            }
        }



        public override long GetItemId (int position)
        {
            WriteInLogFile ("PLA : \t\t\t", "GetitemId :\t\t" + position);
            return position;
        }

        /// <summary>
        /// Reads under a lock on the Items list itself, like Count below.
        /// </summary>
        public override mediaItem this [int position] {
            get {
                WriteInLogFile ("PLA : \t\t\t", "mediaItem :\t\t" + position);

                lock (Items) {
                    return Items [position];

                } 
            }
        }

        public override int Count {
            get {
                lock (Items) {
                    return Items.Count;
                }
            }
        }

        /// <summary>
        /// A recycled convertView is cast to ucListItem and filled again for the new position. Only
        /// when there is none is a new row built. If building a new row throws, null is returned.
        /// Any later exception is logged and the view is returned as it stands.
        /// </summary>
        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            countplaylist ++;

            MainEngine me = MainEngine.Instance;
            me.ucPlaylist.RefreshPlaylistHeight ();

            var view = (ucListItem)convertView;
            try {
                if (convertView == null) {
                    try {
                        view = new ucListItem (context);
                        view.InitElement (Items [position], position);
                    } catch (Exception ex) {
                        Linn.UserLog.WriteLine ("SetView::Exception -> " + ex);
                        return null;
                    }
                } else {
                    view.InitElement (Items [position], position);
                }
                view.SwitchEditStat (me.ucPlaylist.editStat);
                if (me.currentMediaItem != null) {
                    // A row counts as playing only when the URI matches and its position equals
                    // the playlist's currentIndex. A second copy of the same track at another
                    // position therefore stays unmarked.
                    if ((me.currentMediaItem.ContentURI == Items [position].ContentURI) && me.playlist.currentIndex == position) {
                        view.IsPlayingItem (true);
                    } else {
                        view.IsPlayingItem (false);
                    }
                } else {
                    view.IsPlayingItem (false);
                }
            } catch (Exception ex) {
                WriteInLogFile ("PLA : \t\t\t", "GetView :\t\t" + ex.ToString ());
                WriteInLogFile ("PLA : \t\t\t", "GetView :\t\t" + position);
            }
            return view;
        }

        /// <summary>
        /// The match is a case-insensitive substring test on the item's name.
        /// </summary>
        public bool Search (string str, mediaItem item)
        {
            if (item.Name.ToLower ().Contains (str.ToLower ())) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for a position at or past the end.
        /// </summary>
        public mediaItem GetMediaItem (int position)
        {
            WriteInLogFile ("PLA : \t\t\t", "GetMediaItem :\t\t" + position);
            MainEngine me = MainEngine.Instance;
            if (position < Items.Count) {
                return Items [position];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Does nothing when startIndex is -1 or the list is empty. With shuffle on, currentIndex
        /// is set to 0 so that it points at slot 0, the start track.
        /// </summary>
        public void Shuffle (int startIndex, bool SendNextTrack)
        {
            MainEngine me = MainEngine.Instance;
            WriteInLogFile ("PLA : \t\t\t", "Shuffle It :\t" + startIndex);
            Random r = new Random ();
            if (startIndex == -1 || Items.Count == 0) {
                return;
            }
            mediaItem itemToRemove = new mediaItem ();
            mediaItem itemToRemove2 = Items [startIndex];

            try {
                // The order is rebuilt from scratch: it is cleared, then filled with -1 as the
                // marker for an empty slot.
                ShuffleIndexCount.Clear ();
                Random rnd = new Random ();

                int min = 0;
                // One slot per item: slot 0 holds startIndex, and the other slots draw distinct
                // values from 0 to max-1. Example: with 5 items and startIndex 3, max is 5, and
                // slots 1 to 4 take 0, 1, 2 and 4 in some order.
                int max = Items.Count;
                for (int i = 0; i < max; i++) {
                    ShuffleIndexCount.Add (-1);
                }
                for (int i = 0; i < max; i++) {
                    if (i == 0) {
                        ShuffleIndexCount [i] = startIndex;
                        if (me.playlist.isShuffle == true) {
                            me.playlist.currentIndex = i;
                        }
                    } else {
                        // Draws are repeated until they hit a value not yet used. This always
                        // ends, because max-1 slots draw from max values and startIndex is already
                        // taken.
                        int index = rnd.Next (min, max);
                        while (ShuffleIndexCount.Contains (index)) {
                            index = rnd.Next (min, max);
                        }
                        ShuffleIndexCount [i] = index;
                    }
                }


            } catch (Exception ex) {
                WriteInLogFile ("PLA:: \t\t\t", "Shuffle::\t\t" + ex.ToString ());
            } 
            if (SendNextTrack == true && ShuffleIndexCount.Count > 1) {
                // The next shuffled track is sent to the server only when there is a slot 1, that
                // is, when Items holds at least two tracks.
                if ((Items [ShuffleIndexCount [1]]) != null) {
                    me.SendNextTrackToServer (Items [ShuffleIndexCount [1]], "UPNP");
                }
            }
        }

        /// <summary>
        /// Maps a shuffle slot to its item: slot i gives Items[ShuffleIndexCount[i]].
        /// </summary>
        public mediaItem GetShuffleItem (int index)
        {
            WriteInLogFile ("PLA : \t\t\t", "GetShuffleItem :\t\t" + index);
            MainEngine me = MainEngine.Instance;

            if (index <= ShuffleIndexCount.Count) {
                return Items [ShuffleIndexCount [index]];
            }
            return null;
        }

        /// <summary>
        /// Compares with == and returns the first matching position. When nothing matches it
        /// returns Items.Count; for example, 3 with three items.
        /// </summary>
        public int GetItemIndex (mediaItem mi)
        {
            WriteInLogFile ("PLA : \t\t\t", "GetItemIndex :\t\t" + mi.ContentURI);
            int count = 0;
            foreach (mediaItem m in Items) {
                if (m == mi) {
                    return count;
                }
                count ++;
            }
            return count;
        }

        /// <summary>
        /// Writes only while the log-file setting is on.
        /// </summary>
        public void WriteInLogFile (string routine, string message)
        {
            if (MainActivity.SettingsLogFile == true) {
                Linn.UserLog.WriteLine (routine + message);
            }
        }
    }
}
