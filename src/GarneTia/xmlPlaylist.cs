/*
 * Holds playback state and the saved playlist model. csPlaylist keeps the current index and the
 * shuffle and repeat flags. It steps that index forward or back within either the playlist
 * adapter's Items or the server list's PlayingList, chosen by the engine's isDirectPlay flag. It
 * also looks up the next song through those adapters, using the shuffle order when shuffle is on.
 * xmlPlaylist is the XML-serializable list of media items. Its server row views are excluded from
 * serialization and are used to mark which row is playing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using System.Timers;
using TELLAVEL;

namespace GarneTia
{
    public class csPlaylist
    {
        /// <summary>
        /// Position in the current list, or in the shuffle order when shuffle is on; -1 means
        /// nothing has been chosen yet.
        /// </summary>
        public int currentIndex = -1;
        public string currentSong;
        public string currentArtist;
        public string currentAlbum;
        public string name;
        public mediaItem playingItem;
        public mediaItem currentMediaItem;
        public bool isPlaying = false;
        public bool isShuffle = false;
        public bool isRepeat = false;
        public bool isRepeatOne = false;
        public bool isLastTrack = false;
        public bool isShuffleChanged = false;
        public bool isLocalPlaylist = true;

        public List<mediaItem> shuffledList = new List<mediaItem> ();
        public List<int> shuffledListIndex = new List<int> ();
        public xmlPlaylist playlist = new xmlPlaylist ();

        public csPlaylist ()
        {

        }

        /// <summary>
        /// Appends under a lock on the playlist object.
        /// </summary>
        public void AddItem (mediaItem mi)
        {
            MainEngine  me = MainEngine.Instance;
            lock (playlist) {
                playlist.mediaList.Add (mi);
            }
        }

        public void RemoveItem (mediaItem mi)
        {
            lock (playlist) {
            }
        }

        public void RemoveItemAt (int position)
        {
            lock (playlist) {
            }
        }

        public void ShufflePlaylist ()
        {
        }

        /// <summary>
        /// Takes the track at the current shuffle slot and sets currentIndex to that track's
        /// position in the unshuffled list. It then sends the track after it to the player in UPnP
        /// mode, or the same track when it is last. Example with 5 items and order [3,0,4,1,2]: at
        /// slot 1 the track is item 0, so currentIndex becomes 0 and item 1 is sent. At slot 2 the
        /// track is item 4, the last one, so item 4 itself is sent.
        /// </summary>
        public void SetPlayIndexBack ()
        {
            MainEngine me = MainEngine.Instance;
            if (me.isDirectPlay == false) {
                if (me.ucPlaylist.adapter.Items.Count == 0) {
                    return;
                }
                // The slot is read from the engine's playlist currentIndex, while the result is
                // written to this instance's currentIndex.
                mediaItem track = me.ucPlaylist.adapter.Items [me.ucPlaylist.adapter.ShuffleIndexCount [me.playlist.currentIndex]];
                int newIndex = me.ucPlaylist.adapter.Items.IndexOf (track);
                if ((newIndex + 1) < me.ucPlaylist.adapter.Items.Count) {
                    track = me.ucPlaylist.adapter.Items [newIndex + 1];
                }
                currentIndex = newIndex;

                if ((TA_Net_API.net_api != null) && (track != null) && TA_Net_API.PlayMode == "UPNP") {
                    TA_Net_API.net_api.SendURL (track.ContentURI, 1, track.Name, track.MimeType (),"UPNP");
                }
            } else {
                if (me.ucServerList.adapter.PlayingList.Count == 0) {
                    return;
                }
                mediaItem track = me.ucServerList.adapter.PlayingList [me.ucServerList.adapter.ShuffleIndexCount [me.playlist.currentIndex]];
                int newIndex = me.ucServerList.adapter.PlayingList.IndexOf (track);
                if ((newIndex + 1) < me.ucServerList.adapter.PlayingList.Count) {
                    track = me.ucServerList.adapter.PlayingList [newIndex + 1];
                }
                currentIndex = newIndex;
                if ((TA_Net_API.net_api != null) && (track != null) && TA_Net_API.PlayMode == "UPNP") {
                    TA_Net_API.net_api.SendURL (track.ContentURI, 1, track.Name, track.MimeType (),"UPNP");
                }
            }
        }

        /// <summary>
        /// Returns the song index steps from currentIndex. This happens only when the focus is on
        /// the server list or the playlist; otherwise it returns null. Without direct play it reads
        /// the playlist adapter, in shuffle order when shuffle is on. In direct play, index 0 uses
        /// the server list's playing-item getters and other offsets use its media-item getters.
        /// </summary>
        public mediaItem GetNextSongs (int index)
        {
            MainEngine me = MainEngine.Instance;
            try {
                if ((me.currentFocus == MainEngine.FOCUS_SL) || (me.currentFocus == MainEngine.FOCUS_PL)) {
                    if (me.isDirectPlay == false) {
                        isLastTrack = false;
                        if (me.playlist.isShuffle == true) {
                            return (me.ucPlaylist.adapter.GetShuffleItem (currentIndex + index));
                        } else {
                            return (me.ucPlaylist.adapter.Getitem (currentIndex + index));
                        }
                    } else {
                        isLastTrack = false;

                        me.activity.RunOnUiThread (() => {
                            me.ucServerList.adapter.NotifyDataSetChanged ();
                        });

                        if (me.playlist.isShuffle == true) {
                            if (index == 0) {
                                return (me.ucServerList.adapter.GetShufflePlayingMediaItem (currentIndex + index));
                            } else {
                                return (me.ucServerList.adapter.GetShuffleMediaItem (currentIndex + index));
                            }
                        } else {
                            
                            if (index == 0) {
                                return (me.ucServerList.adapter.GetPlayingMediaItem (currentIndex + index));
                            } else {
                                return (me.ucServerList.adapter.GetMediaItem (currentIndex + index));
                            }
                        }
                    }
                    } else {
                        return null;
                    }
            } 
            catch (Exception ex) {
                // Any exception during the lookup is treated as running out of songs: isLastTrack
                // becomes true and null is returned.
                Linn.UserLog.WriteLine ("GetNextSong : " + ex.ToString ());
                isLastTrack = true;
                return null;
            }
        }

        /// <summary>
        /// Direct play counts against the server list's PlayingList; otherwise it counts against
        /// the playlist adapter's Items.
        /// </summary>
        public void IncPlayIndex ()
        {
            MainEngine me = MainEngine.Instance;
            if (me.isDirectPlay == true) {
                // The index rises to the last item. From the last item repeat wraps it to 0;
                // without repeat it stays there.
                if (currentIndex < me.ucServerList.adapter.PlayingList.Count - 1) {
                    currentIndex++;
                } else {
                    if (isRepeat == true) {
                        currentIndex = 0;
                    }
                }
            } else {
                if (currentIndex < me.ucPlaylist.adapter.Items.Count - 1) {
                    currentIndex++;
                } else {
                    if (isRepeat == true) {
                        currentIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// The last index is Count - 1, so with repeat on and an empty list the index becomes -1.
        /// </summary>
        public void DecPlayIndex ()
        {
            MainEngine me = MainEngine.Instance;
            try {
                // Stepping back from 0 with repeat jumps to the last item. Without repeat the index
                // stays at 0.
                if (currentIndex > 0) {
                    currentIndex--;
                } else {
                    if (isRepeat == true) {
                        if (me.isDirectPlay) {
                            currentIndex = me.ucServerList.adapter.PlayingList.Count - 1;
                        } else {
                            currentIndex = me.ucPlaylist.adapter.Items.Count - 1;
                        }
                    }
                }
            } catch (Exception ex) {
                Linn.UserLog.WriteLine ("DecPlayIndex : " + ex.ToString ());
            }
        }
    }

    /// <summary>
    /// Only name and mediaList are written by XmlSerializer; the row views are marked to be
    /// skipped.
    /// </summary>
    [Serializable]
    public class xmlPlaylist
    {
        public string name;
        public List<mediaItem> mediaList = new List<mediaItem> ();
        [XmlIgnoreAttribute]
        public List<ucPlayListItem> serverPlayList = new List<ucPlayListItem> ();

        public xmlPlaylist ()
        {
            WriteInLogFile ("xmPlLi :\t\t\t","xmlPlaylist");
        }

        public void ClearList ()
        {
            WriteInLogFile ("xmPlLi :\t\t\t", "ClearList");
            mediaList.Clear ();
        }

        /// <summary>
        /// Returns null for a position at or past the end.
        /// </summary>
        public mediaItem GetItem (int position)
        {
            WriteInLogFile ("xmPlLi :\t\t\t", "GetItem :\t\t" + position);
            MainEngine me = MainEngine.Instance;
            if (position < mediaList.Count) {
                return mediaList [position];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Removes only the first entry that is == to delItem. The method returns right after
        /// Remove, so the foreach never continues over the changed list, which would throw.
        /// </summary>
        public void RemoveItem (mediaItem delItem)
        {
            WriteInLogFile ("xmPlLi :\t\t\t", "RemoveItem :\t\t" + delItem.ContentURI);
            foreach (mediaItem mi in mediaList) {
                if (delItem == mi) {
                    mediaList.Remove (mi);
                    return;
                }
            }
        }

        public int GetCount ()
        {            
            return mediaList.Count;
        }

        /// <summary>
        /// Queues a reset of every row's playing mark on the UI thread, then marks row index-1 when
        /// index-1 is above 0 and index is within the rows. RunOnUiThread runs the action at once
        /// on the UI thread and posts it otherwise, so the marks keep this order. Example with 5
        /// rows and index 3: all rows are cleared, row 2 is marked, and row 3's item is returned.
        /// An index past the rows returns null.
        /// </summary>
        public mediaItem GetDirectPlayListItem (int index)
        {
            WriteInLogFile ("xmPlLi :\t\t\t", "GetDirectPlayListItem :\t\t" + index);
            MainEngine me = MainEngine.Instance;
            foreach (ucPlayListItem sli in serverPlayList) {
                me.activity.RunOnUiThread (() => {
                    sli.IsPlayingItem (false);
                });
            }
            if ((index - 1) > 0) {
                if (index < serverPlayList.Count) {
                    me.activity.RunOnUiThread (() => {
                        serverPlayList [index - 1].IsPlayingItem (true);
                    });
                }
            }
            if (index < serverPlayList.Count) {
                return serverPlayList [index].mainMediaItem;
            } else {
                return null;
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
