/*
 * Tests the UPnP side of the app in two ways: whole app runs driven by Harness scripts against a
 * device and media server that Harness starts, and direct calls into Stack, TA_UpnpBrowser, the
 * SQLite media table and the playlist logic on MainEngine. A script run's output is split by
 * Harness.Trees, and the tests read the dumps from index 1 on, one per tree command. Each run gets
 * its own folder from Harness.DataDir, so files the app writes there (ta_settings.cfg,
 * playlist.xml) are read back to check what was saved. The tests that use MainEngine.Instance set
 * its playlist through Queue first, because that instance is shared between tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Android.Runtime;
using Linn.Topology;
using TELLAVEL;
using Xunit;

namespace GarneTia.Tests
{
    public class UpnpTests
    {
        /// <summary>
        /// Prefix for scripts that tap lvServer rows: it waits until the server's own row is
        /// listed.
        /// </summary>
        const string Server = "until \"Media Server (sample)\"; ";

        /// <summary>
        /// Polls up to 100 times, 100 ms apart (about ten seconds), then asserts once more, so a
        /// condition that is still false fails the test instead of letting it go on.
        /// </summary>
        static void Until(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
            Assert.True(done());
        }

        [Fact]
        public void RendererListShowsTheDeviceATapConnectsAndRemembersItRescanFindsItAgain()
        {
            using (Harness.Device())
            {
                // me is the address in quotes, the way it appears as a row label in the tree
                // dumps.
                string data = null, output = null, me = "\"" + Harness.Address + "\"";
                // Other devices on the loopback may be listed too: the tapped row must be the one with this address.
                // Rescan comes before the tap: the app's late RoomRemoved handling may drop the connected renderer.
                for (int row = 0, tries = 0; tries < 3; tries++)
                {
                    // Each try asks for the data folder again and reruns the whole script.
                    data = Harness.DataDir("upnp-renderer");
                    output = Harness.RunApp(data, "click btnRendererText; until " + me + "; tree; click btnRescanRenderer; wait 500; until " + me +
                        "; tree; touch lbInterpret " + row + "; until toast:");
                    // Dump 2 is taken after the rescan; shown is this device's position among the
                    // lbInterpret rows, or -1 if it is absent. For example, if row 0 was tapped
                    // but the device is the second row, shown is 1, so the next try taps row 1.
                    int shown = Harness.Trees(output)[2].Split('\n').Where(l => l.Contains("#lbInterpret")).ToList().FindIndex(l => l.Contains(me));
                    if (shown == row) break;
                    // When the device was not listed, row stays as it is and the next try repeats
                    // the same tap.
                    if (shown >= 0) row = shown;
                }
                Assert.Contains("#lbInterpret " + me, Harness.Trees(output)[1]);
                Assert.Contains("toast: Connected to BRATAZA Streaming Board", output);
                // The third line of ta_settings.cfg must hold the address of the renderer the tap
                // connected to.
                Assert.Equal(Harness.Address, File.ReadAllLines(Path.Combine(data, "files", "ta_settings.cfg"))[2]);
                Assert.Contains("#lbInterpret " + me, Harness.Trees(output)[2]);
            }
        }

        [Fact]
        public void ServerPaneBrowsesInPagesAndBackAndTheSearchBoxFiltersTheFolder()
        {
            using (Harness.MediaServer())
            {
                // Opens the server and then Collection, waits for all 40 rows, goes back to the
                // root, reopens Collection and searches "harbor". The space in "rows=4 " and
                // "rows=10 " stops them matching rows=40 or rows=100.
                string[] trees = Harness.Trees(Harness.RunApp(Harness.DataDir("upnp-browse"), Server + "item lvServer 0; until \"Collection\"; item lvServer 0; until rows=40; tree; " +
                    "click btnBack; until #lvServer rows=4 ; tree; item lvServer 0; until rows=40; click btnSearch; text tbSearch harbor; until rows=10 ; tree"));
                // Job 6: Collection's 40 tracks come in pages of 35; back shows the server's root folder again.
                Assert.Contains("#lvServer rows=40", trees[1]);
                // A row reads artist / format / duration, and only the part up to the minutes is
                // checked.
                Assert.Contains("#lbInterpret \"Mira Holt  /  MP3  /  0:", trees[1]);
                Assert.Contains("#lvServer rows=4 ", trees[2]);
                Assert.Contains("#lbTitle \"Jazz\"", trees[2]);
                // Job 7: the folder filtered to the artist's ten tracks.
                Assert.Contains("#lvServer rows=10 ", trees[3]);
                Assert.DoesNotContain("Mira Holt", trees[3]);
            }
        }

        [Fact]
        public void TracksPlayOnTheDeviceAndAddModeDialogAndEditModeChangeThePlaylist()
        {
            using (Harness.Device())
            using (Harness.MediaServer())
            {
                // The second argument seeds the data folder, here with StoredDevice's value, so
                // the script only waits for the renderer button to show the device and never
                // connects by hand.
                string data = Harness.DataDir("upnp-play", Harness.StoredDevice());
                // With playlist_edit on, tapping row 0 of lvList_play removes it instead of
                // playing it, so the playlist goes from 5 rows to 4. Once edit mode is off,
                // tapping row 0 plays it, and the script waits until the elapsed time shows 0:01.
                string[] trees = Harness.Trees(Harness.RunApp(data, Server + "item lvServer 0; until \"Jazz\"; item lvServer 1; until \"Slow Rain\"; until #btnRendererText \"Device; " +
                    "click btnModeToogle; item lvServer 0; click btnModeToogle; " +
                    "click imgInfo 2; click add_rel; click imgInfo 0; click add_all_rel; until #lvList_play rows=5 ; tree; click playlist_edit; item lvList_play 0; click playlist_edit; " +
                    "until #lvList_play rows=4 ; tree; item lvList_play 0; until #song \"Slow Rain\"; until #lbCurrentTimeSBP \"0:01\"; tree"));
                // Job 8: one track in add mode, one by the dialog, then the folder's three.
                Assert.Contains("#lvList_play rows=5 ", trees[1]);
                // The playlist is also written to playlist.xml in the data folder, and each
                // track's title is stored in a Name element.
                Assert.Contains("<Name>Blue Hour</Name>", File.ReadAllText(Path.Combine(data, "files", "playlist.xml")));
                Assert.Contains("#lvList_play rows=4 ", trees[2]);
                // Job 9: the first row left, "Slow Rain", plays from the playlist.
                Assert.Contains("#buPlay img=PlayIconSmall", trees[3]);
                Assert.Contains("#song \"Slow Rain\"", trees[3]);
            }
        }

        [Fact]
        public void PlaylistIsSavedOverwrittenLoadedAndDeletedButNotTheDefaultList()
        {
            using (Harness.MediaServer())
            {
                string data = Harness.DataDir("upnp-playlists");
                // Two tracks are tapped while add mode is on and saved as "Mix". Saving again
                // under "Mix" asks the overwrite question, and button1 confirms it. After one row
                // is removed in edit mode, the list is saved as "Other" and the load list is
                // opened again.
                string output = Harness.RunApp(data, Server + "item lvServer 0; until \"Jazz\"; item lvServer 1; until \"Slow Rain\"; click btnModeToogle; item lvServer 0; " +
                    "item lvServer 2; click btnModeToogle; click playlist_save; text plname Mix; click ibsave; click playlist_save; click button3; " +
                    "text plname Mix; click ibsave; click button1; click playlist_load; tree; click imgPlInfo 0; click relRemoveAllTracks; " +
                    "click imgPlInfo 1; click relRemoveSelTrack; tree; click playlist_edit; item lvList_play 0; click playlist_edit; click playlist_save; click button3; " +
                    "text plname Other; click ibsave; click playlist_load; tree; click imgPlInfo 1; click relRemoveAllTracks; click button1; tree");
                string[] trees = Harness.Trees(output);
                Assert.Contains("dialog: \"A playlist with this name already exists. Overwrite it?\"", output);
                Assert.Contains("#tvTitle \"Mix\"", trees[1]);
                // The two tracks tapped in add mode make Mix show "Title: 2".
                Assert.Contains("\"Title: 2\"", trees[1]);
                Assert.Contains("#lvHeadline \"Playlist / Mix\"", trees[2]);
                // The edited Mix saved as "Other" leaves Mix as saved; deleting Mix keeps "Other" in the header.
                Assert.Contains("\"Title: 2\"", trees[3]);
                // After the edit, Other holds one title while Mix still holds two.
                Assert.Contains("\"Title: 1\"", trees[3]);
                Assert.Contains("#lvHeadline \"Playlist / Other\"", trees[4]);
                // Only the named list asks to be deleted; the default list stays.
                Assert.Single(output.Split('\n'), l => l.StartsWith("dialog: \"Delete this playlist?\""));
                string xml = File.ReadAllText(Path.Combine(data, "files", "playlist.xml"));
                // Playlist names are stored in lowercase name elements, while track titles use
                // Name, as checked in the test above.
                Assert.DoesNotContain("<name>Mix</name>", xml);
                Assert.Contains("<name>Current playlist</name>", xml);
            }
        }

        [Fact]
        public void ALastUsedPlaylistNoLongerSavedGivesWayToTheFirstSavedOne()
        {
            // The settings text names "Gone", which the playlist.xml written below does not
            // contain, so the app must fall back to the saved "Current playlist".
            string data = Harness.DataDir("upnp-playlist-gone", "\n0\n\nTrue\nFalse\n\nGone\nFalse\nFalse\nFalse\n3\n\n\n\n");
            File.WriteAllText(Path.Combine(data, "files", "playlist.xml"), "<ArrayOfXmlPlaylist><xmlPlaylist><name>Current playlist</name>" +
                "<mediaList><mediaItem><Name>Blue Hour</Name><music>true</music></mediaItem></mediaList></xmlPlaylist></ArrayOfXmlPlaylist>");
            string tree = Harness.Trees(Harness.RunApp(data, "until #lvList_play rows=1 ; tree"))[1];
            Assert.Contains("#lvHeadline \"Playlist / Current playlist\"", tree);
            Assert.Contains("#tvTitle \"Blue Hour\"", tree);
        }

        [Fact]
        public void PlaylistTreeFindsTheSongInAFolderAndRemovesChildren()
        {
            // AddItem with a name and a list creates the folder "Jazz" with one child per track.
            // GetItem counts songs across folders in order, so index 0 is "a" and index 1 is "b".
            var root = new xmlPlaylistElement();
            root.AddItem("Jazz", new[] { "a", "b" }.Select(n => new mediaItem { Name = n }).ToList());
            root.AddItem(new mediaItem { Name = "c" });
            var folder = root.elements[0];
            Assert.Equal("b", root.GetItem(1).mediaItem.Name);
            // RemoveItem is called on the child and passed that same child, and it still takes the
            // child out of the folder it sits in. The next line then removes "c" from the root.
            folder.elements[0].RemoveItem(folder.elements[0]);
            root.RemoveItem(root.elements[1]);
            Assert.Equal(new[] { "b" }, folder.elements.Select(e => e.mediaItem.Name));
            Assert.Equal(new[] { folder }, root.elements);
        }

        [Fact]
        public void BrowsingBackLoadsTheParentFromTheTable()
        {
            using (Harness.MediaServer())
            {
                // The Stack is built from an empty handle that it does not own, and OnCreate must
                // run before Start.
                var stack = new Stack(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                stack.OnCreate();
                var browser = new TA_UpnpBrowser();
                // Only servers at Harness.Address are added, so other servers on the network
                // cannot change the row counts checked below.
                stack.Library.MediaServerAdded += (s, e) => { if (e.MediaServer.Device.IpAddress == Harness.Address) browser.AddServer(new ModelMediaServer(e.MediaServer, stack.iEventServer)); };
                stack.Start(Harness.Address);
                try
                {
                    // The counts follow the browse: 1 server row, then 4 root entries, then Jazz's
                    // 3, then the root's 4 again after going back.
                    Until(() => browser.GetContent.Count == 1);
                    browser.SelectFolder("Media Server (sample)");
                    Until(() => browser.GetContent.Count == 4);
                    browser.SelectFolder("Jazz");
                    Until(() => browser.GetContent.Count == 3);
                    browser.BrowseBack();
                    Until(() => browser.GetContent.Count == 4);
                    // The loaded parent comes back from SQLite with its format and album.
                    Assert.Equal(new[] { "Collection", "Jazz", "Rock", "Hello" }, browser.GetContent.Select(i => i.Name));
                    // The Hello row comes back as a track with format "MP3" and an empty album.
                    Assert.Equal(("MP3", ""), (browser.GetContent[3].Mime, browser.GetContent[3].album));
                    // Row 3 in the table is Hello, and its URL keeps the spaces percent-encoded.
                    Assert.EndsWith("/content/Loose%20Ends%20-%20Hello.mp3", browser.GetDB().GetMediaItem(3).ContentURI);
                }
                finally { stack.ConnectStop(); }
            }
        }

        [Fact]
        public void FailingBrowseListsTheErrorAsARow()
        {
            var stack = new Stack(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            stack.OnCreate();
            var browser = new TA_UpnpBrowser();
            stack.Library.MediaServerAdded += (s, e) => { if (e.MediaServer.Device.IpAddress == Harness.Address) browser.AddServer(new ModelMediaServer(e.MediaServer, stack.iEventServer)); };
            stack.Start(Harness.Address);
            try
            {
                // The media server stops when this block ends, after the root has loaded, so the
                // Jazz browse below finds no server.
                using (Harness.MediaServer())
                {
                    Until(() => browser.GetContent.Count == 1);
                    browser.SelectFolder("Media Server (sample)");
                    Until(() => browser.GetContent.Count == 4);
                }
                // The handler is attached only after the root has loaded, so changed counts only
                // the update caused by the failed browse.
                int changed = 0;
                browser.dataChanged += () => changed++;
                browser.SelectFolder("Jazz");
                Until(() => browser.GetContent.Count == 1);
                // The failed browse replaces the content with one row whose name carries the
                // connection error.
                Assert.Contains("refused", browser.GetContent[0].Name);
                Until(() => changed > 0); // the pane is told, so the row shows
                // The error row has neither the folder flag nor the music flag set.
                Assert.False(browser.GetContent[0].folder || browser.GetContent[0].music);
            }
            finally { stack.ConnectStop(); }
        }

        [Fact]
        public void FolderRowsAreFoundByRowAndNameWithinTheCurrentParent()
        {
            // Makes sure the documents folder exists before SQL_db opens "upnptest".
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            var db = new SQL_db("upnptest");
            foreach (var n in new[] { "a", "b" })
                db.InsertAItems(new mediaItem { Name = n, ParentID = "F", ContentURI = "http://h/" + n + ".mp3", MIME = 49, music = true });
            db.InsertAItems(new mediaItem { Name = "c", ParentID = "G", folder = true });
            // Contains finds folder rows only: "a" is a track and "c" is a folder.
            Assert.False(db.Contains("a"));
            Assert.True(db.Contains("c"));
            // GetExistsMediaList("F") loads F's rows into MediaList. GetMediaItem then finds a row
            // in that list by position (1 is "b") or by name.
            db.GetExistsMediaList("F");
            Assert.Equal(new[] { "a", "b" }, db.MediaList.Select(i => i.Name));
            Assert.Equal("http://h/b.mp3", db.GetMediaItem(1).ContentURI);
            Assert.Equal(49, db.GetMediaItem("b").MIME);
            db.Clear("F");
            Assert.False(db.Contains("a"));
            // After Clear("F"), GetMediaItem(0) returns an item with a null Name rather than null.
            Assert.Null(db.GetMediaItem(0).Name);
        }

        /// <summary>
        /// Sets up the shared engine with a playlist of count tracks named t0, t1 and so on.
        /// ucPlaylist is made without running its constructor, and only its adapter is set.
        /// </summary>
        static PlaylistAdapter Queue(int count)
        {
            var me = MainEngine.Instance;
            me.isDirectPlay = false;
            me.ucPlaylist = (ucPlaylist)FormatterServices.GetUninitializedObject(typeof(ucPlaylist));
            me.ucPlaylist.adapter = new PlaylistAdapter(null, 0) { Items = Enumerable.Range(0, count).Select(i => new mediaItem { Name = "t" + i }).ToList() };
            return me.ucPlaylist.adapter;
        }

        [Theory]
        // The index stops at the last item; repeat wraps from it to 0 and from 0 back to it.
        [InlineData(true, 1, false, 2)]
        [InlineData(true, 2, false, 2)]
        [InlineData(true, 2, true, 0)]
        [InlineData(false, 0, false, 0)]
        [InlineData(false, 0, true, 2)]
        public void PlayIndexStepsAndWrapsOnlyWithRepeat(bool up, int start, bool repeat, int expected)
        {
            // Three tracks make 2 the last index. For example, going up from 2 stays at 2, but
            // with repeat it becomes 0, and going down from 0 with repeat becomes 2.
            Queue(3);
            var pl = new csPlaylist { currentIndex = start, isRepeat = repeat };
            if (up) pl.IncPlayIndex(); else pl.DecPlayIndex();
            Assert.Equal(expected, pl.currentIndex);
        }

        [Fact]
        public void ShuffleStartsAtTheTappedTrackAndNextSongsFollowItsOrder()
        {
            var adapter = Queue(5);
            var me = MainEngine.Instance;
            me.currentFocus = MainEngine.FOCUS_PL;
            me.playlist.isShuffle = true;
            me.playlist.currentIndex = 3;
            // Shuffling from tapped track 3 puts 3 first in ShuffleIndexCount and resets
            // currentIndex to 0, the first position in the shuffled order.
            adapter.Shuffle(3, false);
            Assert.Equal(0, me.playlist.currentIndex);
            Assert.Equal(3, adapter.ShuffleIndexCount[0]);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, adapter.ShuffleIndexCount.OrderBy(i => i));
            // GetNextSongs takes a position in the shuffled order: 4 gives the track at the last
            // position, while 5 is past the end, gives null and sets isLastTrack.
            Assert.Same(adapter.Items[adapter.ShuffleIndexCount[4]], me.playlist.GetNextSongs(4));
            Assert.Null(me.playlist.GetNextSongs(5));
            Assert.True(me.playlist.isLastTrack);
            // ServerAdapter shuffles its PlayingList the same way, into a full order of all five
            // indices.
            var server = new ServerAdapter(null, 0) { PlayingList = adapter.Items };
            server.Shuffle(3, false);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, server.ShuffleIndexCount.OrderBy(i => i));
            // A queue of one track has no next track to send.
            Queue(1).Shuffle(0, true);
            // Turns shuffle off again so later tests on the shared engine start unshuffled.
            me.playlist.isShuffle = false;
        }

        [Theory]
        [InlineData("http-get:*:audio/mpeg:*", 49)]
        [InlineData("http-get:*:audio/x-wav:*", 52)]
        [InlineData("http-get:*:audio/x-m4a:*", 83)]
        [InlineData("http-get:*:audio/flac:*", 86)]
        [InlineData("http-get:*:audio/L16:*", 48)]
        public void ProtocolInfoMapsToMimeCode(string protocolInfo, byte code)
        {
            // Only the MIME field of the protocolInfo changes between cases, and each must map to
            // the byte code given.
            Assert.Equal(code, new mediaItem().MimeType(protocolInfo));
        }

        [Theory]
        [InlineData("http://h/list.m3u", 0, 50)]
        [InlineData("http://h/mp3/list.m3u", 0, 49)]
        [InlineData("http://h/a.flac", 0, 86)]
        [InlineData("http://h/stream", 62, 62)]
        [InlineData(null, 62, 0)]
        public void ContentUriMapsToMimeCodeFirstMatchFirst(string uri, byte mime, byte code)
        {
            // Without an argument, MimeType decides from the URI. An .m3u under a path with mp3
            // gets a different code from a plain .m3u, a URI with no known extension keeps the
            // stored MIME, and a null URI gives 0 even though a MIME is stored.
            Assert.Equal(code, new mediaItem { ContentURI = uri, MIME = mime }.MimeType());
        }
    }
}
