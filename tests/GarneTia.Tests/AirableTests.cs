// Jobs 12–14 (issue 8): the streaming directory through the radio tab (device and directory stand-ins), then the
// reply dispatcher's branches and GetStreams' quality choice in-process.
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TELLAVEL;
using Xunit;

namespace GarneTia.Tests
{
    public class AirableTests
    {
        // After the first run the device stays on Internet Radio, so the app opens the radio tab and logs in at start.
        const string AtRoot = "until \"Search\"; tree; ";

        /// <summary>
        /// Downloads the whole text at /entries anew on each call, so a count taken from it covers
        /// everything logged up to that moment; a count kept in a variable, like asked below, is a
        /// snapshot for later calls to be compared against.
        /// </summary>
        static string Journal() => new WebClient().DownloadString("http://" + Harness.Address + ":19531/entries");

        /// <summary>
        /// Escapes part so it matches literally, then counts non-overlapping matches:
        /// Count("ab.ab", "ab") is 2, while Count("aaa", "aa") is 1.
        /// </summary>
        static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        /// <summary>
        /// Passes a data directory named after the case and seeded with Harness.StoredDevice() to
        /// RunApp, then splits the output with Harness.Trees. The assertions read the first "tree"
        /// command's snapshot at index 1, so index 0 holds what was printed before it.
        /// </summary>
        static string[] Run(string name, string commands) =>
            Harness.Trees(Harness.RunApp(Harness.DataDir(name, Harness.StoredDevice()), commands, 150000));

