/*
 * An Android list adapter that shows TELLAVEL.dbItem rows from either the full Items list or the
 * filtered SearchItems list, chosen by the static ucServerList.isSearch flag. GetView fills reused
 * or new ucServerListItem rows and, while MainEngine has ServerBrowseBack set, calls BrowseBack to
 * scroll to the last saved history position. The adapter also keeps a play queue: InitPlayingItems
 * copies non-folder media items from the browser database into PlayingList and PlayingURLList, and
 * Shuffle builds ShuffleIndexCount as a random order of PlayingList indexes. The Get*MediaItem
 * methods read that queue by direct or shuffled position, and two of them move the IsPlaying mark
 * in Items to the row with the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using Linn;

namespace GarneTia
{
    /// <summary>
    /// Count, the indexer and GetView all switch on ucServerList.isSearch, so that flag has to stay
    /// the same between the list view asking for Count and asking for rows, or positions index the
    /// other list.
    /// </summary>
    public class ServerAdapter : BaseAdapter<TELLAVEL.dbItem>
    {
        /// <summary>
        /// The full row list; BrowseBack, the playing marks and the bounds check in
        /// GetItemMediaItem read this list even while a search is shown.
        /// </summary>
        public List<TELLAVEL.dbItem> Items = new List<TELLAVEL.dbItem>();
        /// <summary>
        /// Rows that match ucServerList.searchStr; Add is the only method here that fills it.
        /// </summary>
        public List<TELLAVEL.dbItem> SearchItems = new List<TELLAVEL.dbItem>();

        /// <summary>
        /// Play order built by Shuffle: each slot holds an index into PlayingList, not into Items.
        /// </summary>
        public List<int> ShuffleIndexCount = new List<int>();
        /// <summary>
        /// Content URIs, each at the same index as its PlayingList entry.
        /// </summary>
        public List<string> PlayingURLList = new List<string>();
        /// <summary>
        /// The play queue of non-folder media items, filled by InitPlayingItems.
        /// </summary>
        public List<TELLAVEL.mediaItem> PlayingList = new List<TELLAVEL.mediaItem>();

        int countcounter;
        int counter;
        Context context;
        int temp_count;

        /// <summary>
        /// Only the context is kept; GetView uses it to create new row views.
        /// </summary>
        public ServerAdapter(Context context, int textViewResourceId)
        {
            WriteInLogFile("SeAd", "");

            this.context = context;
        }

        /// <summary>
        /// Adds to SearchItems only, and only when the item is not already there and Search finds
        /// the current search text in it; Items is not touched.
        /// </summary>
        public void Add(TELLAVEL.dbItem item)
        {
            if (!this.SearchItems.Contains(item) && !this.SearchItems.Contains(item))
            { 
                if(Search(ucServerList.searchStr,item))
                {
                    this.SearchItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Empties both row lists and tells the list view to redraw, so Count is 0 in either mode.
        /// The play queue and shuffle order are left as they are.
        /// </summary>
        public void Clear()
        {
            WriteInLogFile("SeAd :\t\t\t", "Clear");
            Items.Clear();
            SearchItems.Clear();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Reads from the list the current mode shows; a position outside that list throws from the
        /// List indexer.
        /// </summary>
        public TELLAVEL.dbItem Getitem(int position)
        {
            WriteInLogFile("SeAd :\t\t\t", "GetItem :\t\t" + position);
            if (ucServerList.isSearch)
            {
                lock (SearchItems)
                    return SearchItems[position];
                 
            }
            else
            {
                lock (Items)
                    return Items[position];
            }
        }


        /// <summary>
        /// The row position doubles as the id, so an id names a different row once the list
        /// changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position; 
        }

        /// <summary>
        /// Takes the lock of the list it reads, the same object Count locks.
        /// </summary>
        public override TELLAVEL.dbItem this[int position]
        {
            get
            {
                if (ucServerList.isSearch)
                {
                    lock (SearchItems)
                    {
                        WriteInLogFile("SeAd :\t\t\t", "dbItem :\t\t" + this.Items.Count);
                        return SearchItems[position];
                    }
                }
                else
                {
                    lock (Items)
                    {
                        WriteInLogFile("SeAd :\t\t\t", "dbItem :\t\t" + this.Items.Count);
                        return Items[position];
                    }
                }
            }
        }
        /// <summary>
        /// Returns the size of the list the current mode shows; temp_count only records the last
        /// size returned.
        /// </summary>
        public override int Count
        {
            get
            {
                if (ucServerList.isSearch)
                {
                    lock (SearchItems)
                    {
                        if (temp_count != SearchItems.Count)
                        {
                            temp_count = SearchItems.Count;
                        }
                        return SearchItems.Count;
                    }
                }
                else
                {
                    lock (Items)
                    {
                        if (temp_count != Items.Count)
                        {
                            temp_count = Items.Count;
                        }
                        return Items.Count;
                    }
                }
            }
        }

        /// <summary>
        /// Reuses convertView when the list view offers one, otherwise creates a ucServerListItem;
        /// either way InitElement fills it with the row at position and the list's editStat. If
        /// creating the new row fails, null is returned; later failures are logged and the current
        /// convertView is returned.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            counter++;
            MainEngine mE = MainEngine.Instance;

 
            // The cast takes every recycled view to be a ucServerListItem, which holds while this
            // adapter creates all its rows.
            ucServerListItem view = (ucServerListItem)convertView;
            try 
            {
                if (convertView == null)
                {
                    try
                    {
                        view = new ucServerListItem(context);
                        if (ucServerList.isSearch)
                        {
                            view.InitElement(this.SearchItems[position], position, mE.ucServerList.editStat);
                        }
                        else
                        {
                            view.InitElement(this.Items[position], position, mE.ucServerList.editStat);
                        }
                        convertView = view;
                    }
                    catch (Exception e)
                    {
                        UserLog.WriteLine("SetView:Exception -> " + e);
                        return null;
                    }
                }
                else
                {
                    if (ucServerList.isSearch)
                    {
                        view.InitElement(this.SearchItems[position], position, mE.ucServerList.editStat);
                    }
                    else
                    {
                        view.InitElement(this.Items[position], position, mE.ucServerList.editStat);
                    }
                    convertView = view;
                }
                // Each drawn row retries BrowseBack while ServerBrowseBack stays set, so the
                // scroll can wait until enough rows are loaded.
                if (mE.ServerBrowseBack)
                {
                    BrowseBack();
                }
            }
            catch (Exception e)
            {
                WriteInLogFile("SeAd :\t\t\t", "GetView :\t\t" + e.ToString());
                WriteInLogFile("SeAd :\t\t\t", "GetView :\t\t" + position.ToString());
            }
            
            return convertView;
        }

        /// <summary>
        /// Treats the last BrowserHistory entry as the top of a stack. If Items already reaches its
        /// saved position, it scrolls there, pops the entry and clears ServerBrowseBack; otherwise
        /// it scrolls to Items.Count and leaves flag and entry set for the next GetView. Example: a
        /// saved position of 40 with 25 items scrolls to 25 and waits; with 41 items it scrolls to
        /// 40 and stops.
        /// </summary>
        public void BrowseBack()
        {
            WriteInLogFile("SeAd :\t\t\t", "BrowseBack");
            MainEngine mE = MainEngine.Instance;
            if (mE.ServerBrowseBack && mE.BrowserHistory != null)
            {
                if(mE.BrowserHistory.Count > 0)
                { 
                    if (this.Items.Count > mE.BrowserHistory[mE.BrowserHistory.Count - 1].positionItem)
                    {
                        mE.ucServerList.ScrollSmoothToPosition(mE.BrowserHistory[mE.BrowserHistory.Count - 1].positionItem);
                        mE.BrowserHistory.RemoveAt(mE.BrowserHistory.Count - 1);
                        mE.ServerBrowseBack = false;
                    }
                    else if(this.Items.Count <= mE.BrowserHistory[mE.BrowserHistory.Count - 1].positionItem)
                    {
                        mE.ucServerList.ScrollSmoothToPosition(this.Items.Count);
                        
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring test over Name, Interpret and album in that order; null
        /// fields are skipped. An empty str matches any item with at least one of these fields set,
        /// and str itself must not be null.
        /// </summary>
        public bool Search(string str, TELLAVEL.dbItem item)
        {
            if (item.Name != null && item.Name.ToLower().Contains(str.ToLower()))
            {
                return true;
            }
            else if (item.Interpret != null && item.Interpret.ToLower().Contains(str.ToLower()))
            {
                return true;
            }
            else if (item.album != null && item.album.ToLower().Contains(str.ToLower()))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the queue entry at position and moves the playing mark to the first row in Items
        /// with the same name. A position past the queue returns null and leaves the marks alone; a
        /// negative one throws.
        /// </summary>
        public TELLAVEL.mediaItem GetPlayingMediaItem(int position)
        {
            WriteInLogFile("SeAd :\t\t\t", "GetPlayingMediaItem :\t" + position.ToString());
            if (position < PlayingList.Count)
            {
                TELLAVEL.mediaItem retUItem = PlayingList[position];
                setDeselectedItem();
                setSelectedItem(Items.FindIndex(i => i.Name == retUItem.Name));
                return retUItem;
            }
            else
            {
                return null;
            }            
        }

        /// <summary>
        /// Like GetPlayingMediaItem, but position is a shuffle slot. Example: with
        /// ShuffleIndexCount [2, 0, 1], position 1 returns PlayingList[0].
        /// </summary>
        public TELLAVEL.mediaItem GetShufflePlayingMediaItem(int position)
        {
            WriteInLogFile("PLA : \t\t\t", "GetShufPlaitem :\t\t" + position.ToString());
            lock (ShuffleIndexCount)
            {
                if (position < ShuffleIndexCount.Count)
                {
                    // Maps a shuffle slot to a PlayingList item, then marks the row of that name.
                    TELLAVEL.mediaItem retUItem = PlayingList[ShuffleIndexCount[position]];
                    // FindIndex returns the first row of that name, so if the folder holds
                    // duplicates the highlight goes to the earliest copy.
                    int posPlayingItem = Items.FindIndex(i => i.Name == retUItem.Name);
                    setDeselectedItem();
                    setSelectedItem(posPlayingItem);
                    return PlayingList[ShuffleIndexCount[position]];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Looks up a shuffle slot without touching the playing marks.
        /// </summary>
        public TELLAVEL.mediaItem GetShuffleMediaItem(int position)
        {
            WriteInLogFile("PLA : \t\t\t", "GetShufitem :\t\t" + position.ToString());
            lock (ShuffleIndexCount)
            {
                if (position < ShuffleIndexCount.Count)
                {
                    return PlayingList[ShuffleIndexCount[position]];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Direct queue lookup that leaves the playing marks alone.
        /// </summary>
        public TELLAVEL.mediaItem GetMediaItem(int position)
        {
            MainEngine mE = MainEngine.Instance;
            if (position < PlayingList.Count)
            {
                return PlayingList[position];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The bounds check uses Items.Count while the read goes to the browser database at the
        /// same position, so both have to hold the rows in the same order.
        /// </summary>
        public TELLAVEL.mediaItem GetItemMediaItem(int position)
        {
            MainEngine mE = MainEngine.Instance;

            if(position < Items.Count)
            {
                return mE.upnpBrowser.GetDB().GetMediaItem(position);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Clears IsPlaying on every row of Items so that at most one row is marked after
        /// setSelectedItem.
        /// </summary>
        public void setDeselectedItem()
        {
            foreach(TELLAVEL.dbItem item in Items)
            {
                item.IsPlaying = false;
            }
        }

        public void setSelectedItem(int position)
        {
            // A position of -1, from a track not in the folder shown, marks no row.
            if (position >= 0 && position < Items.Count)
            {
                Items[position].IsPlaying = true;
            }         
        }



        /// <summary>
        /// Every log call in this class except one goes through here, so SettingsLogFile switches
        /// them off; the failed-row path in GetView writes through UserLog directly.
        /// </summary>
        public void WriteInLogFile(string routine, string message)
        {
            if (MainActivity.SettingsLogFile == true)
            {
                UserLog.WriteLine(routine + message);
            }
        }

        /// <summary>
        /// Clears both queue lists together so they stay index-aligned; ShuffleIndexCount is left
        /// as is and only matches the queue again after Shuffle rebuilds it.
        /// </summary>
        public void ClearPlayingItems()
        {
            PlayingURLList.Clear();
            PlayingList.Clear();
        }


        public void InitPlayingItems()
        {
            WriteInLogFile("PLA : \t\t\t", "InitPlayingItems :"); 
            try
            {
                MainEngine mE = MainEngine.Instance;
                // Entries are appended without clearing first, so ClearPlayingItems must run
                // before this to avoid a doubled queue. PlayingList and PlayingURLList are kept
                // index-aligned. Folder rows are left out, so a queue index is not a row index.
                if (Items.Count != 0)
                {
                    for (int i = 0; i < Items.Count; i++)
                    {
                        // Reads the database by row index, relying on it holding rows in the same
                        // order as Items.
                        TELLAVEL.mediaItem tempItem = mE.upnpBrowser.GetDB().GetMediaItem(i);
                        try
                        {
                            WriteInLogFile("PLA : \t\t\t", "InPlIt : " + tempItem.Name + " : " + tempItem.ContentURI);
                        }
                        catch(Exception e)
                        {
                            WriteInLogFile("PLA : \t\t\t", "InPlItEx : " + e.ToString());
                        }
                        // A failed log line does not stop the loop; folder entries are skipped
                        // only after logging.
                        if (tempItem.folder) continue;
                        PlayingList.Add(tempItem);
                        PlayingURLList.Add(tempItem.ContentURI);
                    }
                }
            }
            catch (Exception e)
            {
                WriteInLogFile("PLA : \t\t\t", "InitPlayingItems:\t"+e.ToString());
            }
        }

        

        /// <summary>
        /// Builds ShuffleIndexCount as a play order over PlayingList indexes, with startIndex
        /// always in slot 0. The order has one slot per PlayingList entry.
        /// </summary>
        public void Shuffle(int startIndex, bool SendNextTrack)
        {
            MainEngine mE = MainEngine.Instance;
            WriteInLogFile("PLA : \t\t\t", "Shuffle Pl :\t" + startIndex.ToString());
            // Read before the try, so a startIndex outside PlayingList throws to the caller rather
            // than being logged.
            TELLAVEL.mediaItem retMediaItem = this.PlayingList[startIndex];
            try
            {
                ShuffleIndexCount.Clear();
                // The order is sized to PlayingList. For example, 5 items give 5 slots:
                // startIndex plus the other 4 indexes in random order.
                Random rnd1 = new Random();
                int start = 0;
                int end = PlayingList.Count;
                int count;
                for (count = 0; count < end; count++)
                {
                    ShuffleIndexCount.Add(-1);
                }
                for (count = 0; count < end; count++)
                {
                    if (count == 0)
                    {
                        ShuffleIndexCount[count] = startIndex;
                        // In shuffle mode the playlist's current position becomes slot 0, which
                        // holds the start item.
                        if(mE.playlist.isShuffle == true)
                        {
                            mE.playlist.currentIndex = count;
                        }
                    }
                    else
                    {
                        // Draws from 0 to end-1 until it finds an index not yet used. startIndex is
                        // already taken, so the random slots fill the other end-1 values.
                        int index = rnd1.Next(start, end);
                        while (ShuffleIndexCount.Contains(index))
                        {
                            index = rnd1.Next(start, end);
                        }
                        ShuffleIndexCount[count] = index;
                    }
                }
            }
            catch (System.Exception e)
            {
                WriteInLogFile("PLA:: \t\t\t", "Shuffle::\t\t" + e.ToString());
            }
            // Slot 1 is the first track after the start item, so sending the next track needs at
            // least two slots, which means at least two items in PlayingList.
            if(SendNextTrack == true && ShuffleIndexCount.Count > 1)
            {
                // Sends the item in slot 1, the track after the start item, to the server as the
                // next track over UPNP.
                if (PlayingList[ShuffleIndexCount[1]] != null)
                {
                    mE.SendNextTrackToServer(PlayingList[ShuffleIndexCount[1]], "UPNP");
                }
            }
        }

        
    }
}
