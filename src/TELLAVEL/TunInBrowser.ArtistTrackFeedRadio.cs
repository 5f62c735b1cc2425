/*
 * Turns JSON responses for artist, track, feed and radio pages into VTunerItem rows in the shared
 * MediaList. The artist and feed handlers build a skeleton of placeholder rows sized to the
 * collection total when the list is empty, stamping each row with its page URL and page number.
 * They then overwrite the slots for the entries that arrived, indexed from the collection offset.
 * SyncTrack later swaps one slot for a fully detailed track, and SyncRadio expands one station
 * into one row per stream. All handlers share class state: MediaList, the paging fields,
 * LoadedPages, SetPagesReq, and the SetMoreContent/ItemsID pair, which copies matching rows into
 * Items and is cleared after a pass. Exceptions are caught and written to the log file instead of
 * propagating.
 */
namespace TELLAVEL
{
    #region using

    using Android.Graphics;
    using Android.Util;
    using Android.Widget;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using OssToolkitDroid;
    using System;
    using System.IO;
    using System.Linq;
    #endregion using

    public partial class TunInBrowser
    {
        /// <summary>
        /// Builds or fills the artist track list from one page of JSON. It picks logos, lays down a
        /// placeholder for each track on the first page, then writes this page's entries into their
        /// slots. Any exception is logged and swallowed, so a bad response leaves MediaList as far
        /// as it got and raises neither event.
        /// </summary>
        private void SyncArtist(string json)
        {
            try
            {


                var Artist = JsonConvert.DeserializeObject<Artist>(json);

                string bigLogo = "";
                string Logo = "";

                // Title is normalised to empty because it is copied into every track row's
                // Interpret below.
                if (Artist.title == null)
                {
                    Artist.title = "";
                }

                if (Artist.images != null)
                {

                    // Holds the height of the tallest sized image seen so far; starting at 0 means
                    // the first sized image with a positive height takes bigLogo.
                    int logoHeight = 0;
                    try
                    {
                        // Example: with sized images of height 100 and 600, where only 100 lies in
                        // ImageMin..ImageMax, bigLogo ends as the 600 image and Logo as the 100
                        // image.
                        foreach (var entry in Artist.images)
                        {
                            var image = JsonConvert.DeserializeObject<EntriesRadioImages>(entry.ToString());

                            // An image missing either dimension overwrites both logos when it has
                            // a URL, so its position in the array matters. A later sized image can
                            // still take bigLogo if it is taller than the tallest sized image
                            // before it, and Logo if its height is in range.
                            if (image.height == null | image.width == null)
                            {
                                if (image.url != null)
                                {
                                    bigLogo = image.url;
                                    Logo = image.url;
                                }
                            }
                            else
                            {
                                if (image.height > logoHeight)
                                {
                                    bigLogo = image.url;
                                    logoHeight = (int)image.height;
                                }

                                // Logo takes the last image whose height falls inside
                                // ImageMin..ImageMax inclusive, not the closest one. If none fits,
                                // Logo keeps whatever a dimensionless image set, or stays empty.
                                if (image.height >= ImageMin && image.height <= ImageMax)
                                {
                                    Logo = image.url;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Image errors are logged on their own, so the track list is still built
                        // with the logos gathered before the failure.
                        WriteInLogFile("ucTuIn :\t\t\t", "SyncArtistImage :\t\t" + ex.ToString());
                    }
                }

                if (Artist.content != null)
                {

                    var content = JsonConvert.DeserializeObject<Content>(Artist.content.ToString());

                    int limit = 0;
                    int offset = 0;
                    string url = "";
                    string replace = "";

                    // Slot index for this page's entries; it is advanced before each use, so -1
                    // means the first entry lands at index 0.
                    int dataItemCounter = -1;

                    // Without pagination the page is treated as the whole list. One "---"
                    // placeholder per entry is appended, and the entries below overwrite slots
                    // from index 0 because offset stays 0. A missing entries array ends the method
                    // without raising any event.
                    if (content.pagination == null)
                    {
                        if (content.entries == null)
                            return;
                        int count = content.entries.Count;

                        for (int i = 0; i < count; i++)
                        {
                            VTunerItem itm = new VTunerItem();
                            itm.Name = "---";
                            itm.ItemType = "Placeholder";

                            MediaList.Add(itm);
                        }
                    }
                    else
                    {
                        // Defaults keep the reads below valid when collection or pages are absent;
                        // limit and offset then stay 0, and url and replace stay empty.
                        var collection = new Collection();
                        var pagination = new Pagination();
                        var pagingPages = new PaginationPages();

                        if (content.collection != null)
                        {
                            collection = JsonConvert.DeserializeObject<Collection>(content.collection.ToString());
                            // TotalTracks, CurrentPage, MaxPage and NextPageUrl are class fields,
                            // so values from this page stay in place for later calls. Parts
                            // missing from the response leave their previous values untouched.
                            TotalTracks = collection.size;
                            limit = collection.limit;
                            offset = collection.offset;

                        }
                        if (content.pagination != null)
                        {
                            pagination = JsonConvert.DeserializeObject<Pagination>(content.pagination.ToString());

                            if (pagination.pages != null)
                            {

                                pagingPages = JsonConvert.DeserializeObject<PaginationPages>(pagination.pages.ToString());

                                if (pagination.next != null)
                                {
                                    // When next is absent, NextPageUrl keeps the value from an
                                    // earlier response.
                                    NextPageUrl = pagination.next;
                                }

                                CurrentPage = pagingPages.current;

                                if (pagingPages.values != null)
                                {
                                    // MaxPage is the count of entries in pages.values, not a
                                    // number read directly from the response.
                                    MaxPage = pagingPages.values.Count;
                                }

                                if (pagingPages.url != null)
                                {
                                    url = pagingPages.url;
                                }

                                if (pagingPages.replace != null)
                                {
                                    replace = pagingPages.replace;
                                }
                            }
                        }

                        // The placeholder skeleton is built only when the list is empty, that is,
                        // for the first page received. Later pages skip it and only fill slots by
                        // offset.
                        if (MediaList.Count == 0)
                        {

                            // string.Replace throws ArgumentException for an empty search string,
                            // hence the check. Example: url "list?p=N", replace "N" and
                            // CurrentPage 1 give "list?p=1".
                            string PageURL = replace == "" ? url : url.Replace(replace, CurrentPage.ToString());
                            LoadedPages.Add(PageURL);
                            // With no total there are no slots to lay out. Returning here also
                            // skips the entries loop and both events, though the page URL is
                            // already recorded.
                            if (TotalTracks == 0)
                            {
                                return;
                            }
                            // One placeholder per track in the whole collection, not just this
                            // page, so the list reaches its full length before later pages arrive.
                            for (int i = 0; i < TotalTracks; i++)
                            {
                                // Stopping mid-loop leaves a partial skeleton and raises no
                                // events.
                                if (LoadingInterrupt)
                                {
                                    return;
                                }

                                string PageUrl = url;
                                string PageRep = replace;
                                // Page number per slot: with limit 25, i = 0..24 give page 1 and i
                                // = 30 gives 30/25+1 = 2. If limit is 0 because there was no
                                // collection object, the division below throws
                                // DivideByZeroException, which the outer catch logs.
                                string ReplString = PageRep == "" ? PageUrl : PageUrl.Replace(PageRep, (i / limit + 1).ToString());

                                VTunerItem itm = new VTunerItem();
                                itm.MaxPage = MaxPage;
                                itm.PageURL = ReplString;
                                // Positions count from the collection offset, so a first page with
                                // offset 0 numbers the slots 0..TotalTracks-1.
                                itm.TrackPosition = offset + i;
                                itm.CurrentPage = i / limit + 1;
                                // Placeholders carry the artist's id (third element of its id
                                // array), so a SyncTrack call passing that same id can replace
                                // them.
                                itm.ItemID = Artist.id[2];
                                itm.Name = "-  -  -";
                                itm.ItemType = "Placeholder";

                                itm.TotalTracks = TotalTracks;

                                MediaList.Add(itm);
                                // Set on every placeholder; the first assignment already makes it
                                // true.
                                SetPagesReq = true;
                            }
                        }

                    }

                    if (content.entries != null)
                    {
                        // Example: offset 50 starts the counter at 49, so after the increment the
                        // first entry goes to slot 50. Offset 0 starts at -1 and fills from slot
                        // 0.
                        if (offset > 0) { dataItemCounter = offset - 1; } else { dataItemCounter = -1; }
                        foreach (var entry in content.entries)
                        {
                            dataItemCounter ++;
                            if (LoadingInterrupt)
                            {
                                return;
                            }
                           
                            // Each entry is parsed as EntriesGenre; only its title, id and url are
                            // used.
                            var entrie = JsonConvert.DeserializeObject<EntriesGenre>(entry.ToString());

                            VTunerItem itm = new VTunerItem();

                            itm.Name = entrie.title;
                            // Unlike the placeholders, which carry Artist.id[2], filled rows carry
                            // the entry's own id[2].
                            itm.ItemID = entrie.id[2];

                            itm.Interpret = Artist.title;

                            itm.BURL = entrie.url;

                            itm.BigLogo = bigLogo;
                            itm.Logo = Logo;
                            itm.ItemType = "Artist";

                            if (itm != null)
                            {
                                // Entries with a url become "Artist" rows. Entries without one are
                                // kept as "NoContent" rows with the same paging data, so their
                                // slot is still filled.
                                if (itm.BURL != null)
                                {
                                    itm.NextPageUrl = NextPageUrl;

                                    itm.TotalTracks = TotalTracks;
                                    itm.MaxPage = MaxPage;
                                    // Example: CurrentPage 3, MaxPage 4 and 100 rows in MediaList
                                    // give 100 + 1 + 2*25 = 151. With CurrentPage 0 the else
                                    // branch gives Count + 1. The page size 25 is fixed here,
                                    // independent of limit.
                                    if (CurrentPage > 0 & MaxPage > 0)
                                    {
                                        itm.TrackPosition = MediaList.Count + 1 + (CurrentPage - 1) * 25;
                                    }
                                    else
                                    {
                                        itm.TrackPosition = MediaList.Count + 1 + CurrentPage * 25;
                                    }
                                    itm.CurrentPage = CurrentPage;
                                    // The slot is replaced only if it exists; an entry whose index
                                    // is at or past the end of the list is dropped, not appended.
                                    if (MediaList.Count > dataItemCounter)
                                    {
                                        MediaList.RemoveAt(dataItemCounter);
                                        MediaList.Insert(dataItemCounter, itm);
                                    }

                                    // While SetMoreContent is on, rows whose ItemID equals ItemsID
                                    // are also collected into Items, and Contains keeps the same
                                    // instance from being added twice.
                                    if (SetMoreContent)
                                    {
                                        if (itm.ItemID == ItemsID)
                                        {
                                            if (!Items.Contains(itm))
                                                Items.Add(itm);
                                        }
                                    }
                                }
                                else
                                {
                                    // Same paging and placement as the branch above, but typed
                                    // NoContent because the entry has no url to open.
                                    itm.NextPageUrl = NextPageUrl;

                                    itm.TotalTracks = TotalTracks;
                                    itm.MaxPage = MaxPage;
                                    itm.ItemType = "NoContent";

                                    if (CurrentPage > 0 & MaxPage > 0)
                                    {
                                        itm.TrackPosition = MediaList.Count + 1 + (CurrentPage - 1) * 25;
                                    }
                                    else
                                    {
                                        itm.TrackPosition = MediaList.Count + 1 + CurrentPage * 25;
                                    }
                                    itm.CurrentPage = CurrentPage;
                                    if (MediaList.Count > dataItemCounter)
                                    {
                                        MediaList.RemoveAt(dataItemCounter);
                                        MediaList.Insert(dataItemCounter, itm);
                                    }

                                    if (SetMoreContent)
                                    {
                                        if (itm.ItemID == ItemsID)
                                        {
                                            if (!Items.Contains(itm))
                                                Items.Add(itm);
                                        }
                                    }
                                }
                            }
                        }

                        // The flag covers one response; clearing it means the next response fills
                        // MediaList without touching Items.
                        if (SetMoreContent)
                        {
                            SetMoreContent = false;
                        }

                        if (tuninBrowserDataChanged != null)
                        {
                            // Subscribers get the method name as a tag. This is raised only when
                            // the page had entries.
                            tuninBrowserDataChanged("SyncArtist");
                        }
                    }
                }

                // Raised after any artist response that got this far, with or without content;
                // early returns and exceptions skip it.
                if (tuninBrowserLoadCompleted != null)
                {
                    tuninBrowserLoadCompleted();
                }

            }
            catch (Exception e)
            {
                WriteInLogFile("ucTuIn :\t\t\t", "SyncArtist :\t\t" + e.ToString());
            }
        }

        /// <summary>
        /// Turns one track's JSON into a full row and puts it at index ItemCounter, replacing the
        /// row there only when that row carries itemid. It never appends. ItemCounter -1 or a slot
        /// holding another id leaves MediaList unchanged, and no event is raised.
        /// </summary>
        private void SyncTrack(string json, int ItemCounter, string itemid)
        {
            // Checked before parsing, so an interrupted load does no work on the JSON.
            if (LoadingInterrupt)
            {
                return;
            }

            try
            {
                var AlbumTrack = JsonConvert.DeserializeObject<AlbumTrack>(json);

                // -1 means there is no slot to fill; returning here also leaves SetMoreContent as
                // it was.
                if (ItemCounter == -1)
                    return;

                VTunerItem itm = new VTunerItem();
                int imageHeight = 0;
                string bigLogo = "";
                string Logo = "";
                itm.Name = AlbumTrack.title;

                if (AlbumTrack.description != null) { itm.StationDesc = AlbumTrack.description; }


                // Same selection rule as for the artist logos: the tallest sized image goes to
                // BigLogo, the last in-range height to Logo, and dimensionless images override
                // both. Logos are assigned only when images is present.
                if (AlbumTrack.images != null)
                {
                    foreach (var entry in AlbumTrack.images)
                    {
                        var image = JsonConvert.DeserializeObject<EntriesRadioImages>(entry.ToString());

                        if (image.height == null | image.width == null)
                        {
                            if (image.url != null)
                            {
                                bigLogo = image.url;
                                Logo = image.url;
                            }
                        }
                        else
                        {
                            if (image.height > imageHeight)
                            {
                                bigLogo = image.url;
                                imageHeight = (int)image.height;
                            }

                            if (image.height >= ImageMin && image.height <= ImageMax)
                            {
                                Logo = image.url;
                            }
                        }
                    }
                    itm.BigLogo = bigLogo;
                    itm.Logo = Logo;
                }

                if (AlbumTrack.duration != 0)
                {
                    // Duration is in seconds and formatted by TimeSpan.ToString, e.g. 245 becomes
                    // "00:04:05" and 3725 becomes "01:02:05". A duration of zero leaves Duration
                    // unset.
                    TimeSpan t = TimeSpan.FromSeconds(AlbumTrack.duration);
                    itm.Duration = t.ToString();
                }

                if (AlbumTrack.streams != null)
                {
                    // GetStreams receives the row to fill from the stream list, with the tag
                    // "track".
                    GetStreams(AlbumTrack.streams, itm, "track");
                }
                else
                {
                    // An empty but non-null URL still passes the URL != null check below, so a
                    // track without streams is stored as a NoStream row.
                    itm.URL = "";
                    itm.ItemType = "NoStream";
                }

                if (AlbumTrack.artist != null)
                {
                    // Artist and album are both parsed as AlbumArtist, since only title and url
                    // are read from each.
                    var albumArtist = JsonConvert.DeserializeObject<AlbumArtist>(AlbumTrack.artist.ToString());

                    itm.Interpret = albumArtist.title;
                    itm.InterpretURL = albumArtist.url;

                }
                if (AlbumTrack.album != null)
                {
                    var albumAlbum = JsonConvert.DeserializeObject<AlbumArtist>(AlbumTrack.album.ToString());

                    itm.Album = albumAlbum.title;
                    itm.AlbumURL = albumAlbum.url;

                }

                if (AlbumTrack.actions != null)
                {
                    // Each action id (third element, compared in upper case) maps to one pair of
                    // label and URL fields. Unknown ids are ignored, and if an id repeats, the
                    // last action wins.
                    foreach (var entry in AlbumTrack.actions)
                    {
                        var action = JsonConvert.DeserializeObject<Actions>(entry.ToString());

                        if (action.id[2].ToUpper() == "FAVORITE.INSERT")
                        {
                            itm.ActionAddString = action.title;
                            itm.ActionAddURL = action.url;
                        }
                        if (action.id[2].ToUpper() == "FAVORITE.REMOVE")
                        {
                            itm.ActionDelString = action.title;
                            itm.ActionDelURL = action.url;
                        }
                        if (action.id[2].ToUpper() == "PLAYLIST.INSERT")
                        {
                            itm.ActionPLAddString = action.title;
                            itm.ActionPLAddURL = action.url;
                        }

                        if (action.id[2].ToUpper() == "PLAYLIST.REMOVE")
                        {
                            itm.ActionPLDelString = action.title;
                            itm.ActionPLDelURL = action.url;
                        }
                    }
                }

                if (AlbumTrack.context != null)
                {
                    JsonConvert.DeserializeObject<AirAbleContext>(AlbumTrack.context.ToString());
                }

                itm.BURL = AlbumTrack.url;

                if (itm != null)
                {
                    // A row is placed only if it has a URL, either from GetStreams or the empty
                    // one set for NoStream.
                    if (itm != null && itm.URL != null)
                    {
                        itm.NextPageUrl = NextPageUrl;

                        itm.TotalTracks = TotalTracks;
                        itm.MaxPage = MaxPage;
                        itm.CurrentPage = CurrentPage;
                        if (MediaList.Count > ItemCounter)
                        {
                            // The page URL is taken from the row being replaced, so the slot keeps
                            // the page it belongs to.
                            itm.PageURL = MediaList[ItemCounter].PageURL;
                        }
                        itm.TrackPosition = ItemCounter;
                        itm.ItemID = itemid;

                        if (MediaList.Count > ItemCounter)
                        {
                            // The id check places the track only if the slot still belongs to the
                            // list it was requested for; if MediaList now holds another item's
                            // rows, the result is dropped.
                            if (MediaList[ItemCounter].ItemID == itm.ItemID)
                            {
                                MediaList.RemoveAt(ItemCounter);
                                MediaList.Insert(ItemCounter, itm);
                            }
                        }

                        if (SetMoreContent)
                        {
                            if (itm.ItemID == ItemsID)
                            {

                                if (!Items.Contains(itm))
                                    Items.Add(itm);
                            }
                        }
                    }
                }

                // Cleared even when the row was not placed, so one SyncTrack call ends a
                // SetMoreContent pass.
                if (SetMoreContent)
                {
                    SetMoreContent = false;
                }
            }
            catch (Exception e)
            {
                WriteInLogFile("ucTuIn :\t\t\t", "SyncTrack :\t\t" + e.ToString());
            }
        }
        /// <summary>
        /// Builds rows for a feed. Feed-level data (title, url, description, slogan, actions,
        /// logos) goes into a template item, and each listing entry becomes a copy of it with its
        /// own title and url, placed by the collection offset. Raises tuninBrowserDataChanged but
        /// not the load-completed event.
        /// </summary>
        private void SyncFeed(string json)
        {
            try
            {
                var FeedHolder = JsonConvert.DeserializeObject<Feed>(json);

                VTunerItem itm = new VTunerItem();
                itm.Name = FeedHolder.title;
                itm.BURL = FeedHolder.url;
                itm.StationDesc = FeedHolder.description;
                itm.Slogan = FeedHolder.slogan;
                // Entry rows with a url inherit this "Feed" type from the template.
                itm.ItemType = "Feed";

                if (FeedHolder.actions != null)
                {
                    foreach (var entry in FeedHolder.actions)
                    {
                        var action = JsonConvert.DeserializeObject<Actions>(entry.ToString());

                        // Same action mapping as in SyncTrack; the matched labels and URLs are
                        // copied into every entry row below.
                        if (action.id[2].ToUpper() == "FAVORITE.INSERT")
                        {
                            itm.ActionAddString = action.title;
                            itm.ActionAddURL = action.url;
                        }
                        if (action.id[2].ToUpper() == "FAVORITE.REMOVE")
                        {
                            itm.ActionDelString = action.title;
                            itm.ActionDelURL = action.url;
                        }
                        if (action.id[2].ToUpper() == "PLAYLIST.INSERT")
                        {
                            itm.ActionPLAddString = action.title;
                            itm.ActionPLAddURL = action.url;
                        }

                        if (action.id[2].ToUpper() == "PLAYLIST.REMOVE")
                        {
                            itm.ActionPLDelString = action.title;
                            itm.ActionPLDelURL = action.url;
                        }
                    }
                }
                int imageHeight = 0;
                string bigLogo = "";
                string Logo = "";

                if (FeedHolder.images != null)
                {
                    foreach (var entry in FeedHolder.images)
                    {
                        var image = JsonConvert.DeserializeObject<EntriesRadioImages>(entry.ToString());

                        if (image.height == null | image.width == null)
                        {
                            if (image.url != null)
                            {
                                bigLogo = image.url;
                                Logo = image.url;
                            }
                        }
                        else
                        {
                            if (image.height > imageHeight)
                            {
                                bigLogo = image.url;
                                imageHeight = (int)image.height;
                            }

                            if (image.height >= ImageMin && image.height <= ImageMax)
                            {
                                Logo = image.url;
                            }
                        }
                    }
                    // Logos go into the template only when images exists; otherwise entry rows
                    // inherit the template's unset values.
                    itm.BigLogo = bigLogo;
                    itm.Logo = Logo;
                }

                if (FeedHolder.content != null)
                {

                    var content = JsonConvert.DeserializeObject<Content>(FeedHolder.content.ToString());

                    int limit = 0;
                    int offset = 0;
                    string url = "";
                    string replace = "";

                    int dataItemCounter = -1;

                    // Same pagination and skeleton handling as SyncArtist, except that the
                    // first-page placeholders here carry no ItemID.
                    if (content.pagination == null)
                    {
                        if (content.entries == null)
                            return;
                        int count = content.entries.Count;

                        for (int i = 0; i < count; i++)
                        {
                            VTunerItem itms = new VTunerItem();
                            itms.Name = "---";
                            itms.ItemType = "Placeholder";

                            MediaList.Add(itms);
                        }
                    }
                    else
                    {

                        var collection = new Collection();
                        var pagination = new Pagination();
                        var pagingPages = new PaginationPages();

                        if (content.collection != null)
                        {
                            collection = JsonConvert.DeserializeObject<Collection>(content.collection.ToString());
                            TotalTracks = collection.size;
                            limit = collection.limit;
                            offset = collection.offset;

                        }
                        if (content.pagination != null)
                        {
                            pagination = JsonConvert.DeserializeObject<Pagination>(content.pagination.ToString());

                            if (pagination.pages != null)
                            {

                                pagingPages = JsonConvert.DeserializeObject<PaginationPages>(pagination.pages.ToString());

                                if (pagination.next != null)
                                {
                                    NextPageUrl = pagination.next;
                                }

                                CurrentPage = pagingPages.current;

                                if (pagingPages.values != null)
                                {
                                    MaxPage = pagingPages.values.Count;
                                }

                                if (pagingPages.url != null)
                                {
                                    url = pagingPages.url;
                                }

                                if (pagingPages.replace != null)
                                {
                                    replace = pagingPages.replace;
                                }
                            }
                        }

                        if (MediaList.Count == 0)
                        {

                            string PageURL = replace == "" ? url : url.Replace(replace, CurrentPage.ToString());
                            LoadedPages.Add(PageURL);
                            if (TotalTracks == 0)
                            {
                                return;
                            }
                            for (int i = 0; i < TotalTracks; i++)
                            {
                                string PageUrl = url;
                                string PageRep = replace;
                                // Same page-number calculation as in SyncArtist. A limit of 0
                                // makes the division below throw, and the outer catch logs it.
                                string ReplString = PageRep == "" ? PageUrl : PageUrl.Replace(PageRep, (i / limit + 1).ToString());

                                VTunerItem itms = new VTunerItem();
                                itms.MaxPage = MaxPage;
                                itms.PageURL = ReplString;
                                itms.TrackPosition = offset + i;
                                itms.CurrentPage = i / limit + 1;
                                itms.Name = "-  -  -";
                                itms.ItemType = "Placeholder";

                                itms.TotalTracks = TotalTracks;

                                MediaList.Add(itms);
                                SetPagesReq = true;
                            }
                        }

                    }

                    if (content.entries != null)
                    {
                        // Example: offset 25 gives a start of 24, so the first entry of this page
                        // fills slot 25.
                        if (offset > 0) { dataItemCounter = offset - 1; } else { dataItemCounter = -1; }
                        foreach (var entry in content.entries)
                        {
                            dataItemCounter++;
                            var entrie = JsonConvert.DeserializeObject<EntriesListing>(entry.ToString());

                            VTunerItem itms = new VTunerItem();

                            // Template fields are copied one by one so that each row is a separate
                            // object; Name and BURL are then overwritten from the entry.
                            itms.Name = itm.Name;

                            itms.BURL = itm.BURL;
                            itms.StationDesc = itm.StationDesc;
                            itms.Slogan = itm.Slogan;
                            itms.ItemType = itm.ItemType;

                            itms.ActionAddString = itm.ActionAddString;
                            itms.ActionAddURL = itm.ActionAddURL;

                            itms.ActionDelString = itm.ActionDelString;
                            itms.ActionDelURL = itm.ActionDelURL;

                            itms.ActionPLAddString = itm.ActionPLAddString;
                            itms.ActionPLAddURL = itm.ActionPLAddURL;

                            itms.ActionPLDelString = itm.ActionPLDelString;
                            itms.ActionPLDelURL = itm.ActionPLDelURL;

                            itms.BigLogo = itm.BigLogo;
                            // Logo here is taken from the template's BigLogo.
                            itms.Logo = itm.BigLogo;

                            itms.Name = entrie.title;
                            itms.BURL = entrie.url;
                            if (itms.BURL != null)
                            {
                                itms.NextPageUrl = NextPageUrl;

                                itms.TotalTracks = TotalTracks;
                                itms.MaxPage = MaxPage;
                                if (CurrentPage > 0 & MaxPage > 0)
                                {
                                    itms.TrackPosition = MediaList.Count + 1 + (CurrentPage - 1) * 25;
                                }
                                else
                                {
                                    itms.TrackPosition = MediaList.Count + 1 + CurrentPage * 25;
                                }
                                itms.CurrentPage = CurrentPage;
                                // Every entry row gets the feed's id instead of an id of its own,
                                // so matching against ItemsID selects all rows of the feed
                                // together.
                                itms.ItemID = FeedHolder.id[2];

                                if (MediaList.Count > dataItemCounter)
                                {
                                    MediaList.RemoveAt(dataItemCounter);
                                    MediaList.Insert(dataItemCounter, itms);
                                }


                                if (SetMoreContent)
                                {
                                    if (itms.ItemID == ItemsID)
                                    {
                                        if (!Items.Contains(itms))
                                            Items.Add(itms);
                                    }
                                }
                            }
                            else
                            {
                                itms.NextPageUrl = NextPageUrl;

                                itms.TotalTracks = TotalTracks;
                                itms.MaxPage = MaxPage;
                                // Entries without a url are typed NoContent but still occupy their
                                // slot.
                                itms.ItemType = "NoContent";

                                if (CurrentPage > 0 & MaxPage > 0)
                                {
                                    itms.TrackPosition = MediaList.Count + 1 + (CurrentPage - 1) * 25;
                                }
                                else
                                {
                                    itms.TrackPosition = MediaList.Count + 1 + CurrentPage * 25;
                                }
                                itms.CurrentPage = CurrentPage;
                                itms.ItemID = FeedHolder.id[2];

                                if (MediaList.Count > dataItemCounter)
                                {
                                    MediaList.RemoveAt(dataItemCounter);
                                    MediaList.Insert(dataItemCounter, itms);
                                }


                                if (SetMoreContent)
                                {
                                    if (itms.ItemID == ItemsID)
                                    {
                                        if (!Items.Contains(itms))
                                            Items.Add(itms);
                                    }
                                }
                            }
                        }

                        if (SetMoreContent)
                        {
                            SetMoreContent = false;
                        }

                        if (tuninBrowserDataChanged != null)
                        {
                            tuninBrowserDataChanged("SyncFeed");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                WriteInLogFile("ucTuIn :\t\t\t", "SyncFeed :\t\t" + e.ToString());
            }
        }

        /// <summary>
        /// Expands one station's JSON into one "Stream" row per stream variant. Placeholders for
        /// all variants are appended first, then each variant that has a codec replaces its slot.
        /// Description, slogan, actions and logos are shared by every row, and the load-completed
        /// event fires even when there are no streams.
        /// </summary>
        private void SyncRadio(string json)
        {
            try
            {
                var radio = JsonConvert.DeserializeObject<StationRadio>(json);

                int imageHeight = 0;
                string bigLogo = "";
                string Logo = "";

                if (radio.images != null)
                {
                    foreach (var entry in radio.images)
                    {
                        var image = JsonConvert.DeserializeObject<EntriesRadioImages>(entry.ToString());

                        if (image.height == null | image.width == null)
                        {
                            if (image.url != null)
                            {
                                bigLogo = image.url;
                                Logo = image.url;
                            }
                        }
                        else
                        {
                            if (image.height > imageHeight)
                            {
                                bigLogo = image.url;
                                imageHeight = (int)image.height;
                            }

                            if (image.height >= ImageMin && image.height <= ImageMax)
                            {
                                Logo = image.url;
                            }
                        }
                    }
                }
                // Template holding the station-wide values that are copied into every stream row.
                VTunerItem itm = new VTunerItem();

                if (radio.actions != null)
                {
                    foreach (var entry in radio.actions)
                    {
                        var action = JsonConvert.DeserializeObject<Actions>(entry.ToString());

                        if (action.id[2].ToUpper() == "FAVORITE.INSERT")
                        {
                            itm.ActionAddString = action.title;
                            itm.ActionAddURL = action.url;
                        }
                        if (action.id[2].ToUpper() == "FAVORITE.REMOVE")
                        {
                            itm.ActionDelString = action.title;
                            itm.ActionDelURL = action.url;
                        }
                        if (action.id[2].ToUpper() == "PLAYLIST.INSERT")
                        {
                            itm.ActionPLAddString = action.title;
                            itm.ActionPLAddURL = action.url;
                        }

                        if (action.id[2].ToUpper() == "PLAYLIST.REMOVE")
                        {
                            itm.ActionPLDelString = action.title;
                            itm.ActionPLDelURL = action.url;
                        }
                    }
                }


                itm.StationDesc = radio.description;
                itm.Slogan = radio.slogan;
                if (radio.streams != null)
                {
                    // Slot counter starts at -1, so after the increment the first stream targets
                    // index 0. It counts from the start of MediaList, not from where these
                    // placeholders were appended.
                    int dataItemCounter = -1;
                    // Placeholders get the station id so the ItemID check below accepts them. When
                    // the list was empty beforehand, slots 0..n-1 are exactly these placeholders.
                    for (int i = 0, count = radio.streams.Count; i < count; i++)
                    {
                        VTunerItem itms = new VTunerItem();
                        itms.Name = "---";
                        itms.ItemType = "Placeholder";
                        itms.ItemID = radio.id[2];

                        MediaList.Add(itms);
                    }
                    // Example: for three variants where the second has no codec, slots 0 and 2 are
                    // filled and slot 1 stays a "---" placeholder.
                    foreach (var stream in radio.streams)
                    {
                        dataItemCounter ++;

                        VTunerItem itms = new VTunerItem();
                        itms.Name = itm.Name;

                        itms.BURL = itm.BURL;
                        itms.StationDesc = itm.StationDesc;
                        itms.Slogan = itm.Slogan;
                        itms.ItemType = itm.ItemType;

                        itms.ActionAddString = itm.ActionAddString;
                        itms.ActionAddURL = itm.ActionAddURL;

                        itms.ActionDelString = itm.ActionDelString;
                        itms.ActionDelURL = itm.ActionDelURL;

                        itms.ActionPLAddString = itm.ActionPLAddString;
                        itms.ActionPLAddURL = itm.ActionPLAddURL;

                        itms.ActionPLDelString = itm.ActionPLDelString;
                        itms.ActionPLDelURL = itm.ActionPLDelURL;

                        itms.BigLogo = itm.BigLogo;
                        // These logos are overwritten from bigLogo and Logo when the variant has a
                        // codec, which is the only case in which the row is stored.
                        itms.Logo = itm.BigLogo;

                        itms.ItemID = radio.id[2];
                        itms.Name = radio.title;
                        itms.URL = radio.url;
                        itms.ItemType = "Stream";
                        // Each variant supplies the row's URL; the codec name becomes MIME and the
                        // variant title becomes StationBandWidth.
                        var variant = JsonConvert.DeserializeObject<EntriesRadioStreams>(stream.ToString());
                        if (variant.codec != null)
                        {
                            var codec = JsonConvert.DeserializeObject<EntriesCodec>(variant.codec.ToString());


                            itms.BigLogo = bigLogo;
                            itms.Logo = Logo;
                            itms.URL = variant.url;
                            itms.MIME = codec.name;
                            itms.StationBandWidth = variant.title;

                            if (itms != null)
                            {
                                if (itms.URL != null)
                                {
                                    itms.NextPageUrl = NextPageUrl;

                                    itms.TotalTracks = TotalTracks;
                                    itms.MaxPage = MaxPage;
                                    if (CurrentPage > 0 & MaxPage > 0)
                                    {
                                        itms.TrackPosition = MediaList.Count + 1 + (CurrentPage - 1) * 25;
                                    }
                                    else
                                    {
                                        itms.TrackPosition = MediaList.Count + 1 + CurrentPage * 25;
                                    }
                                    itms.CurrentPage = CurrentPage;

                                    // The index is in range because n placeholders were just
                                    // appended, so Count exceeds every counter value. A slot
                                    // holding another item's id is left alone.
                                    if (MediaList[dataItemCounter].ItemID == itms.ItemID)
                                    {
                                        if (MediaList.Count > dataItemCounter)
                                        {
                                            MediaList.RemoveAt(dataItemCounter);
                                            MediaList.Insert(dataItemCounter, itms);
                                        }
                                    }


                                    if (SetMoreContent)
                                    {
                                        if (itms.ItemID == ItemsID)
                                        {
                                            if (!Items.Contains(itms))
                                                Items.Add(itms);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Clearing here ends the SetMoreContent pass; it runs only when streams were
                    // present.
                    if (SetMoreContent)
                    {
                        SetMoreContent = false;
                    }

                    if (tuninBrowserDataChanged != null)
                    {
                        tuninBrowserDataChanged("SyncRadio");
                    }
                }

                // Raised for every station response that reaches this point, including one with no
                // streams.
                if (tuninBrowserLoadCompleted != null)
                {
                    tuninBrowserLoadCompleted();
                }
            }
            catch (Exception e)
            {
                WriteInLogFile("ucTuIn :\t\t\t", "SyncRadio :\t\t" + e.ToString());
            }
        }

        private void SyncFeedContent(string json)
        {

        }

    }
}