        // The first opening of the tab logs in once and shows the root list, nothing doubled.
        static void OpenRadioTab()
        {
            // The 2000 ms wait before the tree gives a second login or a second root list time to
            // show up, so both the row count and the journal count below would catch a doubled
            // request.
            string[] o = Run("airable-tab", "until img=white_stream; click btnInternetRadio; until \"Search\"; wait 2000; tree");
            Assert.Contains("#lbRadio \"Streaming\"", o[1]);
            // The trailing space in "rows=6 " keeps a count such as 60 from matching.
            Assert.Contains("#lvTunList rows=6 ", o[1]);
            // Compares the captured #lbName_sml texts in order, so a missing, extra or reordered
            // row fails.
            Assert.Equal(new[] { "Radio", "Podcasts", "TIDAL", "Qobuz", "Favourites", "Search" },
                Regex.Matches(o[1], "#lbName_sml \"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            // Exactly one "token signed" entry in the whole journal; a repeated login would make
            // it 2.
            Assert.Equal(1, Count(Journal(), "token signed"));
        }

        [Fact]
        public void RadioLogsInBrowsesPagesGoesBackSearchesPlaysKeepsFavouritesAndReauthenticates()
        {
            // The directory is not in a using because it is replaced during the run; the finally
            // disposes whichever instance directory holds at the end.
            using (Harness.Device())
            {
                var directory = Harness.RadioDirectory();
                try
                {
                    OpenRadioTab();
                    // Baseline count of root requests taken before the second run starts, so the
                    // loop below can tell when that run has asked for the root list.
                    int asked = Count(Journal(), "root URL asked");
                    // The wait after the root list leaves the directory time to restart (below) before the next browse.
                    var app = Task.Run(() => Run("airable-radio", AtRoot + "wait 5000; item lvTunList 0; until \"All stations\"; tree; "
                        + "item lvTunList 4; until \"Rock Antenna\"; item lvTunList 27; until \"Choir Voices\"; tree; click btnBack; until #lbRadio \"Radio\"; tree; "
                        + "longclick btnBack; until \"Podcasts\"; tree; click btnSearch; text tbSearch jazz; key ENTER; until \"Latin Jazz Plaza\"; tree; "
                        + "item lvTunList 0; until #lvTunList rows=2 ; item lvTunList 0; until #song \"Blue Hour Jazz\"; click imgLook_sml 0; click linAdd; "
                        + "until toast: Added to favourites; longclick btnBack; until \"Podcasts\"; item lvTunList 4; until #lvTunList rows=1 ; tree; "
                        + "click imgLook_sml 0; click linDel; until \"No Content\"; wait 2000; tree; "
                        + "longclick btnBack; until \"Podcasts\"; item lvTunList 1; until \"Kitchen Talk\"; item lvTunList 0; until \"Bird migration\"; "
                        + "item lvTunList 0; until #lbRadio \"Black holes\"; item lvTunList 0; until #song \"Black holes\"; tree"));
                    // The directory restarts once the app has logged in: its token becomes unknown.
                    for (int i = 0; i < 200 && Count(Journal(), "root URL asked") == asked; i++) Thread.Sleep(100);
                    // The loop above polls for up to 200 × 100 ms, that is 20 s, and ends silently
                    // if no new root request comes. The 2500 ms more still falls inside the
                    // script's "wait 5000", so the restart lands between the root list and the
                    // first browse.
                    Thread.Sleep(2500);
                    directory.Dispose();
                    directory = Harness.RadioDirectory();
                    // Blocks until the script finishes; GetAwaiter().GetResult() rethrows a
                    // failure of the run as it is, not wrapped in an AggregateException.
                    string[] o = app.GetAwaiter().GetResult();
                    string journal = Journal();
                    Assert.Contains("\"TIDAL\"", o[1]);
                    Assert.Contains("\"Classical\"", o[2]);
                    // Every browse after the restart meets an unknown token, so the app has to go
                    // through the auth URL again; more auth requests than root requests shows that
                    // it did.
                    Assert.True(Count(journal, "auth URL asked") > Count(journal, "root URL asked"));
                    Assert.Contains("\"Choir Voices\"", o[3]);
                    Assert.Contains("#lbRadio \"Radio\"", o[4]);
                    Assert.Contains("\"Podcasts\"", o[5]);
                    Assert.Contains("\"Latin Jazz Plaza\"", o[6]);
                    Assert.Contains("URL slot 0 IRADIO http://" + Harness.Address + ":8480/stream/airable/radio/r09/0.mp3", journal);
                    // The toast comes after the sixth tree command of the script and before the
                    // seventh, so it is expected in o[6], not o[7].
                    Assert.Contains("toast: Added to favourites: Blue Hour Jazz", o[6]);
                    Assert.Contains("\"Blue Hour Jazz\"", o[7]);
                    Assert.Contains("\"No Content\"", o[8]);
                    // Only the prefix up to the episode's path is checked, so whatever follows the
                    // last slash may vary.
                    Assert.Contains("URL slot 0 IRADIO http://" + Harness.Address + ":8480/stream/airable/feed.episode/e11/", journal);
                    Assert.Contains("#lvTunList rows=1 ", o[9]);
                }
                finally
                {
                    directory.Dispose();
                }
            }
        }

        // Job 14: TIDAL logged out in the device's setup menu (its last row, through the RC keys), then visited again.
        static readonly string DeviceLogout = "; click btnRadio; until MHz; click btnShuffleTrack; " + string.Concat(Enumerable.Repeat("click ImageButtonDn; ", 7))
            + "click ImageButtonOk; until Tidal logged out; click btnShuffleTrack; click btnInternetRadio; until \"Qobuz\"; item lvTunList 2; until Login user";

        [Fact]
        public void ServicesLogInShowArtistsAlbumsPlayTracksAndKeepPlaylists()
        {
            using (Harness.Device())
            using (Harness.RadioDirectory())
            {
                OpenRadioTab();
                // The six tree commands become o[1] to o[6], and the logout part appended at the
                // end adds its toasts after the last of them.
                string[] o = Run("airable-tidal", AtRoot + "item lvTunList 3; until toast: No quboz; item lvTunList 2; until \"Artists\"; item lvTunList 0; until \"Mira Sol\"; "
                    + "item lvTunList 0; until \"Night Ferry\"; tree; item lvTunList 0; until \"Salt Air  /; tree; click imgLook_sml 0; click linAddPl; until Select a playlist; "
                    + "click ButOk; until toast: Added Low Tide; click imgLook_sml 1; click linAddPl; until Select a playlist; item spinner1 1; click ButOk; "
                    + "until Enter a name; text new_playlist_name Morning; click ButOk; until toast: Added Lighthouse; item lvTunList 2; until #song \"Salt Air\"; "
                    + "longclick btnBack; until \"Podcasts\"; item lvTunList 2; until \"Artists\"; item lvTunList 1; until \"Morning\"; tree; "
                    + "item lvTunList 0; until \"Slow River  /; tree; click imgLook_sml 0; click linDelPl; until #lvTunList rows=2 ; tree" + DeviceLogout);
                string journal = Journal();
                Assert.Contains("toast: No quboz login data", o[1]);
                Assert.Contains("toast: Login user", o[1]);
                Assert.Contains("tidal logged in as user", journal);
                Assert.Contains("#lbRadio \"The Harbour Lights\"", o[2]);
                Assert.Contains("\"Night Ferry\"", o[2]);
                // Track rows join three fields with "  /  ", two spaces on each side, which is why
                // the script waits for "Salt Air  /" with the same spacing.
                Assert.Contains("\"Salt Air  /  The Harbour Lights  /  Low Tide\"", o[3]);
                // The first playlist choice is confirmed without touching the spinner, so the
                // track goes to the playlist offered first; the second choice picks row 1 of
                // spinner1, which leads to the name prompt.
                Assert.Contains("toast: Added Low Tide to Evening", o[3]);
                Assert.Contains("URL slot 0 TIDAL http://" + Harness.Address + ":8480/stream/tidal/track/t113/", journal);
                Assert.Contains("\"Morning\"", o[4]);
                Assert.Contains("\"Low Tide  /  The Harbour Lights  /  Low Tide\"", o[5]);
                Assert.Contains("\"Lighthouse  /", o[5]);
                Assert.DoesNotContain("\"Lighthouse  /", o[6]);
                int loggedOut = journal.IndexOf("tidal logged out on the device");
                Assert.Contains("toast: Tidal logged out", string.Concat(o)); // the app drops the credentials and asks for them again
                // IndexOf gives -1 when the entry is missing, so loggedOut > 0 fails then.
                // Credentials given only after that position show that the app asked for them
                // anew, rather than counting a login from earlier in the run.
                Assert.True(loggedOut > 0 && journal.LastIndexOf("credentials for tidal given") > loggedOut);
            }
        }

        // Answers one request with body and hands the answered request to the dispatcher, as BeginGetResponse would.
        static void Dispatch(TunInBrowser browser, string body)
        {
            string url = "http://" + Harness.Address + ":8479/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var request = (HttpWebRequest)WebRequest.Create(url + "list");
                // The request travels as the AsyncState of the IAsyncResult handed on below; with
                // no callback given, only AsyncContentHandler deals with the response.
                IAsyncResult result = request.BeginGetResponse(null, request);
                // GetContext blocks until the request arrives, which can only happen because the
                // listener was started first; the body goes back in a single Close call.
                listener.GetContext().Response.Close(Encoding.UTF8.GetBytes(body), false);
                // Waits for the response to complete, so the handler runs on the test thread on a
                // finished request, inside the using and before the listener closes.
                result.AsyncWaitHandle.WaitOne();
                Call(browser, "AsyncContentHandler", result);
            }
        }

        /// <summary>
        /// Invokes a non-public instance method by name. GetMethod throws AmbiguousMatchException
        /// if the name is overloaded, and an exception thrown inside the method reaches the test
        /// wrapped in a TargetInvocationException.
        /// </summary>
        static object Call(TunInBrowser browser, string method, params object[] args) =>
            typeof(TunInBrowser).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(browser, args);

        /// <summary>
        /// Reads a non-public instance field by name; a misspelt name makes GetField return null,
        /// and the call then fails with a NullReferenceException.
        /// </summary>
        static object Field(TunInBrowser browser, string name) =>
            typeof(TunInBrowser).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(browser);

        [Theory]
        // No id: a skip payload, no events. Kinds that break out of the switch raise the events; redirect returns early.
        [InlineData("{\"available\":2,\"url\":\"skip\",\"status\":\"state\"}", 0, 2)]
        [InlineData("{\"id\":[\"airable\",\"onair\",\"x\"]}", 1, 6)]
        [InlineData("{\"id\":[\"airable\",\"redirect\",\"x\"]}", 0, 6)]
        public void DispatcherRaisesEventsOnlyForKindsThatBreakOut(string body, int events, int skips)
        {
            var browser = new TunInBrowser();
            int changed = 0;
            browser.tuninBrowserDataChanged += from => changed++;
            // The skip counter is static and shared between cases, so each case sets it to 6
            // first. A 6 afterwards means the reply left it alone, while the skip case expects 2,
            // the value of its "available" field.
            TunInBrowser.DeezerSkips = 6;
            Dispatch(browser, body);
            Assert.Equal(events, changed);
            Assert.Equal(skips, TunInBrowser.DeezerSkips);
        }

        [Theory]
        // A paged reply whose pagination has no pages block, so no page URL and no replace token.
        [InlineData("playlist")]
        [InlineData("artist")]
        [InlineData("feed")]
        [InlineData("listing")]
        public void PagedReplyWithoutPagesLoadsItsEntries(string kind)
        {
            var browser = new TunInBrowser();
            var loaded = new ManualResetEventSlim();
            // The load completion may arrive after Dispatch returns, so the test waits on the
            // event; Wait(5000) returns false on timeout and fails the assertion instead of
            // hanging.
            browser.tuninBrowserLoadCompleted += () => loaded.Set();
            Dispatch(browser, "{\"id\":[\"tidal\",\"" + kind + "\",\"k\"],\"url\":\"http://s/k\",\"content\":{\"collection\":{\"size\":1,\"limit\":25},"
                + "\"pagination\":{},\"entries\":[{\"id\":[\"tidal\",\"directory\",\"e\"],\"title\":\"Entry\",\"url\":\"http://s/e\"}]}}");
            Assert.True(loaded.Wait(5000));
            Assert.Equal(new[] { "Entry" }, browser.MediaList.Select(i => i.Name));
        }

        [Fact]
        public void StreamReplyTakesItsTypeFromTheStreamUrl()
        {
            var browser = new TunInBrowser();
            Dispatch(browser, "{\"id\":[\"airable\",\"redirect\",\"x\"],\"url\":\"http://s/x/0.aac\",\"content\":{\"id\":[\"airable\",\"radio\",\"x\"],\"title\":\"X\"}}");
            // "AAC" is expected from the ".aac" ending of the reply's url, although the content's
            // kind is radio.
            Assert.Equal("AAC", browser.SendCurItem.MIME);
        }

        [Fact]
        public void FinishButtonToAPlayUrlKeepsTheList()
        {
            var browser = new TunInBrowser { CurItem = new VTunerItem { ItemType = "Stream" } };
            Dispatch(browser, "{\"id\":[\"airable\",\"message\",\"m\"],\"buttons\":[{\"id\":[\"airable\",\"button\",\"finish\"],\"url\":\"http://"
                + Harness.Address + ":8478/airable/play/radio/r1\"}]}");
            // The item is added after the reply is handled, so a single entry left after
            // SetPassword shows that SetPassword neither cleared nor refilled MediaList.
            browser.MediaList.Add(new VTunerItem());
            browser.SetPassword("AIRABLE_PASSWORD: pw");
            Assert.Single(browser.MediaList);
        }

        [Fact]
        public void NextSongOfAnEmptyListIsNone()
        {
            var browser = new TunInBrowser();
            // Both lookups on an empty MediaList are expected to give null rather than throw.
            Assert.Null(browser.GetNextInfoSong(0, false));
            Assert.Null(browser.GetNextSong(0, true));
        }

        [Fact]
        public void PlaylistChoiceKeepsTitlesWithCommasAndQuotes()
        {
            var browser = new TunInBrowser();
            Dispatch(browser, "{\"id\":[\"tidal\",\"form\",\"playlist.choose\"],\"url\":\"http://s/insert\",\"fields\":[{\"id\":[\"tidal\",\"field\",\"playlist\"],"
                + "\"type\":\"select\",\"options\":{\"p1\":\"Rock, Pop\",\"p2\":\"The \\\"Best\\\"\"}}]}");
            var lists = (System.Collections.Generic.SortedList<string, VTunerItem>)Field(browser, "PlistList");
            // Sorting by length fixes the order whatever key comparer PlistList uses: "Rock, Pop"
            // has 9 characters and The "Best" has 10.
            Assert.Equal(new[] { "Rock, Pop", "The \"Best\"" }, lists.Keys.OrderBy(k => k.Length));
            Assert.Equal("http://s/insert?playlist=p1", lists["Rock, Pop"].BURL);
        }

        [Fact]
        public void AccessTokenIsKeptWithTheServerClockDifference()
        {
            var browser = new TunInBrowser();
            // Seconds since the Unix epoch; the reply claims a server clock 100 s ahead of that.
            long now = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            Dispatch(browser, "{\"id\":[\"airable\",\"accesstoken\",\"d\"],\"token\":\"tok\",\"time\":" + (now + 100) + "}");
            Assert.Equal("tok", Field(browser, "airable_token"));
            // The range 98 to 100 allows up to two seconds, truncation included, between taking
            // now and the handler reading the clock.
            Assert.InRange((long)Field(browser, "TimeDiff"), 98L, 100L);
            Assert.True(ucInternetRadio.isConnected2Tuner);
        }

        [Theory]
        [InlineData("Invalid signature", true)]
        [InlineData("Expired signature", true)]
        [InlineData("Exception in call", true)]
        [InlineData("Not found", false)]
        public void SignatureErrorsKeepTheFailedUrlForTheRetry(string message, bool retried)
        {
            var browser = new TunInBrowser();
            // net_api is static, so the current instance is saved, a new TA_Net_API serves the
            // dispatch, and the finally puts the old one back even when Dispatch throws.
            TA_Net_API saved = TA_Net_API.net_api;
            TA_Net_API.net_api = new TA_Net_API();
            try
            {
                Dispatch(browser, "{\"id\":[\"airable\",\"error\",\"x\"],\"message\":\"" + message + "\"}");
            }
            finally
            {
                TA_Net_API.net_api = saved;
            }
            Assert.True((bool)Field(browser, "LoginREQ"));
            // All four messages set LoginREQ. Only the three signature-type ones keep the failed
            // URL, this listener's address plus "list", for the retry; "Not found" leaves
            // ExceptionURL empty.
            Assert.Equal(retried ? "http://" + Harness.Address + ":8479/list" : "", Field(browser, "ExceptionURL"));
        }

        /// <summary>
        /// With four streams and setting 2, the ranks are MP3 128×800 = 102400, AAC 320×900 =
        /// 288000, FLAC 1411×1000 = 1411000 and Hi-Res 4600×1004 = 4618400. The middle of the range
        /// is 2360400, and FLAC, 949400 away, is nearer than Hi-Res, 2258000 away. With two equal
        /// MP3 streams, setting 3 still gives MP3.
        /// </summary>
        [Theory]
        // Ranks: MP3 bitrate*800, AAC *900, FLAC *1000; "FLAC Hi-Res >" 4600*1004. Setting 1 takes the lowest, 3 the
        // highest, 2 the middle one of three, and of four or more the one nearest the middle of the range.
        [InlineData(1, "MP3:320 FLAC:1411 AAC:320", "MP3", "track", "Track")]
        [InlineData(2, "MP3:320 FLAC:1411 AAC:320", "AAC", "track", "Track")]
        [InlineData(3, "MP3:320 FLAC:1411 AAC:320", "FLAC", "program", "ProgramTrack")]
        [InlineData(2, "MP3:128 AAC:320 FLAC:1411 FLAC Hi-Res >:0", "FLAC", "track", "Track")]
        [InlineData(3, "MP3:128 AAC:320 FLAC:1411 FLAC Hi-Res >:0", "FLAC Hi-Res >", "track", "Track")]
        [InlineData(3, "MP3:128 MP3:128", "MP3", "track", "Track")]
        public void GetStreamsChoosesByTheQualitySetting(int quality, string codecs, string chosen, string type, string itemType)
        {
            // Each "name:bitrate" pair becomes a stream whose url ends in its codec name, so the
            // URL assertion checks that the chosen stream itself was taken. The pattern [^:]+ lets
            // names with spaces and ">" through, as in "FLAC Hi-Res >".
            var streams = new JArray(Regex.Matches(codecs, @"([^:]+):(\d+) ?").Cast<Match>().Select(m => new JObject
            {
                ["url"] = "http://s/" + m.Groups[1].Value,
                ["codec"] = new JObject { ["name"] = m.Groups[1].Value, ["bitrate"] = int.Parse(m.Groups[2].Value) },
            }));
            var item = new VTunerItem();
            // The quality setting is static, so its old value is read first and written back after
            // the call.
            int saved = MainActivity.SettingsMSerHighQuali;
            MainActivity.SettingsMSerHighQuali = quality;
            Call(new TunInBrowser(), "GetStreams", streams, item, type);
            MainActivity.SettingsMSerHighQuali = saved;
            Assert.Equal(chosen, item.MIME);
            Assert.Equal("http://s/" + chosen, item.URL);
            // The type argument decides ItemType: "track" gives Track and "program" gives
            // ProgramTrack.
            Assert.Equal(itemType, item.ItemType);
        }
    }
}
