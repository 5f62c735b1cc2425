/*
 * Turns JSON listing responses from the catalogue service into VTunerItem rows in MediaList,
 * parsing each part with Newtonsoft.Json. SyncAirable works in two stages: on the calling thread
 * it records paging state (TotalTracks, CurrentPage, MaxPage, NextPageUrl) and fills MediaList
 * with placeholder rows, then a thread-pool worker parses each entry by its kind and swaps it into
 * the placeholder slot with the same index. Some kinds are passed with that slot index to separate
 * sync methods, such as SyncFeedEpisode here, which write into MediaList the same way. The
 * placeholders must exist before the worker runs, because the replace steps here only overwrite
 * existing rows and never append. SyncToken stands apart: it stores the session token and the
 * server clock offset, then calls GetPassword.
 */
using System;
using Newtonsoft.Json;
using GarneTia;

namespace TELLAVEL
{
    public partial class TunInBrowser
    {
        /// <summary>
        /// Fills one slot with a feed episode. The episode's title, URL and description start the
        /// row, each stream then supplies URL, MIME and bitrate, and the row is swapped into
        /// MediaList at ItemCounter. SyncAirable's worker calls it with the slot it has just moved
        /// to and the parent item id that the placeholders there carry.
        /// </summary>
        private void SyncFeedEpisode(string json, int ItemCounter, string itemId)
        {
            
            // Any exception while parsing, including one from a malformed stream, is logged and
            // ends the method; a replacement already made for an earlier stream stays in
            // MediaList.
            try
            {
                FeedEpisode FeedEpi = JsonConvert.DeserializeObject<FeedEpisode>(json);
                VTunerItem NewMediaList = new VTunerItem();

                // These values are only the start point. URL is replaced by the stream URL inside
                // the loop, and with no streams the row never reaches MediaList, because every
                // placement step is inside the loop.
                NewMediaList.Name = FeedEpi.title;
                NewMediaList.URL = FeedEpi.url;
                NewMediaList.StationDesc = FeedEpi.description;

                if (FeedEpi.streams != null)
                {
                    // Each stream in turn overwrites URL, MIME and bitrate on the same object, so
                    // the episode's row shows the last stream.
                    foreach (var j in FeedEpi.streams)
                    {
                        // ItemType is set only here, so a row that this method places is of type
                        // Stream. The episode URL written just before is replaced a few lines down
                        // by the stream's own URL.
                        NewMediaList.URL = FeedEpi.url;
                        NewMediaList.ItemType = "Stream";
                        
                        // Each stream arrives as a raw JSON token and is parsed again from its
                        // text as FeedStream.
                        var strm = JsonConvert.DeserializeObject<FeedStream>(j.ToString());
                        // A stream without a url leaves URL null, and the null check below then
                        // skips placing the row for that stream.
                        NewMediaList.URL = strm.url;
                        if (strm.title != null)
                        {
                            // Codec details are read only when the stream has a title; a titled
                            // stream with a null codec throws and ends up in the catch below.
                            var strmc = JsonConvert.DeserializeObject<EntriesCodec>(strm.codec.ToString());
                            // MIME and bandwidth keep the values of the last titled stream, since
                            // untitled streams leave them unchanged; the bitrate is stored as its
                            // decimal text.
                            NewMediaList.MIME = strmc.name;
                            NewMediaList.StationBandWidth = strmc.bitrate.ToString();
                        }
                        if (NewMediaList != null)
                        {
                            if (NewMediaList.URL != null)
                            {
                                // The row takes the paging fields, which SyncAirable sets from
                                // each response, so it carries the same NextPageUrl, TotalTracks
                                // and MaxPage as its neighbours.
                                NewMediaList.NextPageUrl = NextPageUrl;
                                NewMediaList.TotalTracks = TotalTracks;
                                NewMediaList.MaxPage = MaxPage;
                                // Same position rule as in SyncAirable, with a fixed step of 25.
                                // Example: CurrentPage 0 and MediaList.Count 40 give 40 + 1 + 0 =
                                // 41; CurrentPage 3 with MaxPage 5 and the same count give 40 + 1
                                // + 50 = 91.
                                if (CurrentPage > 0 && MaxPage > 0)
                                    NewMediaList.TrackPosition = MediaList.Count + 1 + (CurrentPage - 1) * 25;
                                else
                                    NewMediaList.TrackPosition = MediaList.Count + 1 + (CurrentPage) * 25;

                                NewMediaList.CurrentPage = CurrentPage;

                                // Replaces the row at the slot only if it still belongs to the
                                // same parent item.
                                if (MediaList.Count > ItemCounter)
                                    if (MediaList[ItemCounter].ItemID == itemId)
                                    {
                                        // RemoveAt followed by Insert at the same index keeps
                                        // every other row at its index, which the slot-by-slot
                                        // filling in SyncAirable depends on.
                                        MediaList.RemoveAt(ItemCounter);
                                        MediaList.Insert(ItemCounter, NewMediaList);
                                    }

                                // Items collects the rows of the parent whose id matches ItemsID
                                // while SetMoreContent is set; Contains keeps the same row from
                                // being added twice when several streams reach this point.
                                if (SetMoreContent && NewMediaList.ItemID == ItemsID)
                                    if (!Items.Contains(NewMediaList))
                                        Items.Add(NewMediaList);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log tag names the feed-episode sync, and the full exception text, stack
                // trace included, is written.
                WriteInLogFile("ucTuIn :\t\t\t", "SyncFeedEpi :\t\t" + ex.ToString());
            }

        }

        /// <summary>
        /// Stores the session token and its server time, then works out how far the server clock is
        /// from this device's clock.
        /// </summary>
        private void SyncToken(string json)
        {
            // A parse failure or an exception from GetPassword is caught and logged under the same
            // tag text as SyncFeedEpisode; fields already assigned before the failure keep their
            // new values.
            try
            {
                // FromUnixTime and the comparison with device seconds below both treat the token's
                // time as Unix seconds.
                Accesstoken access_token = JsonConvert.DeserializeObject<Accesstoken>(json);
                // A null result leaves the token, the time text, the connection flag and TimeDiff
                // as they were.
                if (access_token != null)
                {
                    // Token and time are stored before GetPassword is called, and the time is kept
                    // as its decimal text; GetPassword receives both values.
                    airable_token = access_token.token;
                    airable_time = access_token.time.ToString();
                    FromUnixTime(access_token.time);

                    // Device time in whole Unix seconds, UTC.
                    long CurrentTime = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;

                    // The connection flag is set before TimeDiff and GetPassword, so it stays set
                    // even when GetPassword throws into the catch below.
                    ucInternetRadio.isConnected2Tuner = true;

                    // Positive when the server clock is ahead. Example: server time 1000 and
                    // device time 990 give a TimeDiff of 10.
                    TimeDiff = access_token.time - CurrentTime;
                    // GetPassword runs last, once the token, the time text and TimeDiff are all
                    // stored.
                    GetPassword(airable_token, airable_time);
                }
            }
            catch (Exception ex)
            {
                WriteInLogFile("ucTuIn :\t\t\t", "SyncFeedEpi :\t\t" + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the rows for one response of the listing service. The synchronous part records
        /// paging state and lays placeholder rows; the queued worker then parses each entry by the
        /// kind in its id and swaps it into the slot of the same index, raising
        /// tuninBrowserDataChanged and then tuninBrowserLoadCompleted at the end.
        /// </summary>
        private void SyncAirable(Content content, string itemid)
        {
            // A null content leaves without raising the load-completed event, so the caller is not
            // told that loading ended.
            if (content == null) return;

            // An interrupt seen before any work also returns without raising an event.
            if (LoadingInterrupt) return;

            // limit and offset come from the collection part and stay 0 when it is missing; limit
            // sets the page size for placeholder page numbers and offset the first slot the worker
            // fills.
            int limit = 0;
            int offset = 0;

            // PageURLString is a page URL template and ReplaceString is the text in it that gets
            // the page number; both stay empty unless the pagination pages part supplies them.
            string PageURLString = "";
            string ReplaceString = "";
            // ItemCounter and ShouldAdd are locals captured by the worker below; the worker sets
            // ItemCounter itself before any use.
            int ItemCounter = -1;

            // ShouldAdd is a one-entry switch: a logout entry clears it to skip that entry's
            // replace step, and the else branch at the end of the worker loop sets it back.
            bool ShouldAdd = true;
            // Without pagination, page and offset values keep their earlier state; offset stays 0,
            // so entries fill the slots from 0.
            if (content.pagination == null)
            {
                // With no entries there is nothing to show, so completion is signalled right away.
                if (content.entries == null)
                {
                    if (tuninBrowserLoadCompleted != null)
                    tuninBrowserLoadCompleted();

                    return;
                }
                    
                // With no pagination, one placeholder row is added per entry so that each parsed
                // entry can later replace the row at its own index instead of being appended.
                for (int i= content.entries.Count,j = 0; j < i; ++j)
                {
                    // An interrupt here leaves only part of the placeholders in MediaList and
                    // raises no event.
                    if (LoadingInterrupt) return;
                    VTunerItem NewMediaList = new VTunerItem();
                    // Placeholders carry the parent itemid, which SyncFeedEpisode compares before
                    // it replaces a slot and which sort entries copy.
                    NewMediaList.Name = "---";
                    NewMediaList.ItemType = "Placeholder";
                    NewMediaList.ItemID = itemid;
                    MediaList.Add(NewMediaList);
                }
            }

            else
            {
                // These start as empty objects, so the reads below find default field values when
                // a part is missing.
                Collection collection = new Collection();
                Pagination pagination = new Pagination();
                PaginationPages paginationPages = new PaginationPages();

                if (content.collection != null)
                {
                    // The collection part is a raw JSON token, parsed again from its text; its
                    // size becomes TotalTracks, which the placeholders and the rows placed later
                    // carry.
                    collection = JsonConvert.DeserializeObject<Collection>(content.collection.ToString());
                    TotalTracks = collection.size;
                    limit = collection.limit;
                    offset = collection.offset;
                }

                if (content.pagination != null)
                {

                    // Pagination and its pages part are parsed in two steps, each from the text of
                    // a raw token; without a pages part the page fields keep their earlier values.
                    pagination = JsonConvert.DeserializeObject<Pagination>(content.pagination.ToString());
                    if (pagination.pages != null)
                    {


                        paginationPages = JsonConvert.DeserializeObject<PaginationPages>(pagination.pages.ToString());

                        // When next is absent, NextPageUrl keeps whatever an earlier response left
                        // there.
                        if (pagination.next != null) NextPageUrl = pagination.next;

                        // CurrentPage drives the TrackPosition rule used when entries replace
                        // placeholders.
                        CurrentPage = paginationPages.current;

                        // MaxPage is the count of listed page values; when the list is absent it
                        // keeps its earlier value.
                        if (paginationPages.values != null)
                            MaxPage = paginationPages.values.Count;

                        if (paginationPages.url != null)
                            PageURLString = paginationPages.url;

                        if (paginationPages.replace != null)
                            ReplaceString = paginationPages.replace;
                    }
                }

                // Placeholders for the whole collection are built only on the first page, while
                // MediaList is still empty; later pages then only overwrite rows that already
                // exist.
                if (MediaList.Count == 0)
                {
                    // The page template is filled by plain text replacement of ReplaceString with
                    // the page number; without a ReplaceString the template is the page URL.
                    string url = ReplaceString == "" ? PageURLString : PageURLString.Replace(ReplaceString, CurrentPage.ToString());
                    // LoadedPages gets the filled-in URL of the page this response came from.
                    LoadedPages.Add(url);

                    // An empty collection ends loading here, before any placeholder or worker is
                    // made.
                    if (TotalTracks == 0)
                    {
                        if (tuninBrowserLoadCompleted != null)
                        tuninBrowserLoadCompleted();

                        return;
                    }

                    // One placeholder is made per track of the whole collection, not only of this
                    // page. Example: TotalTracks 60 and limit 25 give 60 rows, tracks 0 to 24 on
                    // page 1, 25 to 49 on page 2 and 50 to 59 on page 3.
                    for (int Tracks = 0; Tracks < TotalTracks; ++Tracks)
                    {
                        if (LoadingInterrupt) return;
                        // limit must be non-zero here or the division throws; it stays 0 when
                        // content.collection is null. Example: with limit 25, tracks 0 to 24 fall
                        // on page 1 and track 25 on page 2.
                        int pageindex = Tracks / limit + 1;

                        // Example: template "list?page=#" with ReplaceString "#" and pageindex 2
                        // gives "list?page=2"; the row keeps this URL, and the entry that later
                        // replaces it copies it over.
                        string pageurl = ReplaceString == "" ? PageURLString : PageURLString.Replace(ReplaceString, pageindex.ToString());

                        VTunerItem NewMediaList = new VTunerItem();
                        NewMediaList.MaxPage = MaxPage;
                        NewMediaList.PageURL = pageurl;
                        // Placeholder positions start at the collection offset and are zero-based,
                        // unlike the one-based positions worked out when real entries replace
                        // them.
                        NewMediaList.TrackPosition = offset + Tracks;
                        NewMediaList.CurrentPage = Tracks / limit + 1;
                        NewMediaList.ItemID = itemid;
                        NewMediaList.Name = "-  -  -";
                        NewMediaList.ItemType = "Placeholder";
                        // Each placeholder also carries TotalTracks and MaxPage from this
                        // response.
                        NewMediaList.TotalTracks = TotalTracks;

                        MediaList.Add(NewMediaList);
                        
                        // Tells other code that page requests for these placeholders are now due.
                        SetPagesReq = true;
                    }
                }
            }

            // The rest runs on a thread-pool thread and returns at once, so callers see only
            // placeholders until tuninBrowserDataChanged fires; MediaList and Items are changed
            // from this worker with no lock shown, so another writer at the same time can shift
            // the slots being replaced.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                // ItemCounter is the slot in MediaList that the next entry replaces, and each
                // entry increments it before use. With offset 50 it starts at 49, so the first
                // entry lands in slot 50; with offset 0 it starts at -1 and the first entry lands
                // in slot 0.
                if (offset > 0)
                    ItemCounter = offset-1;
                else
                    ItemCounter = -1;

                // A response without entries ends loading without tuninBrowserDataChanged, so the
                // placeholders laid above stay as they are.
                if (content.entries == null)
                {
                    if (tuninBrowserLoadCompleted != null)
                    tuninBrowserLoadCompleted();
                    return;
                }

                // Each entry is a raw JSON token; it is parsed once as FirstID for its id and
                // again from its text as the type its kind needs.
                foreach (var i in content.entries)
                {
                    // An interrupt during the loop raises completion but not
                    // tuninBrowserDataChanged; slots already replaced keep their new rows.
                    if (LoadingInterrupt)
                    {
                        if(tuninBrowserLoadCompleted != null)
                        tuninBrowserLoadCompleted();
                        return;
                    }

                    // The counter moves before any check, so an entry that is skipped still uses
                    // up its slot and the next entry goes to the slot after it.
                    ItemCounter++;

                    // id is read by position: id[1] selects the case below, id[2] becomes the
                    // ItemID of most rows, and id[0] is compared only for logout directories.
                    FirstID entr = JsonConvert.DeserializeObject<FirstID>(i.ToString());

                    VTunerItem NewMediaList = new VTunerItem();

                    // An entry with a missing id part is skipped and its placeholder stays.
                    if (entr.id[0] == null || entr.id[1] == null || entr.id[2]==null)
                        continue;

                    // A "search" entry is not kept for itself alone; its url becomes the search
                    // target and the search button is enabled, and the entry still goes through
                    // the switch below.
                    if (Convert.ToString(entr.id[2]).ToUpper() == "SEARCH")
                    {
                        // The entry is parsed as EntriesRadio here only to read its url;
                        // tunein_search_url keeps the url of the last search entry seen.
                        var SearchEntriesRadio = JsonConvert.DeserializeObject<EntriesRadio>(i.ToString());
                        tunein_search_url = SearchEntriesRadio.url;

                        // EnableSearchButton is called from this worker thread.
                        MainEngine.Instance.ucInternetRadio.EnableSearchButton();
                    }

                    // id[1] is compared with exact, case-sensitive strings; a kind with no case
                    // leaves BURL null, so its placeholder stays.
                    switch (entr.id[1])
                    {
                        case "sorting":
                            // A sort entry gets its url as BURL, so one without url leaves its
                            // placeholder in place.
                            var SortEntriesRadio = JsonConvert.DeserializeObject<SortItem>(i.ToString());
                            NewMediaList.Name = SortEntriesRadio.title;
                            NewMediaList.BURL = SortEntriesRadio.url;
                            // current is compared with true, so anything else counts as not
                            // selected.
                            if (SortEntriesRadio.current == true)
                                NewMediaList.ItemType = "SortSel";
                            else
                                NewMediaList.ItemType = "Sort";
                            // Sort entries take the ItemID of the row they replace, so their rows
                            // stay grouped under the parent item.
                            if (MediaList.Count > ItemCounter)
                                NewMediaList.ItemID = MediaList[ItemCounter].ItemID;
                            break;
                        case "program":
                            // Program entries become ProgramDir rows pointing at their url,
                            // otherwise NoContent; the row's ItemID is id[2] of the entry as
                            // parsed here.
                            var programEntriesRadio = JsonConvert.DeserializeObject<EntriesRadio>(i.ToString());
                            NewMediaList.Name = programEntriesRadio.title;
                            NewMediaList.ItemID = programEntriesRadio.id[2];
                            if (programEntriesRadio.url != null)
                            {
                                NewMediaList.ItemType = "ProgramDir";
                                NewMediaList.BURL = programEntriesRadio.url;
                            }
                            else
                            {
                                NewMediaList.ItemType = "NoContent";
                                NewMediaList.BURL = " ";
                            }

                            // Worked example of the logo rules below, with sized images of heights
                            // 100, 300 and 200 in that order: BigLogo ends as the 300 image, and
                            // if ImageMin to ImageMax covered 100 to 150, Logo ends as the 100
                            // image. Equal heights keep the earlier image for BigLogo.
                            int programLogoHeight = 0;
                            if (programEntriesRadio.images != null)
                            {
                                foreach (var j in programEntriesRadio.images)
                                {
                                    var img = JsonConvert.DeserializeObject<EntriesRadioImages>(j.ToString());

                                    // An image with no size is used for both the big and small
                                    // logo. Later sized images can still override it.
                                    if (img.height == null || img.width == null)
                                    {
                                        if (img.url != null)
                                        {
                                            NewMediaList.BigLogo = img.url;
                                            NewMediaList.Logo = img.url;
                                        }
                                        continue;
                                    }

                                    // BigLogo keeps the tallest sized image; Logo keeps the last
                                    // image whose height is between ImageMin and ImageMax.
                                    if (img.height > programLogoHeight)
                                    {
                                        NewMediaList.BigLogo = img.url;
                                        // The height is nullable; it was checked for null above,
                                        // so the cast here gets its value.
                                        programLogoHeight = (int)img.height;
                                    }

                                    // A later in-range image overrides an earlier one, including
                                    // the url taken from an unsized image.
                                    if (img.height >= ImageMin && img.height <= ImageMax)
                                    {
                                        NewMediaList.Logo = img.url;
                                    }
                                }
                            }
                            break;
                        case "listing":
                            // Listing entries follow the program rules and the same logo
                            // selection, with ItemType Dir instead of ProgramDir.
                            var listingEntriesRadio = JsonConvert.DeserializeObject<EntriesRadio>(i.ToString());
                            NewMediaList.Name = listingEntriesRadio.title;
                            NewMediaList.ItemID = listingEntriesRadio.id[2];

                            if (listingEntriesRadio.url != null)
                            {
                                NewMediaList.ItemType = "Dir";
                                NewMediaList.BURL = listingEntriesRadio.url;
                            }
                            else
                            {
                                NewMediaList.ItemType = "NoContent";
                                NewMediaList.BURL = " ";
                            }

                            int listingLogoHeight = 0;
                            if (listingEntriesRadio.images != null)
                            {
                                foreach (var j in listingEntriesRadio.images)
                                {
                                    var img = JsonConvert.DeserializeObject<EntriesRadioImages>(j.ToString());

                                    if (img.height == null || img.width == null)
                                    {
                                        if (img.url != null)
                                        {
                                            NewMediaList.BigLogo = img.url;
                                            NewMediaList.Logo = img.url;
                                        }
                                        continue;
                                    }

                                    if (img.height > listingLogoHeight)
                                    {
                                        NewMediaList.BigLogo = img.url;
                                        listingLogoHeight = (int)img.height;
                                    }

                                    if (img.height >= ImageMin && img.height <= ImageMax)
                                    {
                                        NewMediaList.Logo = img.url;
                                    }
                                }
                            }
                            break;
                        case "filter":
                            // Filter, place and language entries are parsed as EntriesListing and
                            // produce a Dir or NoContent row with no logos, actions or
                            // description.
                            var filterEntriesRadio = JsonConvert.DeserializeObject<EntriesListing>(i.ToString());
                            NewMediaList.Name = filterEntriesRadio.title;
                            NewMediaList.ItemID = filterEntriesRadio.id[2];
                            if (filterEntriesRadio.url != null)
                            {
                                NewMediaList.ItemType = "Dir";
                                NewMediaList.BURL = filterEntriesRadio.url;
                            }
                            else
                            {
                                NewMediaList.ItemType = "NoContent";
                                NewMediaList.BURL = " ";
                            }
                            break;
                        case "place":
                            var placeEntriesRadio = JsonConvert.DeserializeObject<EntriesListing>(i.ToString());
                            NewMediaList.Name = placeEntriesRadio.title;
                            NewMediaList.ItemID = placeEntriesRadio.id[2];
                            if (placeEntriesRadio.url != null)
                            {
                                NewMediaList.ItemType = "Dir";
                                NewMediaList.BURL = placeEntriesRadio.url;
                            }
                            else
                            {
                                NewMediaList.ItemType = "NoContent";
                                NewMediaList.BURL = " ";
                            }
                            break;
                        case "language":
                            var languageEntriesRadio = JsonConvert.DeserializeObject<EntriesListing>(i.ToString());
                            NewMediaList.Name = languageEntriesRadio.title;
                            NewMediaList.ItemID = languageEntriesRadio.id[2];

                            if (languageEntriesRadio.url != null)
                            {
                                NewMediaList.ItemType = "Dir";
                                NewMediaList.BURL = languageEntriesRadio.url;
                            }
                            else
                            {
                                NewMediaList.ItemType = "NoContent";
                                NewMediaList.BURL = " ";
                            }
                            break;
                        case "service":
                            // Service entries are matched by their exact, case-sensitive id[2].
                            var serviceEntriesRadio = JsonConvert.DeserializeObject<EntriesListing>(i.ToString());
                            NewMediaList.Name = serviceEntriesRadio.title;
                            NewMediaList.ItemID = serviceEntriesRadio.id[2];

                            // Only these service ids get a usable URL; every other service is
                            // shown as coming soon with a blank BURL.
                            if (serviceEntriesRadio.id[2] != "deezer" && serviceEntriesRadio.id[2] != "qobuz" && serviceEntriesRadio.id[2] != "tidal" && serviceEntriesRadio.id[2] != "airable.radios" && serviceEntriesRadio.id[2] != "airable.feeds")
                            {
                                NewMediaList.BURL = " ";
                                NewMediaList.ItemType = "CommingSoon";
                            }
                            else
                            {
                                // A listed service with a null url gets a null BURL here, so its
                                // placeholder stays.
                                NewMediaList.BURL = serviceEntriesRadio.url;
                                NewMediaList.ItemType = "Dir";
                            }
                            break;

                        case "directory":
                            // Directory entries are parsed as EntriesListing; their id parts are
                            // compared in upper case to pick out logout entries of three services.
                            var directoryEntriesRadio = JsonConvert.DeserializeObject<EntriesListing>(i.ToString());
                            if (Convert.ToString(entr.id[2]).ToUpper() == "LOGOUT")
                            {
                                if (Convert.ToString(entr.id[0]).ToUpper() == "TIDAL")
                                {
                                    // Each of the three services keeps its logout URL in a field
                                    // of its own.
                                    tunein_tidal_logout_url = directoryEntriesRadio.url;

                                    NewMediaList.ItemIDType = "TIDAL";
                                    NewMediaList.ItemType = "Logout";

                                    // For a logout entry the placeholder row at this slot is
                                    // removed and the counter is stepped back, so the next entry
                                    // fills the same slot. ShouldAdd then skips the replace step
                                    // once for this entry and is reset afterwards.
                                    if (MediaList.Count > ItemCounter)
                                    {
                                        MediaList.RemoveAt(ItemCounter);
                                        ItemCounter -= 1;
                                        ShouldAdd = false;
                                    }
                                }

                                if (Convert.ToString(entr.id[0]).ToUpper() == "DEEZER")
                                {
                                    tunein_deezer_logout_url = directoryEntriesRadio.url;

                                    NewMediaList.ItemIDType = "DEEZER";
                                    NewMediaList.ItemType = "Logout";

                                    if (MediaList.Count > ItemCounter)
                                    {
                                        MediaList.RemoveAt(ItemCounter);
                                        ItemCounter -= 1;
                                        ShouldAdd = false;
                                    }
                                }

                                if (Convert.ToString(entr.id[0]).ToUpper() == "QOBUZ")
                                {
                                    tunein_qobuz_logout_url = directoryEntriesRadio.url;

                                    NewMediaList.ItemIDType = "QOBUZ";
                                    NewMediaList.ItemType = "Logout";

                                    if (MediaList.Count > ItemCounter)
                                    {
                                        MediaList.RemoveAt(ItemCounter);
                                        ItemCounter -= 1;
                                        ShouldAdd = false;
                                    }
                                }
                            }
                            else
                            {
                                // Only non-logout directories get Dir here; a logout entry for any
                                // other id[0] gets no ItemType unless the url check below sets
                                // NoContent.
                                NewMediaList.ItemType = "Dir";
                            }

                            // Name, ItemID and BURL are filled for logout rows too, but when
                            // ShouldAdd was cleared the row is not put into MediaList.
                            NewMediaList.Name = directoryEntriesRadio.title;
                            NewMediaList.ItemID = directoryEntriesRadio.id[2];
                            if (directoryEntriesRadio.url != null)
                            {
                                NewMediaList.BURL = directoryEntriesRadio.url;
                            }
                            else
                            {
                                NewMediaList.ItemType = "NoContent";
                                NewMediaList.BURL = " ";
                            }
                            break;
                        case "radio":
                            // Radio entries start as Radio rows pointing at their url, then may
                            // take a stream URL below.
                            var radioEntriesRadio = JsonConvert.DeserializeObject<EntriesRadio>(i.ToString());
                            NewMediaList.Name = radioEntriesRadio.title;
                            NewMediaList.ItemID = radioEntriesRadio.id[2];

                            if (radioEntriesRadio.url != null)
                            {
                                NewMediaList.ItemType = "Radio";
                                NewMediaList.BURL = radioEntriesRadio.url;
                            }
                            else
                            {
                                NewMediaList.ItemType = "NoContent";
                                NewMediaList.BURL = " ";
                            }
                            // MIME starts empty and is set only by the stream choice below.
                            NewMediaList.MIME = "";

                            int radioLogoHeight = 0;
                            if (radioEntriesRadio.images != null)
                            {
                                foreach (var j in radioEntriesRadio.images)
                                {
                                    var img = JsonConvert.DeserializeObject<EntriesRadioImages>(j.ToString());

                                    if (img.height == null || img.width == null)
                                    {
                                        if (img.url != null)
                                        {
                                            NewMediaList.BigLogo = img.url;
                                            NewMediaList.Logo = img.url;
                                        }
                                        continue;
                                    }

                                    if (img.height > radioLogoHeight)
                                    {
                                        NewMediaList.BigLogo = img.url;
                                        radioLogoHeight = (int)img.height;
                                    }

                                    if (img.height >= ImageMin && img.height <= ImageMax)
                                    {
                                        NewMediaList.Logo = img.url;
                                    }
                                }
                            }


                            if (radioEntriesRadio.streams != null)
                            {
                                // Picks the stream with the highest codec bitrate; streams without
                                // a codec are skipped. If no stream has a bitrate above 0, BURL
                                // and MIME become empty strings, not null.
                                int max = 0;
                                // Example: streams with bitrates 64, 128 and 128 plus one without
                                // codec give the first 128 stream; a later equal bitrate does not
                                // win, because the test is strictly greater.
                                string streamurl="", MimeString="";
                                foreach (var j in radioEntriesRadio.streams)
                                {
                                    var stm = JsonConvert.DeserializeObject<EntriesRadioStreams>(j.ToString());
                                    if (stm.codec != null)
                                    {
                                        var strmc = JsonConvert.DeserializeObject<EntriesCodec>(stm.codec.ToString());
                                        if (strmc.bitrate > max)
                                        {
                                            max = strmc.bitrate;
                                            streamurl = stm.url;
                                            MimeString = strmc.name;
                                        }
                                    }
                                }

                                // Whenever streams exist this replaces the url set above, even for
                                // a NoContent row, so such a row can end up with a stream URL or
                                // an empty BURL; an empty BURL is not null, so the row still
                                // replaces its placeholder.
                                NewMediaList.BURL = streamurl;
                                NewMediaList.MIME = MimeString;
                            }

                            if (radioEntriesRadio.actions != null)
                            {
                                // Each action is a raw JSON token parsed as Actions; a null id[2]
                                // fails all four comparisons through the null-conditional call.
                                foreach (var j in radioEntriesRadio.actions)
                                {
                                    var rar = JsonConvert.DeserializeObject<Actions>(j.ToString());

                                    // Action ids are compared in upper case, and each of the four
                                    // known actions fills its own text and URL pair; other actions
                                    // are ignored.
                                    if (rar.id[2]?.ToUpper() == "FAVORITE.INSERT")
                                    {
                                        NewMediaList.ActionAddString = rar.title;
                                        NewMediaList.ActionAddURL = rar.url;
                                    }

                                    if (rar.id[2]?.ToUpper() == "FAVORITE.REMOVE")
                                    {
                                        NewMediaList.ActionDelString = rar.title;
                                        NewMediaList.ActionDelURL = rar.url;
                                    }

                                    if (rar.id[2]?.ToUpper() == "PLAYLIST.INSERT")
                                    {
                                        NewMediaList.ActionPLAddString = rar.title;
                                        NewMediaList.ActionPLAddURL = rar.url;
                                    }

                                    if (rar.id[2]?.ToUpper() == "PLAYLIST.REMOVE")
                                    {
                                        NewMediaList.ActionPLDelString = rar.title;
                                        NewMediaList.ActionPLDelURL = rar.url;
                                    }
                                }
                            }
                            // Description and slogan are copied as given, null included.
                            NewMediaList.StationDesc = radioEntriesRadio.description;
                            NewMediaList.Slogan = radioEntriesRadio.slogan;
                            break;
                        case "feed":
                            // Feed entries follow the radio rules for logos and actions but have
                            // no stream choice, and keep their own url as BURL.
                            var feedEntriesRadio = JsonConvert.DeserializeObject<EntriesRadio>(i.ToString());
                            NewMediaList.Name = feedEntriesRadio.title;
                            NewMediaList.ItemID = feedEntriesRadio.id[2];
                            NewMediaList.Slogan = feedEntriesRadio.slogan;
                            NewMediaList.StationDesc = feedEntriesRadio.description;

                            if (feedEntriesRadio.url != null)
                            {
                                NewMediaList.ItemType = "Feed";
                                NewMediaList.BURL = feedEntriesRadio.url;
                            }
                            else
                            {
                                NewMediaList.ItemType = "NoContent";
                                NewMediaList.BURL = " ";
                            }

                            int feedLogoHeight = 0;
                            if (feedEntriesRadio.images != null)
                            {
                                foreach (var j in feedEntriesRadio.images)
                                {
                                    var img = JsonConvert.DeserializeObject<EntriesRadioImages>(j.ToString());
                                    if (img.height == null || img.width == null)
                                    {
                                        if (img.url != null)
                                        {
                                            NewMediaList.BigLogo = img.url;
                                            NewMediaList.Logo = img.url;
                                        }
                                        continue;
                                    }
                                    if (img.height > feedLogoHeight)
                                    {
                                        NewMediaList.BigLogo = img.url;
                                        feedLogoHeight = (int)img.height;
                                    }
                                    if (img.height >= ImageMin && img.height <= ImageMax)
                                    {
                                        NewMediaList.Logo = img.url;
                                    }
                                }
                            }

                            if (feedEntriesRadio.actions != null)
                            {
                                foreach (var j in feedEntriesRadio.actions)
                                {
                                    var rar = JsonConvert.DeserializeObject<Actions>(j.ToString());

                                    if (rar.id[2]?.ToUpper() == "FAVORITE.INSERT")
                                    {
                                        NewMediaList.ActionAddString = rar.title;
                                        NewMediaList.ActionAddURL = rar.url;
                                    }

                                    if (rar.id[2]?.ToUpper() == "FAVORITE.REMOVE")
                                    {
                                        NewMediaList.ActionDelString = rar.title;
                                        NewMediaList.ActionDelURL = rar.url;
                                    }

                                    if (rar.id[2]?.ToUpper() == "PLAYLIST.INSERT")
                                    {
                                        NewMediaList.ActionPLAddString = rar.title;
                                        NewMediaList.ActionPLAddURL = rar.url;
                                    }

                                    if (rar.id[2]?.ToUpper() == "PLAYLIST.REMOVE")
                                    {
                                        NewMediaList.ActionPLDelString = rar.title;
                                        NewMediaList.ActionPLDelURL = rar.url;
                                    }
                                }
                            }
                            break;
                        case "feed.episode":
                            // These kinds are handled by their own sync methods, which get the
                            // current slot to fill. The empty NewMediaList built here keeps a null
                            // BURL, so the replace step below skips it.
                            SyncFeedEpisode(i.ToString(), ItemCounter, itemid);
                            break;
                        case "genre":
                            // Genre, album and playlist syncs receive only the slot, not the
                            // parent id.
                            SyncGenreContent(i.ToString(), ItemCounter);
                            break;
                        case "artist":
                            // Artist entries keep all three id parts in itemInfo. Example: id
                            // parts "a", "artist" and "x" give "a/artist/x".
                            var artistEntry = JsonConvert.DeserializeObject<EntriesArtist>(i.ToString());
                            NewMediaList.Name = artistEntry.title;
                            NewMediaList.ItemID = artistEntry.id[2];
                            NewMediaList.itemInfo = artistEntry.id[0] + "/" + artistEntry.id[1] + "/" + artistEntry.id[2];
                            if (artistEntry.url != null)
                            {
                                NewMediaList.ItemType = "Artist";
                                NewMediaList.BURL = artistEntry.url;
                            }else
                            {
                                NewMediaList.ItemType = "NoContent";
                                NewMediaList.BURL = " ";
                            }

                            int artistLogoHeight = 0;

                            // An exception while reading the artist's images is swallowed; logos
                            // set before it stay, and the actions are still read.
                            try
                            {

                                if (artistEntry.images != null)
                                {
                                    foreach (var j in artistEntry.images)
                                    {
                                        var img = JsonConvert.DeserializeObject<EntriesRadioImages>(j.ToString());

                                        if (img.height == null || img.width == null)
                                        {
                                            if (img.url != null)
                                            {
                                                NewMediaList.BigLogo = img.url;
                                                NewMediaList.Logo = img.url;
                                            }
                                            continue;
                                        }

                                        if (img.height > artistLogoHeight)
                                        {
                                            NewMediaList.BigLogo = img.url;
                                            artistLogoHeight = (int)img.height;
                                        }

                                        if (img.height >= ImageMin && img.height <= ImageMax)
                                        {
                                            NewMediaList.Logo = img.url;
                                        }
                                    }
                                }

                            }
                            catch (Exception) { }

                            // Artist actions use the same four upper-case action ids as radio and
                            // feed entries.
                            if (artistEntry.actions != null)
                            {
                                foreach (var j in artistEntry.actions)
                                {
                                    var rar = JsonConvert.DeserializeObject<Actions>(j.ToString());

                                    if (rar.id[2]?.ToUpper() == "FAVORITE.INSERT")
                                    {
                                        NewMediaList.ActionAddString = rar.title;
                                        NewMediaList.ActionAddURL = rar.url;
                                    }

                                    if (rar.id[2]?.ToUpper() == "FAVORITE.REMOVE")
                                    {
                                        NewMediaList.ActionDelString = rar.title;
                                        NewMediaList.ActionDelURL = rar.url;
                                    }

                                    if (rar.id[2]?.ToUpper() == "PLAYLIST.INSERT")
                                    {
                                        NewMediaList.ActionPLAddString = rar.title;
                                        NewMediaList.ActionPLAddURL = rar.url;
                                    }

                                    if (rar.id[2]?.ToUpper() == "PLAYLIST.REMOVE")
                                    {
                                        NewMediaList.ActionPLDelString = rar.title;
                                        NewMediaList.ActionPLDelURL = rar.url;
                                    }

                                }
                            }

                            break;
                        case "album":
                            SyncAlbumContent(i.ToString(), ItemCounter);
                            break;
                        case "track":
                            // Tracks also get the parent item id, as feed episodes do.
                            SyncTrack(i.ToString(), ItemCounter, itemid);
                            break;
                        case "playlist":
                            SyncPlayListContent(i.ToString(), ItemCounter);
                            break;

                        // Recognised kinds that produce no row; their BURL stays null, so the
                        // placeholder at this slot is left as it is.
                        case "form":
                            break;
                        case "action":
                            break;
                        case "onair":
                            break;
                        case "network":
                            break;
                    }

                    // A cleared ShouldAdd skips the whole replace step for this one entry, the
                    // Items check included.
                    if (ShouldAdd)
                    {
                        if (NewMediaList != null)
                        {
                            // A null BURL means no row was built for this entry, so the
                            // placeholder stays. "NoContent" rows use a single space so that they
                            // still replace it.
                            if (NewMediaList.BURL != null)
                            {
                                // Placed rows take the paging state of this response.
                                NewMediaList.NextPageUrl = NextPageUrl;
                                NewMediaList.TotalTracks = TotalTracks;
                                NewMediaList.MaxPage = MaxPage;

                                // The page size of 25 is fixed here and does not follow limit.
                                // Example: CurrentPage 2, MaxPage 4 and MediaList.Count 10 give 10
                                // + 1 + 25 = 36. When either CurrentPage or MaxPage is 0, the
                                // whole CurrentPage is multiplied instead.
                                if (CurrentPage > 0 && MaxPage > 0)
                                    NewMediaList.TrackPosition = MediaList.Count + 1 + (CurrentPage - 1) * 25;
                                else
                                    NewMediaList.TrackPosition = MediaList.Count + 1 + (CurrentPage) * 25;

                                NewMediaList.CurrentPage = CurrentPage;

                                // The entry replaces the placeholder at its slot and takes over
                                // that row's PageURL. If the slot is past the end of MediaList,
                                // the entry is not added at all.
                                if (MediaList.Count > ItemCounter)
                                {
                                    NewMediaList.PageURL = MediaList[ItemCounter].PageURL;

                                    // Remove then Insert keeps the later slots at their indexes,
                                    // so ItemCounter still matches the entries that follow.
                                    MediaList.RemoveAt(ItemCounter);
                                    MediaList.Insert(ItemCounter, NewMediaList);
                                }

                                // While more content is being loaded, rows whose ItemID matches
                                // ItemsID are also collected into Items, and duplicates are
                                // skipped.
                                if (SetMoreContent && NewMediaList.ItemID == ItemsID)
                                    if (!Items.Contains(NewMediaList))
                                        Items.Add(NewMediaList);
                            }
                        }
                    }
                    else ShouldAdd = true;
                }
                // SetMoreContent covers one page only and is cleared after the loop, so the next
                // page does not add to Items.
                if (SetMoreContent)
                    SetMoreContent = false;

                // tuninBrowserDataChanged fires first, with the text "SyncAirable", and
                // tuninBrowserLoadCompleted after it, both on this worker thread.
                if (tuninBrowserDataChanged != null)
                tuninBrowserDataChanged("SyncAirable");

                if (tuninBrowserLoadCompleted != null)
                tuninBrowserLoadCompleted();
            }
            );
        }
    }
}
