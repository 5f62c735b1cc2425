/*
 * Turns JSON documents from a remote browsing service into VTunerItem rows, fills the browser's
 * shared lists with them and raises change notifications. The nested classes are Newtonsoft.Json
 * binding shapes. Their id fields are string arrays, and the parsing methods use the third
 * element, id[2], to tell what a node is. SyncForm turns form documents into playlist choices, a
 * create-playlist URL, a search view or an alert. SyncPlayList and SyncGenre first make sure
 * MediaList holds placeholder rows, then overwrite those rows in place by position.
 * SyncGenreContent and SyncPlayListContent each replace one row at a given index. All of them
 * share the class's paging state (CurrentPage, MaxPage, TotalTracks, NextPageUrl), and each
 * catches every exception and only logs it.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Net.Security;
using Android.Runtime;
using Android.Graphics;
using Android.App;
using Android.Graphics.Drawables;

namespace TELLAVEL
{
    public partial class TunInBrowser
    {
        /// <summary>
        /// Common base shape for the Live* types. Nested parts (metadata, actions, content) stay as
        /// raw JObject or JArray tokens, so a caller needs a second deserialization pass to get a
        /// typed view of them.
        /// </summary>
        public class Live
        {
            [JsonProperty("id")]
            public string[] id { get; set; }
            [JsonProperty("title")]
            public string title { get; set; }
            [JsonProperty("version")]
            public string version { get; set; }
            /// <summary>
            /// Left untyped; a shape such as LiveMetadata has to be deserialized from this object
            /// separately.
            /// </summary>
            [JsonProperty("metadata")]
            public JObject metadata { get; set; }
            [JsonProperty("actions")]
            public JArray actions { get; set; }
            [JsonProperty("content")]
            public JObject content { get; set; }
        }

        /// <summary>
        /// Binds only the "items" count of a metadata object.
        /// </summary>
        public class LiveMetadata
        {
            [JsonProperty("items")]
            public int items { get; set; }
        }


        /// <summary>
        /// Minimal id, title and type shape for a single listed node.
        /// </summary>
        public class LiveItem
        {
            [JsonProperty("id")]
            public string[] id { get; set; }
            [JsonProperty("title")]
            public string title { get; set; }
            [JsonProperty("type")]
            public string type { get; set; }
        }

        /// <summary>
        /// Adds track-level fields to the Live base. Logo, artist, album and streams stay as raw
        /// JSON for later parsing.
        /// </summary>
        public class LiveTrack : Live
        {
            [JsonProperty("track")]
            public int track { get; set; }
            [JsonProperty("logo")]
            public JArray logo { get; set; }
            [JsonProperty("duration")]
            public int duration { get; set; }
            [JsonProperty("artist")]
            public JObject artist { get; set; }
            [JsonProperty("album")]
            public JObject album { get; set; }
            [JsonProperty("streams")]
            public JArray streams { get; set; }
        }
        /// <summary>
        /// Artist variant of Live, with its logo list and an integer "available" value.
        /// </summary>
        public class LiveArtist : Live
        {
            [JsonProperty("logo")]
            public JArray logo { get; set; }
            [JsonProperty("available")]
            public int available { get; set; }
        }
        /// <summary>
        /// Stream variant of Live, carrying a stream type and its URL.
        /// </summary>
        public class LiveStream : Live
        {
            [JsonProperty("type")]
            public string type { get; set; }
            [JsonProperty("url")]
            public string url { get; set; }
        }
        /// <summary>
        /// Track-list variant of Live. It adds sort, current and total counts, and the raw child
        /// entries and "extendable" object.
        /// </summary>
        public class LiveTrackList : Live
        {
            [JsonProperty("sort")]
            public string sort { get; set; }
            [JsonProperty("currentTracks")]
            public int currentTracks { get; set; }
            [JsonProperty("totalTracks")]
            public int totalTracks { get; set; }
            [JsonProperty("children")]
            public JArray children { get; set; }
            [JsonProperty("extendable")]
            public JObject extendable { get; set; }
            [JsonProperty("icon")]
            public string icon { get; set; }
        }

        /// <summary>
        /// Outer wrapper with separate raw "document" and "body" objects.
        /// </summary>
        public class Entries
        {
            [JsonProperty("document")]
            public JObject document { get; set; }

            [JsonProperty("body")]
            public JObject body { get; set; }

        }
        /// <summary>
        /// Wrapper that keeps only the raw "body" object.
        /// </summary>
        public class EntriesPlaylist
        {
            [JsonProperty("body")]
            public JObject body { get; set; }

        }
        /// <summary>
        /// Binds a selection title, the raw selection object and the selected index.
        /// </summary>
        public class EntriesBuble
        {
            [JsonProperty("selectionTitle")]
            public string selectionTitle { get; set; }

            [JsonProperty("selection")]
            public JObject selection { get; set; }

            [JsonProperty("selected")]
            public int selected { get; set; }

        }
        /// <summary>
        /// The JSON key "image" is bound to the property imageurl. Serializing an instance back
        /// writes "image", not "imageurl".
        /// </summary>
        public class EntriesTrack
        {
            [JsonProperty("image")]
            public string imageurl { get; set; }
            [JsonProperty("title")]
            public string title { get; set; }
            [JsonProperty("subtitle")]
            public string subtitle { get; set; }
            [JsonProperty("target")]
            public string target { get; set; }
            [JsonProperty("data")]
            public JObject data { get; set; }
            [JsonProperty("action")]
            public JArray action { get; set; }
        }

        /// <summary>
        /// Binds only an image URL.
        /// </summary>
        public class EntriesAirPlayImg
        {
            [JsonProperty("url")]
            public string url { get; set; }
        }

        /// <summary>
        /// "type" and "_type" are different JSON keys and are bound to two separate properties.
        /// </summary>
        public class EntriesTrackData
        {
            [JsonProperty("streamurl")]
            public string streamurl { get; set; }
            [JsonProperty("favorited")]
            public string favorited { get; set; }
            [JsonProperty("href")]
            public string href { get; set; }
            [JsonProperty("type")]
            public string type { get; set; }
            [JsonProperty("_type")]
            public string _type { get; set; }
        }
        /// <summary>
        /// One action entry. The nested "performs" and "payload" objects stay raw, and the other
        /// fields are bound as plain strings.
        /// </summary>
        public class EntriesTrackAction
        {
            [JsonProperty("type")]
            public string type { get; set; }
            [JsonProperty("performs")]
            public JObject performs { get; set; }
            [JsonProperty("method")]
            public string method { get; set; }
            [JsonProperty("href")]
            public string href { get; set; }
            [JsonProperty("payload")]
            public JObject payload { get; set; }
            [JsonProperty("setting")]
            public string setting { get; set; }
            [JsonProperty("value")]
            public string value { get; set; }
            [JsonProperty("state")]
            public string state { get; set; }
            [JsonProperty("title")]
            public string title { get; set; }
        }
        /// <summary>
        /// Binds only a "reference" string.
        /// </summary>
        public class EntriesStation
        {
            [JsonProperty("reference")]
            public string reference { get; set; }
        }
        /// <summary>
        /// Genre category shape with an id array, title, URL and raw actions and content.
        /// </summary>
        public class CategoryTunInGenre
        {
            [JsonProperty("id")]
            public string[] id { get; set; }

            [JsonProperty("title")]
            public string title { get; set; }
            [JsonProperty("url")]
            public string url { get; set; }
            [JsonProperty("actions")]
            public JArray actions { get; set; }
            [JsonProperty("content")]
            public JObject content { get; set; }
        }

        /// <summary>
        /// Deserializes a Form and branches on substrings of form.id[2], tested in this order:
        /// "playlist.choose", "playlist.new", "search", "login". Because Contains is used, an id
        /// that matches more than one substring takes the first branch that matches. An id with
        /// none of them is ignored. If form.id has fewer than three elements, or a field or button
        /// lacks its id, the indexing throws, and the catch only logs it.
        /// </summary>
        void SyncForm(string json)
        {
            try
            {
                Form form = JsonConvert.DeserializeObject<Form>(json);
                if (form.id[2].Contains("playlist.choose"))
                {
                    // Old choices are dropped before the new form is read. Plist_Add_String starts
                    // as the form URL and is the base for every choice URL built below.
                    PlistList.Clear();
                    Plist_Add_String = form.url;
                    if (form.fields != null)
                    {
                        foreach (var item1 in form.fields)
                        {
                            if (item1 != null)
                            {
                                FormFields formfield = JsonConvert.DeserializeObject<FormFields>(item1.ToString());
                                // A field whose id[2] is "r" in any letter case carries a value
                                // that must reach the choice URLs. If choices already exist, it is
                                // added to each of them. For example, BURL "u?p=42" with value "7"
                                // becomes "u?p=42&r=7". If no choices exist yet, the value is
                                // appended straight to the base string, with no separator.
                                if (formfield.id[2].ToUpper() == "R")
                                {
                                    if (formfield.value != null)
                                    {
                                        if (PlistList.Count > 0)
                                        {
                                            foreach (VTunerItem vti in PlistList.Values)
                                            {
                                                vti.BURL = vti.BURL + "&r=" + formfield.value;
                                            }
                                        }
                                        else
                                        {
                                            Plist_Add_String = Plist_Add_String + formfield.value;
                                        }
                                    }
                                }
                                // For "select" fields, the option keys (JSON property names) are
                                // captured into the shared Plist_split in document order. For any
                                // other field type, Plist_split keeps whatever it held from an
                                // earlier call, and those keys are looked up in this field's
                                // options.
                                if (formfield.options != null)
                                {
                                    if (formfield.type == "select")
                                    {
                                        Plist_split = ((JObject)formfield.options).Properties().Select(p => p.Name).ToArray();
                                    }
                                    // Counter numbers duplicate titles within this field's
                                    // options. Three options titled "Rock" give the keys "Rock",
                                    // "Rock  (1)" and "Rock  (2)", with two spaces before the
                                    // parenthesis.
                                    int Counter = 0;
                                    foreach (var splitted_item in Plist_split)
                                    {
                                        if (splitted_item != null)
                                        {
                                            VTunerItem _vt = new VTunerItem();
                                            // The dictionary key is the option's value (its
                                            // display title), not the option key, so two different
                                            // option keys with the same title collide.
                                            string title = (string)((JObject)formfield.options)[splitted_item];
                                            _vt.Name = title;
                                            _vt.ItemType = "ChoosePlaylist";
                                            // The choice URL is the base, then "?", the field's
                                            // own id[2], "=" and the option key. With base "u",
                                            // field id "p" and key "42" the result is "u?p=42".
                                            _vt.BURL = Plist_Add_String + "?" + formfield.id[2] + "=" + splitted_item;
                                            if (PlistList.Keys.Contains(title))
                                            {
                                                Counter++;
                                                string NewKey = title + "  (" + Counter + ")";
                                                PlistList.Add(NewKey, _vt);
                                            }
                                            else
                                            {
                                                PlistList.Add(title, _vt);
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                    // Only the button whose id[2] is exactly "cancel" is used. Its URL is stored
                    // only when at least one choice was produced, so otherwise CancelURL keeps its
                    // earlier value.
                    if (form.buttons != null)
                    {
                        foreach (var item2 in form.buttons)
                        {
                            ButtonContext bc = JsonConvert.DeserializeObject<ButtonContext>(item2.ToString());
                            if (bc.id[2] == "cancel")
                            {
                                if (bc.url != null)
                                {
                                    if (PlistList.Count > 0)
                                    {
                                        CancelURL = bc.url;
                                    }
                                }
                            }
                        }
                    }
                    // Runs after both PlistList and CancelURL are filled, so the selection view
                    // sees the complete result of this form.
                    ShowSelectPlayList();
                }
                else if (form.id[2].Contains("playlist.new"))
                {
                    // Builds CreatePlayListString as form URL + "?r=<value>" + "&name=". The name
                    // is left empty at the end so it can be appended later. With URL "u", r value
                    // "7" and a name field, the result is "u?r=7&name=". Without an r field it is
                    // "u&name=". If the form has no fields, nothing is built or shown.
                    if (form.fields != null)
                    {
                        string field_name = "";
                        string field_r = "";
                        foreach (var item1 in form.fields)
                        {
                            if (item1 != null)
                            {
                                FormFields field = JsonConvert.DeserializeObject<FormFields>(item1.ToString());
                                if (field.id[2].ToUpper() == "R")
                                {
                                    if (field.value != null)
                                    {
                                        field_r = "?r=" + field.value;
                                    }
                                }
                                // The name field contributes only its key and "=", with no value.
                                if ((field != null) && (field.id[2] == "name"))
                                {
                                    field_name = "&" + field.id[2] + "=";
                                }
                            }
                        }
                        CreatePlayListString = form.url + field_r + field_name;
                        ShowCreatePlayList();
                    }
                }
                else if (form.id[2].Contains("search"))
                {
                    // The search form's content is not parsed. Control passes straight to the
                    // ShowSearch view on the shared MainEngine instance.
                    GarneTia.MainEngine.Instance.ucInternetRadio.ShowSearch();
                }
                else if (form.id[2].Contains("login"))
                {
                    // Shows the form's description as an alert. It also clears tidal_data_request,
                    // so the flag does not stay set after a login form comes back.
                    ShowAlert(form.description);
                    if (tidal_data_request == true)
                    {
                        tidal_data_request = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends here and is only written to the log. Entries already added to
                // PlistList in this call stay in place.
                WriteInLogFile("ucTuIn :\t\t\t", "SyncMessage :\t\t" + ex.ToString());
            }
        }
        /// <summary>
        /// Fills MediaList from a playlist response in two phases. First it makes sure placeholder
        /// rows exist. Without pagination, it appends one per entry. With pagination, it updates
        /// the shared paging state, and for an empty list it lays out TotalTracks placeholders
        /// covering every page. Then each entry is parsed into a VTunerItem and written over the
        /// row at its running index, but only when that row has the same ItemID. Finally it raises
        /// the data-changed and load-completed events.
        /// </summary>
        private void SyncPlayList(string json)
        {
            try
            {
                EntriesPlayList ep = JsonConvert.DeserializeObject<EntriesPlayList>(json);
                // Limit and Offset come from the collection object and stay 0 without one. Count
                // is the MediaList index that entries overwrite. It starts one below the first
                // target because it is incremented at the top of the loop.
                int Limit = 0;
                int Offset = 0;
                int Count = -1;
                string PageUrl = "";
                string Replacement = "";

                if (ep.content != null)
                {
                    Content content = JsonConvert.DeserializeObject<Content>(ep.content.ToString());
                    if (content != null)
                    {
                        if (content.pagination == null)
                        {
                            if (content.entries == null)
                            {
                                // With neither pagination nor entries, the method returns without
                                // raising tuninBrowserLoadCompleted.
                                return;
                            }
                            else
                            {
                                // Placeholders are appended to the end of the list. The overwrite
                                // loop below targets indexes from 0, so these appended rows are
                                // the ones replaced only when MediaList was empty beforehand.
                                int Entries = content.entries.Count;

                                for (int aa = 0; aa < Entries; aa++)
                                {
                                    VTunerItem ags = new VTunerItem();
                                    ags.Name = "---";
                                    ags.ItemType = "Placeholder";
                                    ags.ItemID = ep.id[2];
                                    MediaList.Add(ags);
                                }
                            }
                        }
                        else
                        {
                            // Default instances keep later member reads from failing when the
                            // collection or pages object is missing.
                            Collection collection = new Collection();
                            Pagination pagination = new Pagination();
                            PaginationPages paginationPages = new PaginationPages();

                            if (content.collection != null)
                            {
                                collection = JsonConvert.DeserializeObject<Collection>(content.collection.ToString());

                                // TotalTracks is shared class state. Every paginated response with
                                // a collection overwrites it, and later rows copy it.
                                TotalTracks = collection.size;
                                Limit = collection.limit;
                                Offset = collection.offset;
                            }

                            if (content.pagination != null)
                            {
                                pagination = JsonConvert.DeserializeObject<Pagination>(content.pagination.ToString());
                                if (pagination.pages != null)
                                {
                                    paginationPages = JsonConvert.DeserializeObject<PaginationPages>(pagination.pages.ToString());
                                    if (pagination.next != null)
                                    {
                                        // NextPageUrl changes only when the response supplies one.
                                        // Otherwise it keeps the value from an earlier response.
                                        NextPageUrl = pagination.next;
                                    }
                                    CurrentPage = paginationPages.current;

                                    if (paginationPages.values != null)
                                    {
                                        // MaxPage is the number of entries in pages.values, not a
                                        // number read from the response.
                                        MaxPage = paginationPages.values.Count;
                                    }
                                    if (paginationPages.url != null)
                                    {
                                        PageUrl = paginationPages.url;
                                    }
                                    // The replace token is the substring of the page URL that is
                                    // swapped for a page number to build per-page URLs.
                                    if (paginationPages.replace != null)
                                    {
                                        Replacement = paginationPages.replace;
                                    }
                                }
                            }

                            // Only a response that arrives while MediaList is empty lays out
                            // placeholders for the whole collection. Later pages only fill
                            // existing rows.
                            if (MediaList.Count == 0)
                            {
                                // With PageUrl "x?p=PAGE", Replacement "PAGE" and CurrentPage 2,
                                // the key recorded in LoadedPages is "x?p=2". With no replace
                                // token, the raw PageUrl is recorded.
                                string UniqueKey = Replacement == "" ? PageUrl : PageUrl.Replace(Replacement, CurrentPage.ToString());
                                LoadedPages.Add(UniqueKey);

                                // An empty collection returns here, so neither the data-changed
                                // nor the load-completed event is raised.
                                if (TotalTracks == 0)
                                {
                                    return;
                                }
                                // Each placeholder gets the page it belongs to as bb / Limit + 1.
                                // With Limit 25, bb 0 to 24 gives page 1 and bb 25 gives page 2. A
                                // Limit of 0 throws DivideByZeroException on the first pass, and
                                // the catch logs it.
                                for (int bb = 0; bb < TotalTracks; bb++)
                                {
                                    VTunerItem ags = new VTunerItem();
                                    ags.MaxPage = MaxPage;
                                    ags.PageURL = Replacement == "" ? PageUrl : PageUrl.Replace(Replacement, (bb / Limit + 1).ToString());
                                    // Positions continue from the collection offset. Offset 50
                                    // gives placeholders at positions 50, 51, and so on.
                                    ags.TrackPosition = Offset + bb;
                                    ags.CurrentPage = bb / Limit + 1;
                                    ags.Name = "-  -  -";
                                    ags.ItemType = "Placeholder";
                                    ags.TotalTracks = TotalTracks;
                                    ags.ItemID = ep.id[2];
                                    MediaList.Add(ags);

                                    // Raised whenever at least one placeholder was laid out; it is
                                    // set on every pass, not only once.
                                    SetPagesReq = true;                                    
                                }
                            }
                        }
                    }
                    if (content.entries != null)
                    {
                        // Offset 50 makes Count start at 49, so the first entry overwrites index
                        // 50. Offset 0 starts at -1, so the first entry goes to index 0.
                        if (Offset > 0)
                        {
                            Count = Offset - 1;
                        }
                        else
                        {
                            Count = -1;
                        }

                        foreach (var item1 in content.entries)
                        {
                            Count++;

                            // Checked before each entry. Returning here skips both events and
                            // leaves the rows replaced so far in place.
                            if (LoadingInterrupt) { return; }

                            VTunerItem ags = new VTunerItem();
                            int LogoSize = 0;
                            string LogoUrl = "";
                            string LogoMediumUrl = "";
                            // BURL is the playlist's URL, not one belonging to the entry.
                            ags.BURL = ep.url;
                            TunInBrowser.AlbumTrack _at = JsonConvert.DeserializeObject<TunInBrowser.AlbumTrack>(item1.ToString());
                            ags.Name = _at.title;
                            if (_at.description != null)
                            {
                                ags.StationDesc = _at.description;
                            }
                            // Images without both height and width set both logos to their URL,
                            // the last such image winning, and skip the size rules. Sized images
                            // set BigLogo to the tallest one (strictly greater, so the first of
                            // equal heights is kept), and Logo to the last one whose height lies
                            // in ImageMin..ImageMax. For heights 100, 300 and 600 with a range of
                            // 200..400, BigLogo is the 600 URL and Logo the 300 URL. Without
                            // images, neither logo is assigned.
                            if (_at.images != null)
                            {
                                foreach (var itemImage in _at.images)
                                {
                                    TunInBrowser.EntriesRadioImages ImagesChanged = JsonConvert.DeserializeObject<TunInBrowser.EntriesRadioImages>(itemImage.ToString());
                                    if ((ImagesChanged.height == null) || (ImagesChanged.width == null))
                                    {
                                        if (ImagesChanged.url != null)
                                        {
                                            LogoUrl = ImagesChanged.url;
                                            LogoMediumUrl = ImagesChanged.url;
                                        }
                                        continue;
                                    }

                                    if (ImagesChanged.height > LogoSize)
                                    {
                                        LogoUrl = ImagesChanged.url;
                                        LogoSize = (int)ImagesChanged.height;
                                    }
                                    if ((ImagesChanged.height >= ImageMin) && (ImagesChanged.height <= ImageMax))
                                    {
                                        LogoMediumUrl = ImagesChanged.url;
                                    }
                                }
                                ags.BigLogo = LogoUrl;
                                ags.Logo = LogoMediumUrl;
                            }

                            // Duration is treated as seconds and formatted with TimeSpan's default
                            // format. For example, 245 becomes "00:04:05". A zero duration leaves
                            // Duration unset.
                            if (_at.duration != 0)
                            {
                                TimeSpan ts = TimeSpan.FromSeconds(_at.duration);
                                ags.Duration = ts.ToString();
                            }
                            if (_at.streams != null)
                            {
                                // Stream selection is handed to GetStreams with the "playlist"
                                // context. Only rows whose URL is non-null afterwards are written
                                // into MediaList below.
                                GetStreams(_at.streams, ags, "playlist");
                            }
                            else
                            {
                                // An empty string rather than null, so entries without streams
                                // still pass the URL check and replace their placeholder, typed
                                // "NoStream".
                                ags.URL = "";
                                ags.ItemType = "NoStream";
                            }
                            // Artist and album are both parsed with the same AlbumArtist shape,
                            // and only its title and URL are kept.
                            if (_at.artist != null)
                            {
                                TunInBrowser.AlbumArtist AlbumA = JsonConvert.DeserializeObject<TunInBrowser.AlbumArtist>(_at.artist.ToString());
                                ags.Interpret = AlbumA.title;
                                ags.InterpretURL = AlbumA.url;
                            }
                            if (_at.album != null)
                            {
                                TunInBrowser.AlbumArtist AlbumA = JsonConvert.DeserializeObject<TunInBrowser.AlbumArtist>(_at.album.ToString());
                                ags.Album = AlbumA.title;
                                ags.AlbumURL = AlbumA.url;
                            }
                            // Action ids are compared without regard to case. When two actions
                            // share an id, the later one overwrites the earlier title and URL.
                            if (_at.actions != null)
                            {
                                foreach (var item_a in _at.actions)
                                {
                                    TunInBrowser.Actions _ac = JsonConvert.DeserializeObject<TunInBrowser.Actions>(item_a.ToString());
                                    if (_ac.id[2].ToUpper() == "FAVORITE.INSERT")
                                    {
                                        ags.ActionAddString = _ac.title;
                                        ags.ActionAddURL = _ac.url;
                                    }
                                    if (_ac.id[2].ToUpper() == "FAVORITE.REMOVE")
                                    {
                                        ags.ActionDelString = _ac.title;
                                        ags.ActionDelURL = _ac.url;
                                    }
                                    if (_ac.id[2].ToUpper() == "PLAYLIST.INSERT")
                                    {
                                        ags.ActionPLAddString = _ac.title;
                                        ags.ActionPLAddURL = _ac.url;
                                    }
                                    if (_ac.id[2].ToUpper() == "PLAYLIST.REMOVE")
                                    {
                                        ags.ActionPLDelString = _ac.title;
                                        ags.ActionPLDelURL = _ac.url;
                                    }
                                }
                            }
                            // ags is always a fresh object here, so the URL test is the real
                            // filter.
                            if (ags != null)
                            {
                                if (ags.URL != null)
                                {
                                    ags.NextPageUrl = NextPageUrl;
                                    ags.TotalTracks = TotalTracks;
                                    ags.MaxPage = MaxPage;
                                    // TrackPosition counts rows already in MediaList, placeholders
                                    // included, plus a page offset using the fixed multiplier 25.
                                    // For example, 100 rows, CurrentPage 3 and MaxPage 4 give 100
                                    // + 1 + 50 = 151. With CurrentPage 0, the second branch yields
                                    // rows + 1.
                                    if ((CurrentPage > 0) && (MaxPage > 0))
                                    {
                                        ags.TrackPosition = MediaList.Count + 1 + ((CurrentPage - 1) * 25);
                                    }
                                    else
                                    {
                                        ags.TrackPosition = MediaList.Count + 1 + (CurrentPage * 25);
                                    }
                                    ags.CurrentPage = CurrentPage;
                                    ags.ItemID = ep.id[2];
                                    // A row is replaced only if the index exists and the row there
                                    // carries the same ItemID. This keeps entries from another
                                    // list from overwriting rows, and an entry with no matching
                                    // row is never added to MediaList.
                                    if (MediaList.Count > Count)
                                    {
                                        if (MediaList[Count].ItemID == ags.ItemID)
                                        {
                                            MediaList.RemoveAt(Count);
                                            MediaList.Insert(Count, ags);
                                        }
                                    }
                                    // While more content is being requested for the list ItemsID,
                                    // each new item is also appended to Items, with Contains
                                    // guarding against adding the same item twice.
                                    if ((SetMoreContent == true) && (ags.ItemID == ItemsID))
                                    {
                                        if (!Items.Contains(ags))
                                        {
                                            Items.Add(ags);
                                        }
                                    }
                                }
                            }
                        }
                        // Cleared after one response, so only the first response that follows a
                        // request feeds Items.
                        if (SetMoreContent == true)
                        {
                            SetMoreContent = false;
                        }
                        // The data-changed event is raised only when the response had entries.
                        // Load-completed is raised below whenever the method gets this far, even
                        // without content.
                        tuninBrowserDataChanged?.Invoke("SyncPlaylist");
                    }
                }
                tuninBrowserLoadCompleted?.Invoke();
            }
            catch (Exception ex)
            {
                // Failures are only logged, and rows replaced before the failure stay in
                // MediaList.
                WriteInLogFile("ucTuIn :\t\t\t", "SyncPlayList :\t\t" + ex.ToString());
            }

        }
        /// <summary>
        /// Fills MediaList with one row per genre entry of the response. The logo pair is chosen
        /// once from the response's own images and applied to every row. Placeholders are appended
        /// first, then each entry overwrites the row at its running index, starting at 0. Each row
        /// becomes a "Genre" row when it has a URL, or "NoContent" otherwise.
        /// </summary>
        private void SyncGenre(string json)
        {
            try
            {
                EntriesGenre es = JsonConvert.DeserializeObject<EntriesGenre>(json);
                int LogoSize = 0;
                string LogoUrl = "";
                string LogoMediumUrl = "";
                // Same selection rule as for playlist entries: unsized images win outright, the
                // tallest sized image becomes the big logo, and the last in ImageMin..ImageMax
                // becomes the regular logo.
                if (es.images != null)
                {
                    foreach (var itemImage in es.images)
                    {
                        TunInBrowser.EntriesRadioImages ImagesChanged = JsonConvert.DeserializeObject<TunInBrowser.EntriesRadioImages>(itemImage.ToString());
                        if ((ImagesChanged.height == null) || (ImagesChanged.width == null))
                        {
                            if (ImagesChanged.url != null)
                            {
                                LogoUrl = ImagesChanged.url;
                                LogoMediumUrl = ImagesChanged.url;
                            }
                            continue;
                        }

                        if (ImagesChanged.height > LogoSize)
                        {
                            LogoUrl = ImagesChanged.url;
                            LogoSize = (int)ImagesChanged.height;
                        }
                        if ((ImagesChanged.height >= ImageMin) && (ImagesChanged.height <= ImageMax))
                        {
                            LogoMediumUrl = ImagesChanged.url;
                        }
                    }
                }
                if (es.content != null)
                {
                    Content content = JsonConvert.DeserializeObject<Content>(es.content.ToString());
                    if (content.entries != null)
                    {
                        if (content.entries == null)
                        {
                            return;
                        }
                        else
                        {
                            // One "---" placeholder per entry is appended each call. These
                            // placeholders carry no ItemID and no PageURL.
                            int Entries = content.entries.Count;
                            for (int aa = 0; aa < Entries; aa++)
                            {
                                VTunerItem ags = new VTunerItem();
                                ags.Name = "---";
                                ags.ItemType = "Placeholder";
                                MediaList.Add(ags);
                            }
                        }

                        // Incremented before use, so the first entry maps to index 0 of MediaList.
                        int Counter = -1;


                        foreach (var item1 in content.entries)
                        {
                            if (LoadingInterrupt) { return; }

                            Counter++;
                            // Each entry is parsed as EntriesGenre, but only its title and URL are
                            // used. Logos always come from the parent response.
                            TunInBrowser.EntriesGenre genre = JsonConvert.DeserializeObject<TunInBrowser.EntriesGenre>(item1.ToString());
                            VTunerItem ags = new VTunerItem();

                            ags.Name = genre.title;
                            ags.BURL = genre.url;
                            ags.BigLogo = LogoUrl;
                            ags.Logo = LogoMediumUrl;
                            ags.ItemType = "Genre";
                            // ags is always non-null here. The branch that matters is whether the
                            // genre has a URL: with one the row stays "Genre", without one it
                            // becomes "NoContent".
                            if (ags != null)
                            {
                                if (ags.BURL != null)
                                {
                                    ags.NextPageUrl = NextPageUrl;
                                    ags.TotalTracks = TotalTracks;
                                    ags.MaxPage = MaxPage;
                                    if ((CurrentPage > 0) && (MaxPage > 0))
                                    {
                                        // Same position formula as the playlist rows. For example,
                                        // 40 rows on page 2 of 3 give 40 + 1 + 25 = 66.
                                        ags.TrackPosition = MediaList.Count + 1 + ((CurrentPage - 1) * 25);
                                    }
                                    else
                                    {
                                        ags.TrackPosition = MediaList.Count + 1 + (CurrentPage * 25);
                                    }
                                    ags.CurrentPage = CurrentPage;
                                    // Carries over the PageURL of the row being replaced, so a
                                    // page assignment made earlier survives the overwrite.
                                    ags.PageURL = MediaList[Counter].PageURL;
                                    ags.ItemID = es.id[2];
                                    if (MediaList.Count > Counter)
                                    {
                                        // Unlike the playlist path, there is no ItemID check.
                                        // Whatever row is at this index is replaced.
                                        MediaList.RemoveAt(Counter);
                                        MediaList.Insert(Counter, ags);
                                    }
                                    // Same Items feeding rule as for playlists: only while
                                    // SetMoreContent is on and the response belongs to ItemsID.
                                    if ((SetMoreContent == true) && (ags.ItemID == ItemsID))
                                    {
                                        if (!Items.Contains(ags))
                                        {
                                            Items.Add(ags);
                                        }
                                    }
                                }
                                else
                                {
                                    ags.NextPageUrl = NextPageUrl;
                                    ags.TotalTracks = TotalTracks;
                                    ags.MaxPage = MaxPage;
                                    // A genre without a URL is still placed, but typed
                                    // "NoContent".
                                    ags.ItemType = "NoContent";
                                    if ((CurrentPage > 0) && (MaxPage > 0))
                                    {
                                        ags.TrackPosition = MediaList.Count + 1 + ((CurrentPage - 1) * 25);
                                    }
                                    else
                                    {
                                        ags.TrackPosition = MediaList.Count + 1 + (CurrentPage * 25);
                                    }
                                    ags.CurrentPage = CurrentPage;
                                    ags.PageURL = MediaList[Counter].PageURL;
                                    ags.ItemID = es.id[2];
                                    if (MediaList.Count > Counter)
                                    {
                                        MediaList.RemoveAt(Counter);
                                        MediaList.Insert(Counter, ags);
                                    }
                                    if ((SetMoreContent == true) && (ags.ItemID == ItemsID))
                                    {
                                        if (!Items.Contains(ags))
                                        {
                                            Items.Add(ags);
                                        }
                                    }
                                }
                            }
                        }
                        // Cleared once after all entries, so the next response does not feed
                        // Items.
                        if (SetMoreContent == true)
                        {
                            SetMoreContent = false;
                        }

                        // Raised only when the response had entries; load-completed below runs
                        // whenever content parsing ends normally.
                        tuninBrowserDataChanged?.Invoke("SyncGenre");
                    }
                }
                tuninBrowserLoadCompleted?.Invoke();
            }
            catch (Exception ex)
            {
                // Failures are only logged. Placeholders appended before the failure stay in
                // MediaList.
                WriteInLogFile("ucTuIn :\t\t\t", "SyncGenre :\t\t" + ex.ToString());
            }

        }

        /// <summary>
        /// Replaces the single MediaList row at ItemCounter with a Genre row built from one radio
        /// document, copying the shared paging state onto it. It raises no events, so the caller
        /// must refresh the view.
        /// </summary>
        void SyncGenreContent(string json, int ItemCounter)
        {
            try
            {
                VTunerItem _pl = new VTunerItem();
                EntriesRadio es = JsonConvert.DeserializeObject<EntriesRadio>(json);
                _pl.BURL = es.url;
                _pl.Name = es.title;
                // Indexing id[2] throws if the id array has fewer than three elements, and the
                // catch below only logs it.
                _pl.ItemID = es.id[2];
                _pl.ItemType = "Genre";
                int LogoSize = 0;
                string LogoUrl = "";
                string LogoMediumUrl = "";
                // Same logo rule as the list parsers. The logos are assigned only when images are
                // present.
                if (es.images != null)
                {
                    foreach (var itemImage in es.images)
                    {
                        TunInBrowser.EntriesRadioImages ImagesChanged = JsonConvert.DeserializeObject<TunInBrowser.EntriesRadioImages>(itemImage.ToString());
                        if ((ImagesChanged.height == null) || (ImagesChanged.width == null))
                        {
                            if (ImagesChanged.url != null)
                            {
                                LogoUrl = ImagesChanged.url;
                                LogoMediumUrl = ImagesChanged.url;
                            }
                            continue;
                        }

                        if (ImagesChanged.height > LogoSize)
                        {
                            LogoUrl = ImagesChanged.url;
                            LogoSize = (int)ImagesChanged.height;
                        }
                        if ((ImagesChanged.height >= ImageMin) && (ImagesChanged.height <= ImageMax))
                        {
                            LogoMediumUrl = ImagesChanged.url;
                        }
                    }
                    _pl.BigLogo = LogoUrl;
                    _pl.Logo = LogoMediumUrl;
                }
                // _pl is always non-null. The URL decides between a Genre row and a NoContent row.
                if (_pl != null)
                {
                    if (_pl.BURL != null)
                    {
                        _pl.NextPageUrl = NextPageUrl;
                        _pl.TotalTracks = TotalTracks;
                        _pl.MaxPage = MaxPage;
                        if ((CurrentPage > 0) && (MaxPage > 0))
                        {
                            // Position uses the current MediaList count and the fixed multiplier
                            // 25. For example, 10 rows on page 1 give 11.
                            _pl.TrackPosition = MediaList.Count + 1 + ((CurrentPage - 1) * 25);
                        }
                        else
                        {
                            _pl.TrackPosition = MediaList.Count + 1 + (CurrentPage * 25);
                        }
                        _pl.CurrentPage = CurrentPage;

                        // An index beyond the end of MediaList drops the built row without any
                        // notice.
                        if (MediaList.Count > ItemCounter)
                        {
                            // The replaced row's PageURL is kept on the new row.
                            _pl.PageURL = MediaList[ItemCounter].PageURL;
                            MediaList.RemoveAt(ItemCounter);
                            MediaList.Insert(ItemCounter, _pl);
                        }
                    }
                    else
                    {
                        _pl.NextPageUrl = NextPageUrl;
                        _pl.TotalTracks = TotalTracks;
                        _pl.MaxPage = MaxPage;
                        // Without a URL, the row is still written but typed "NoContent", so the
                        // position is not left as a placeholder.
                        _pl.ItemType = "NoContent";
                        if ((CurrentPage > 0) && (MaxPage > 0))
                        {
                            _pl.TrackPosition = MediaList.Count + 1 + ((CurrentPage - 1) * 25);
                        }
                        else
                        {
                            _pl.TrackPosition = MediaList.Count + 1 + (CurrentPage * 25);
                        }
                        _pl.CurrentPage = CurrentPage;

                        if (MediaList.Count > ItemCounter)
                        {
                            _pl.PageURL = MediaList[ItemCounter].PageURL;
                            MediaList.RemoveAt(ItemCounter);
                            MediaList.Insert(ItemCounter, _pl);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse failure leaves the existing row untouched and is only logged.
                WriteInLogFile("ucTuIn :\t\t\t", "SyncGenreCont :\t\t" + ex.ToString());
            }
        }

        /// <summary>
        /// Replaces the MediaList row at ItemCounter with a "playlist" row built from one playlist
        /// summary. The row gets its title, description, track count, logos and action URLs, plus
        /// the shared paging state. It raises no events.
        /// </summary>
        void SyncPlayListContent(string json, int ItemCounter)
        {
            try
            {
                VTunerItem _pl = new VTunerItem();
                EntriesPlayList es = JsonConvert.DeserializeObject<EntriesPlayList>(json);

                int LogoSize = 0;
                string LogoUrl = "";
                string LogoMediumUrl = "";
                // Same image rule as elsewhere. Here the logos are assigned unconditionally
                // further down, so a playlist without images gets empty strings for both.
                if (es.images != null)
                {
                    foreach (var itemImage in es.images)
                    {
                        TunInBrowser.EntriesRadioImages ImagesChanged = JsonConvert.DeserializeObject<TunInBrowser.EntriesRadioImages>(itemImage.ToString());
                        if ((ImagesChanged.height == null) || (ImagesChanged.width == null))
                        {
                            if (ImagesChanged.url != null)
                            {
                                LogoUrl = ImagesChanged.url;
                                LogoMediumUrl = ImagesChanged.url;
                            }
                            continue;
                        }

                        if (ImagesChanged.height > LogoSize)
                        {
                            LogoUrl = ImagesChanged.url;
                            LogoSize = (int)ImagesChanged.height;
                        }
                        if ((ImagesChanged.height >= ImageMin) && (ImagesChanged.height <= ImageMax))
                        {
                            LogoMediumUrl = ImagesChanged.url;
                        }
                    }
                }

                if (es.actions != null)
                {
                    foreach (var item_a in es.actions)
                    {
                        TunInBrowser.Actions _ac = JsonConvert.DeserializeObject<TunInBrowser.Actions>(item_a.ToString());
                        // Action ids are compared without regard to case. A later action with the
                        // same id overwrites the earlier title and URL.
                        if (_ac.id[2].ToUpper() == "FAVORITE.INSERT")
                        {
                            _pl.ActionAddString = _ac.title;
                            _pl.ActionAddURL = _ac.url;
                        }
                        // Both FAVORITE.REMOVE and PLAYLIST.DELETE fill the delete slot, so
                        // whichever appears later in the list wins.
                        if (_ac.id[2].ToUpper() == "FAVORITE.REMOVE" || _ac.id[2].ToUpper() == "PLAYLIST.DELETE")
                        {
                            _pl.ActionDelString = _ac.title;
                            _pl.ActionDelURL = _ac.url;
                        }
                        if (_ac.id[2].ToUpper() == "PLAYLIST.INSERT")
                        {
                            _pl.ActionPLAddString = _ac.title;
                            _pl.ActionPLAddURL = _ac.url;
                        }
                        if (_ac.id[2].ToUpper() == "PLAYLIST.REMOVE")
                        {
                            _pl.ActionPLDelString = _ac.title;
                            _pl.ActionPLDelURL = _ac.url;
                        }
                    }

                }
                // Typed "playlist" in lowercase, and switched to "NoContent" below when the
                // summary has no URL.
                _pl.ItemType = "playlist";
                _pl.Name = es.title;
                _pl.ItemID = es.id[2];
                _pl.BURL = es.url;
                // The track count is stored as text.
                _pl.ItemsCount = es.tracks.ToString();
                _pl.StationDesc = es.description;
                _pl.BigLogo = LogoUrl;
                _pl.Logo = LogoMediumUrl;
                if (_pl != null)
                {
                    // _pl is always non-null, so only the URL test chooses the branch.
                    if (_pl.BURL != null)
                    {
                        _pl.NextPageUrl = NextPageUrl;
                        _pl.TotalTracks = TotalTracks;
                        _pl.MaxPage = MaxPage;
                        if ((CurrentPage > 0) && (MaxPage > 0))
                        {
                            // Position uses the current row count and the fixed multiplier 25. For
                            // example, 60 rows on page 3 of 3 give 60 + 1 + 50 = 111.
                            _pl.TrackPosition = MediaList.Count + 1 + ((CurrentPage - 1) * 25);
                        }
                        else
                        {
                            _pl.TrackPosition = MediaList.Count + 1 + (CurrentPage * 25);
                        }
                        _pl.CurrentPage = CurrentPage;

                        // The row is written only when ItemCounter is inside MediaList. Otherwise
                        // the built row is discarded.
                        if (MediaList.Count > ItemCounter)
                        {
                            // Keeps the page URL of the row being replaced.
                            _pl.PageURL = MediaList[ItemCounter].PageURL;
                            MediaList.RemoveAt(ItemCounter);
                            MediaList.Insert(ItemCounter, _pl);
                        }
                    }
                    else
                    {
                        _pl.NextPageUrl = NextPageUrl;
                        _pl.TotalTracks = TotalTracks;
                        _pl.MaxPage = MaxPage;
                        // A playlist without a URL keeps its actions and logos but is typed
                        // "NoContent".
                        _pl.ItemType = "NoContent";
                        if ((CurrentPage > 0) && (MaxPage > 0))
                        {
                            _pl.TrackPosition = MediaList.Count + 1 + ((CurrentPage - 1) * 25);
                        }
                        else
                        {
                            _pl.TrackPosition = MediaList.Count + 1 + (CurrentPage * 25);
                        }
                        _pl.CurrentPage = CurrentPage;

                        // The same bounds rule applies to the NoContent row.
                        if (MediaList.Count > ItemCounter)
                        {
                            _pl.PageURL = MediaList[ItemCounter].PageURL;
                            MediaList.RemoveAt(ItemCounter);
                            MediaList.Insert(ItemCounter, _pl);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the target row keeps its previous contents.
                WriteInLogFile("ucTuIn :\t\t\t", "SyncPlayListCon :\t\t" + ex.ToString());
            }
        }
    }
}
