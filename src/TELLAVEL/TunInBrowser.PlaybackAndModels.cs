/*
 * Drives track-by-track playback over the shared Items list, turns an item's JSON stream list into
 * one chosen playback URL, and defines the JSON model classes for the browser's responses.
 * GetNextInfoSong and GetNextSong resolve an offset against PlayIndex. They skip entries that
 * cannot play by moving PlayIndex on a worker thread and retrying. Near the end of the loaded list
 * they queue a delayed background page request, guarded by LoadPages. IncrementPlayIndex and
 * DecreasePlayIndex are the only shown writers of PlayIndex. GetStreams fills an item's RancList
 * and then picks one entry by the quality setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace TELLAVEL
{
    public partial class TunInBrowser
    {
        /// <summary>
        /// Static, so every TunInBrowser instance shares one event list; each EventItems pairs
        /// start and stop text with a hash.
        /// </summary>
        public static List<EventItems> EventList = new List<EventItems>();
        /// <summary>
        /// Static value shared by all instances, starting at 6.
        /// </summary>
        public static int DeezerSkips = 6;
        /// <summary>
        /// An empty string means no URL is known; SetSkip does nothing until DeezerSkipURL holds a
        /// non-empty value.
        /// </summary>
        public static string DeezerSkipStatusURL = "";
        public static string DeezerSkipURL = "";
        /// <summary>
        /// Static flag shared by all instances, false at start.
        /// </summary>
        public static bool IsQobuz = false;

        /// <summary>
        /// get informationen about the next song.
        /// </summary>
        /// <param name="index">if user press skip thats should the next index!</param>
        /// <returns></returns>
        public VTunerItem GetNextInfoSong(int index, bool SendNextTrack)
        {
            WriteInLogFile("ucTuIn :\t\t\t", "GetNextInfoSong :\t\t" + index + "  /  " + SendNextTrack.ToString() + "  /  " + Items.Count);

            // index is an offset from the current PlayIndex, not an absolute position: with
            // PlayIndex 5 and index 1 the item examined is Items[6].
            int tempIndex = index + PlayIndex;

            // Every path returns either the playable item at tempIndex or null, and null also
            // covers the cases that are handled asynchronously below.
            if (Items != null)
            {
                // When tempIndex is the last loaded item and that item reports more pages (a
                // NextPageUrl and MaxPage above CurrentPage), a page load is queued so data can
                // arrive before playback runs off the end.
                if (Items.Count - 1 == tempIndex && Items[tempIndex] != null)
                {
                    if (Items[tempIndex].NextPageUrl != null && Items[tempIndex].MaxPage > Items[tempIndex].CurrentPage)
                    {
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            // The worker waits two seconds before acting; the lambda captures
                            // tempIndex and reads Items[tempIndex] again after the delay.
                            Thread.Sleep(2000);

                            // LoadPages acts as a set of pages already requested, so each key
                            // triggers at most one request; this branch keys it on the last item's
                            // PageURL, while the past-the-end branch below and GetNextSong key it
                            // on NextPageUrl.
                            if (!LoadPages.Contains(Items[tempIndex].PageURL))
                            {
                                LoadPages.Add(Items[tempIndex].PageURL);
                                // GetCurrentPassword runs only when IsLoadPage is false, but the
                                // key was already added to LoadPages, so a request skipped here is
                                // not repeated for that key by this path.
                                if (IsLoadPage == false)
                                    GetCurrentPassword(14);
                            }
                        });
                    }
                }

                //need more os get more data to play
                if (Items.Count > tempIndex)
                {
                    if (Items[tempIndex] != null)
                    {
                        // NoStream and Placeholder entries cannot be played: a worker thread
                        // advances PlayIndex by one and calls this method again with the same
                        // index, so the retry looks one position further on, while this call
                        // returns null at once.
                        if (Items[tempIndex].ItemType == "NoStream" || Items[tempIndex].ItemType == "Placeholder")
                        {
                            ThreadPool.QueueUserWorkItem(o =>
                            {
                                IncrementPlayIndex();
                                GetNextInfoSong(index, SendNextTrack);
                            });
                            // The retry's return value is dropped; only its SendNextTrack side
                            // effect reaches the player.
                            return null;
                        }
                        else
                        {
                            // The item is sent only when SendNextTrack is set: SendIndex records
                            // the offset, TunInBrowseStream starts the stream, and the radio list
                            // scrolls to the playing row. Without the flag the call just peeks at
                            // the item.
                            if (SendNextTrack)
                            {
                                // The byte cast keeps the low 8 bits of index; offsets from 0 to
                                // 255 pass through unchanged.
                                SendIndex = (byte)index;
                                TunInBrowseStream(Items[tempIndex], true);
                                GarneTia.MainEngine.Instance.ucInternetRadio.ScrollPlayingPosition(PlayIndex + 2, Items[tempIndex].ItemID);
                            }
                            return Items[tempIndex];
                        }
                    }
                    else
                    {
                        // A null slot inside the list returns null with no retry and no page load.
                        return null;
                    }
                }
                else if (Items.Count == tempIndex && tempIndex > 0 && Items[tempIndex - 1] != null)
                {
                    if (Items[tempIndex - 1].NextPageUrl != null && Items[tempIndex - 1].MaxPage > Items[tempIndex - 1].CurrentPage)
                    {
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            // Waits one second, half the delay of the last-item branch above.
                            Thread.Sleep(1000);

                            if (!LoadPages.Contains(Items[tempIndex - 1].NextPageUrl))
                            {
                                LoadPages.Add(Items[tempIndex - 1].NextPageUrl);
                                if (IsLoadPage == false)
                                    GetCurrentPassword(15);
                                // SetMoreContent is raised even when IsLoadPage blocked the
                                // request, provided this NextPageUrl was new to LoadPages.
                                SetMoreContent = true;
                            }
                        });
                    }
                }
                // Reached when tempIndex is beyond the list or the end branch only queued a load;
                // the caller gets null for now.
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// get the streaming information and send the track to the invider
        /// </summary>
        /// <param name="index"></param>
        /// <param name="SendNextTrack"></param>
        /// <returns></returns>
        public VTunerItem GetNextSong(int index, bool SendNextTrack)
        {
            // Follows the same steps as GetNextInfoSong, except that the last-item branch keys
            // LoadPages on NextPageUrl and also sets SetMoreContent, and each branch passes its
            // own number to GetCurrentPassword.
            int tempIndex = index + PlayIndex;

            WriteInLogFile("ucTuIn :\t\t\t", "SendItem :\t\t" + index + "  /  " + SendNextTrack.ToString() + "  /  " + Items.Count);

            if (Items != null)
            {
                //last item and need more
                if (Items.Count - 1 == tempIndex && Items[tempIndex] != null)
                {
                    // A hit on the last loaded item queues the next page after two seconds, so the
                    // list can grow ahead of playback while this call goes on to return the item.
                    if (Items[tempIndex].NextPageUrl != null && Items[tempIndex].MaxPage > Items[tempIndex].CurrentPage)
                    {
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            Thread.Sleep(2000);

                            if (!LoadPages.Contains(Items[tempIndex].NextPageUrl))
                            {
                                LoadPages.Add(Items[tempIndex].NextPageUrl);
                                if (IsLoadPage == false)
                                    GetCurrentPassword(16);
                                SetMoreContent = true;
                            }
                        });
                    }
                }

                //need more os get more data to play
                if (Items.Count > tempIndex)
                {
                    if (Items[tempIndex] != null)
                    {
                        // Unplayable entries are skipped by recursion on a worker thread, as in
                        // GetNextInfoSong; a run of several such entries advances PlayIndex once
                        // per hop, until PlayIndex reaches Items.Count.
                        if (Items[tempIndex].ItemType == "NoStream" || Items[tempIndex].ItemType == "Placeholder")
                        {
                            ThreadPool.QueueUserWorkItem(o =>
                            {
                                IncrementPlayIndex();
                                GetNextSong(index, SendNextTrack);
                            });
                            return null;
                        }
                        else
                        {
                            if (SendNextTrack)
                            {
                                SendIndex = (byte)index;
                                TunInBrowseStream(Items[tempIndex], true);
                                GarneTia.MainEngine.Instance.ucInternetRadio.ScrollPlayingPosition(PlayIndex + 2, Items[tempIndex].ItemID);
                            }
                            return Items[tempIndex];
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (Items.Count == tempIndex && tempIndex > 0 && Items[tempIndex - 1] != null)
                {
                    // Past the end: the preceding item's paging data decides whether a load is
                    // queued, one second later.
                    if (Items[tempIndex - 1].NextPageUrl != null && Items[tempIndex - 1].MaxPage > Items[tempIndex - 1].CurrentPage)
                    {
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            Thread.Sleep(1000);

                            if (!LoadPages.Contains(Items[tempIndex - 1].NextPageUrl))
                            {
                                LoadPages.Add(Items[tempIndex - 1].NextPageUrl);
                                if (IsLoadPage == false)
                                    GetCurrentPassword(17);
                                SetMoreContent = true;
                            }
                        });
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Requests a skip event only when a skip URL is known. It raises deezer_skip_event_req
        /// before calling GetCurrentPassword(23), so the flag is already set when that call runs.
        /// With an empty DeezerSkipURL nothing happens.
        /// </summary>
        public void SetSkip()
        {
            if (DeezerSkipURL != "")
            {
                deezer_skip_event_req = true;
                GetCurrentPassword(23);
            }
        }

        /// <summary>
        /// Moves PlayIndex forward by one while it is below Items.Count, so it can reach
        /// Items.Count, one past the last item, but no further. The playback methods above call it
        /// to step over unplayable entries.
        /// </summary>
        public void IncrementPlayIndex()
        {
            WriteInLogFile("ucTuIn :\t\t\t", "IncPla :\t\t" + PlayIndex + "  /  " + Items.Count);
            if (Items != null && Items.Count > PlayIndex)
                PlayIndex = PlayIndex + 1;
        }

        /// <summary>
        /// Moves PlayIndex back by one, stops at zero, and does nothing when Items is null.
        /// </summary>
        public void DecreasePlayIndex()
        {
            WriteInLogFile("ucTuIn :\t\t\t", "DecPla :\t\t" + PlayIndex + "  /  " + Items.Count);
            if (Items != null && PlayIndex > 0)
                PlayIndex = PlayIndex - 1;
        }

        /// <summary>
        /// show information as a alert
        /// </summary>
        /// <param name="message"></param>
        public void ShowAlert(string message)
        {
            WriteInLogFile("ucTuIn :\t\t\t", "ShowAl :\t\t" + message);
            GarneTia.MainEngine.Instance.mainActivity.ShowToast(message);
        }

        /// <summary>
        /// writes a line to the user log when logging is switched on in the settings. for debug!
        /// </summary>
        /// <param name="routine"></param>
        /// <param name="message"></param>
        private void WriteInLogFile(string routine, string message)
        {
            // The settings flag is read on every call, so turning logging on or off takes effect
            // from the next line written.
            if (GarneTia.MainActivity.SettingsLogFile)
            {
                // routine and message are joined with no separator, so callers pass the tab-padded
                // tag as routine.
                Linn.UserLog.WriteLine(routine + message);
            }
        }

        /// <summary>
        /// Builds temp_item.RancList from the JSON streams array, then copies one entry's URL,
        /// codec name and bitrate into the item according to the quality setting. RancList is a
        /// SortedList in ascending key order, so First is the lowest rank and Last the highest.
        /// </summary>
        private void GetStreams(JArray streams, VTunerItem temp_item, string type)
        {
            try
            {
                // An existing RancList is kept and added to, so calling this twice for one item
                // merges both sets of streams.
                if (temp_item.RancList == null)
                    temp_item.RancList = new SortedList<int, EntriesCodec>();

                foreach (var content in streams)
                {
                    // Each stream is turned back into JSON text and deserialized into
                    // EntriesRadioStreams; streams without a codec object are skipped.
                    EntriesRadioStreams stream = JsonConvert.DeserializeObject<EntriesRadioStreams>(content.ToString());

                    if (stream.codec != null)
                    {
                        // codec is typed object in EntriesRadioStreams, so it is reserialized here
                        // into EntriesCodec, and the stream's URL is copied onto it so the chosen
                        // ranking entry carries its own URL.
                        EntriesCodec codec = JsonConvert.DeserializeObject<EntriesCodec>(stream.codec.ToString());
                        codec.URL = stream.url;
                        // The rank key is the bitrate times a per-format weight (RancMP3, RancAAC,
                        // RancWAV, RancFLAC), so format and bitrate together set the order. The
                        // indexer overwrites, so when two streams share a key only the later one
                        // is kept.
                        switch (codec.name.ToUpper())
                        {
                            case "MP3":
                                temp_item.RancList[codec.bitrate * RancMP3] = codec;
                                break;

                            case "AAC":
                                temp_item.RancList[codec.bitrate * RancAAC] = codec;
                                break;

                            case "WAV":
                                temp_item.RancList[codec.bitrate * RancWAV] = codec;
                                break;

                            case "FLAC":
                                temp_item.RancList[codec.bitrate * RancFLAC] = codec;
                                break;

                            default:
                                // Names outside the four plain formats land here. FLAC Hi-Res
                                // names get fixed keys built from RancFLAC instead of their
                                // bitrate, with separate keys for names containing =< and >. Any
                                // other name is keyed by its bare bitrate.
                                if (codec.name.Contains("FLAC Hi-Res"))
                                {
                                    if (codec.name.Contains("=<"))
                                    {
                                        temp_item.RancList[4500 * (RancFLAC + 2)] = codec;
                                    }
                                    else
                                    {
                                        if (codec.name.Contains(">"))
                                        {
                                            temp_item.RancList[4600 * (RancFLAC + 4)] = codec;
                                        }
                                        else
                                        {
                                            temp_item.RancList[codec.bitrate] = codec;
                                        }
                                    }
                                }
                                else
                                {
                                    temp_item.RancList[codec.bitrate] = codec;
                                }
                                break;
                        }
                    }
                }

                // The type argument only decides ItemType: program gives ProgramTrack, and every
                // other value gives Track.
                if (type == "program")
                    temp_item.ItemType = "ProgramTrack";
                else
                    temp_item.ItemType = "Track";


                // SettingsMSerHighQuali picks the entry: 1 takes the lowest key, 3 the highest,
                // and 2 one near the middle. Any other value leaves URL, StationBandWidth and MIME
                // unchanged.
                switch (GarneTia.MainActivity.SettingsMSerHighQuali)
                {
                    case 1:
                        // First throws on an empty RancList, and the catch below then takes over,
                        // after ItemType has already been set.
                        var L = temp_item.RancList.First();
                        temp_item.URL = L.Value.URL;

                        // A bitrate of 0 shows only the codec name; otherwise the label reads name
                        // / bitrate kb/s, for example AAC / 128kb/s.
                        if (L.Value.bitrate == 0)
                        {
                            temp_item.StationBandWidth = L.Value.name;
                        }
                        else
                        {
                            temp_item.StationBandWidth = L.Value.name + "  /  " + L.Value.bitrate + "kb/s";
                        }

                        temp_item.MIME = L.Value.name;
                        break;

                    case 2:
                        // With setting 2 the choice depends on how many entries there are; an
                        // empty list is left alone instead of throwing.
                        switch (temp_item.RancList.Count)
                        {
                            case 0:
                                break;

                            case 1:
                                var A = temp_item.RancList.First();
                                temp_item.URL = A.Value.URL;

                                if (A.Value.bitrate == 0)
                                {
                                    temp_item.StationBandWidth = A.Value.name;
                                }
                                else
                                {
                                    temp_item.StationBandWidth = A.Value.name + "  /  " + A.Value.bitrate + "kb/s";
                                }

                                temp_item.MIME = A.Value.name;

                                break;

                            case 2:
                                // Two entries have no middle, so the lower-ranked one is used.
                                var B = temp_item.RancList.First();
                                temp_item.URL = B.Value.URL;

                                if (B.Value.bitrate == 0)
                                {
                                    temp_item.StationBandWidth = B.Value.name;
                                }
                                else
                                {
                                    temp_item.StationBandWidth = B.Value.name + "  /  " + B.Value.bitrate + "kb/s";
                                }

                                temp_item.MIME = B.Value.name;

                                break;

                            case 3:
                                // With three entries, Values[1] is the middle one in key order.
                                var C = temp_item.RancList.Values[1];
                                temp_item.URL = C.URL;

                                if (C.bitrate == 0)
                                {
                                    temp_item.StationBandWidth = C.name;
                                }
                                else
                                {
                                    temp_item.StationBandWidth = C.name + "  /  " + C.bitrate + "kb/s";
                                }

                                temp_item.MIME = C.name;

                                break;

                            default:
                                // With four or more entries, the key closest to the midpoint
                                // between the smallest and largest key wins. For keys 128, 256,
                                // 320 and 1000, mid is 128 + 872 / 2 = 564, the distances are 436,
                                // 308, 244 and 436, so 320 is chosen.
                                List<int> T = new List<int>();
                                T.AddRange(temp_item.RancList.Keys);
                                int min = T.First();
                                int max = T.Last();
                                int mid = min + (max - min) / 2;

                                // Aggregate keeps x only when it is strictly closer, so on a tie
                                // the later, higher key wins.
                                int closest = T.Aggregate((x, y) => Math.Abs(x - mid) < Math.Abs(y - mid) ? x : y);

                                // IndexOfKey maps the chosen key back to its position so the codec
                                // can be read from Values.
                                var D = temp_item.RancList.Values[temp_item.RancList.IndexOfKey(closest)];
                                temp_item.URL = D.URL;

                                if (D.bitrate == 0)
                                {
                                    temp_item.StationBandWidth = D.name;
                                }
                                else
                                {
                                    temp_item.StationBandWidth = D.name + "  /  " + D.bitrate + "kb/s";
                                }

                                temp_item.MIME = D.name;

                                break;
                        }
                        break;

                    case 3:
                        // Setting 3 takes Last, the highest-ranked entry.
                        var E = temp_item.RancList.Last();
                        temp_item.URL = E.Value.URL;

                        if (E.Value.bitrate == 0)
                        {
                            temp_item.StationBandWidth = E.Value.name;
                        }
                        else
                        {
                            temp_item.StationBandWidth = E.Value.name + "  /  " + E.Value.bitrate + "kb/s";
                        }

                        temp_item.MIME = E.Value.name;

                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception, including an empty list under setting 1 or 3 or a codec with a
                // null name, clears RancingList and logs the error; temp_item keeps whatever was
                // set before the failure.
                RancingList = null;
                WriteInLogFile("ucTuIn :\t\t\t", "GetStreams :\t\t" + e.ToString());
            }
        }
        #region Classes

        /// <summary>
        /// Event data kept in EventList: start and stop as text plus a UInt32 hash.
        /// </summary>
        public class EventItems
        {
            public string Start { get; set; }
            public string Stop { get; set; }
            public UInt32 Hash { get; set; }
        }

        /// <summary>
        /// client id
        /// </summary>
        public class ID
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public string message { get; set; }
            public object content { get; set; }
        }

        /// <summary>
        /// These classes are plain property bags for Newtonsoft.Json. Members typed object or
        /// JArray hold nested JSON for later deserialization, as GetStreams does with codec. Here
        /// entries is a JArray, so each entry can be deserialized into whichever Entries class fits
        /// it.
        /// </summary>
        public class Content
        {
            public JArray entries { get; set; }
            public object collection { get; set; }
            public object pagination { get; set; }
        }

        public class Collection
        {
            /// <summary>
            /// size, limit and offset describe one page of a collection.
            /// </summary>
            public int size { get; set; }
            public int limit { get; set; }
            public int offset { get; set; }
        }

        public class Pagination
        {
            /// <summary>
            /// next and prev hold page links, and pages is left untyped.
            /// </summary>
            public string next { get; set; }
            public string prev { get; set; }
            public Object pages { get; set; }
        }

        public class PaginationPages
        {
            public string url { get; set; }
            public string replace { get; set; }
            public int current { get; set; }
            /// <summary>
            /// values stays a JArray here, while PaginationsPage below declares the same shape with
            /// values as a list of ints.
            /// </summary>
            public JArray values { get; set; }
        }

        /// <summary>
        /// Startinformation about the streaming!
        /// </summary>
        public class FirstID
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
        }

        public class EntriesListing
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
        }

        //radio
        public class EntriesRadio
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public JArray actions { get; set; }
            public JArray images { get; set; }
            public string slogan { get; set; }
            public string description { get; set; }

            /// <summary>
            /// This is the array GetStreams ranks into RancList.
            /// </summary>
            public JArray streams { get; set; }
        }

        //playlist
        public class EntriesPlayList
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public JArray actions { get; set; }
            public JArray images { get; set; }
            public string description { get; set; }
            public Object content { get; set; }
            public int tracks { get; set; }
        }

        public class EntriesRadioImages
        {
            public string url { get; set; }
            /// <summary>
            /// width and height are nullable, so images without size keys deserialize to null
            /// rather than 0.
            /// </summary>
            public int? width { get; set; }
            public int? height { get; set; }
        }

        public class EntriesRadioStreams
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            /// <summary>
            /// Left as object so GetStreams can reserialize it into EntriesCodec; a missing codec
            /// stays null and the stream is skipped.
            /// </summary>
            public object codec { get; set; }
        }

        //artist

        /// <summary>
        /// artist of the Song
        /// </summary>
        public class EntriesArtist
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public JArray actions { get; set; }
            public JArray images { get; set; }
        }

        //album

        /// <summary>
        /// The Album of the Song
        /// </summary>
        public class EntriesAlbum
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public JArray actions { get; set; }
            public JArray images { get; set; }
            public object content { get; set; }
            public object skip { get; set; }
            public object artist { get; set; }
            public string description { get; set; }
            public string type { get; set; }
            public Int64 release { get; set; }
        }

        //program
        public class EntriesProgram
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public JArray actions { get; set; }
            public JArray images { get; set; }
            public string description { get; set; }
            public object content { get; set; }
        }

        //genre
        public class EntriesGenre
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public JArray images { get; set; }
            public object content { get; set; }
        }

        //Guide
        public class Artist
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public JArray images { get; set; }
            public object content { get; set; }
        }

        public class StationRadio
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public JArray actions { get; set; }
            public JArray images { get; set; }
            public string description { get; set; }
            public Object content { get; set; }
            public string slogan { get; set; }
            public object language { get; set; }
            public object place { get; set; }

            /// <summary>
            /// Same layout as EntriesRadio.streams, so it can be passed to GetStreams.
            /// </summary>
            public JArray streams { get; set; }
        }

        public class AlbumTrack
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public JArray actions { get; set; }
            public JArray images { get; set; }

            /// <summary>
            /// Stream array with the same entry layout that GetStreams reads.
            /// </summary>
            public JArray streams { get; set; }

            public object artist { get; set; }
            public object album { get; set; }
            public string description { get; set; }
            public int duration { get; set; }
            public object context { get; set; }
        }

        /// <summary>
        /// Where in the playlist was the user when she started to listen to the track (in seconds). This is for kind of a "restart this song" functionality.
        /// </summary>
        public class AirAbleContext
        {
            public int position { get; set; }
        }

        public class StationStream
        {
            public IList<string> id { get; set; }
            public string url { get; set; }
            public object content { get; set; }
            /// <summary>
            /// Left untyped; Event below holds a start and stop pair as text.
            /// </summary>
            public object events { get; set; }
        }

        public class Feed
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public JArray actions { get; set; }
            public JArray images { get; set; }
            public string description { get; set; }
            public object content { get; set; }
            public string slogan { get; set; }
            public object language { get; set; }
            public object place { get; set; }
        }

        public class FeedEpisode
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public string description { get; set; }
            public int duration { get; set; }
            public JArray streams { get; set; }
        }

        public class FeedStream
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            /// <summary>
            /// Same shape as EntriesRadioStreams, with codec left untyped.
            /// </summary>
            public object codec { get; set; }
        }

        /// <summary>
        /// Artist of the Song (played alone)
        /// </summary>
        public class AlbumArtist
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }

            public JArray images { get; set; }

            public string type { get; set; }
        }

        //Link
        public class Actions
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
        }

        //Form
        public class Form
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public string description { get; set; }
            public JArray fields { get; set; }
            public JArray buttons { get; set; }
        }

        public class FormFields
        {
            public IList<string> id { get; set; }
            public string type { get; set; }
            public string title { get; set; }
            public string description { get; set; }
            public string value { get; set; }
            /// <summary>
            /// A missing key leaves required false, the default for bool; options stays untyped.
            /// </summary>
            public bool required { get; set; }
            public object options { get; set; }
        }

        public class TrackContent
        {
            public IList<string> id { get; set; }
            public int position { get; set; }
        }

        /// <summary>
        /// client tocken
        /// </summary>
        public class Accesstoken
        {
            public IList<string> id { get; set; }
            public string token { get; set; }
            public Int64 time { get; set; }
        }

        public class PaginationsPage
        {
            public string url { get; set; }
            public string replace { get; set; }
            public int current { get; set; }
            /// <summary>
            /// Same fields as PaginationPages, but values is read as a list of ints.
            /// </summary>
            public IList<int> values { get; set; }
        }

        public class ButtonContext
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
        }

        public class SortItem
        {
            public IList<string> id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            /// <summary>
            /// Marks which sort option is the current one.
            /// </summary>
            public bool current { get; set; }
        }

        public class Event
        {
            public string start { get; set; }
            public string stop { get; set; }
        }

        public class Skip
        {
            /// <summary>
            /// Holds an available count together with status text and a url.
            /// </summary>
            public int available { get; set; }
            public string status { get; set; }
            public string url { get; set; }
        }

        #endregion Classes
    }
}
