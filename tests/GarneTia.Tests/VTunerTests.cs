/*
 * Tests internet radio on a renderer model other than the streaming board's, against a radio
 * directory started by Harness or by a listener inside the test. One test drives the whole app
 * from login through browsing, playing and favourites. The others call vTunerBrowser directly to
 * check login failures, how a directory list is read by item type, and which events fire when a
 * list loads or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using TELLAVEL;
using Xunit;

namespace GarneTia.Tests
{
    /// <summary>Job 11: internet radio through vTuner on a renderer other than the streaming board.</summary>
    public class VTunerTests
    {
        const string Model = "Other Model";
        /// <summary>Connected and the device's source drawn as the selected tab, then the radio tab (it logs in 4 s later).</summary>
        const string Settled = "until img=white_nsdp; click btnInternetRadio; ";

        [Fact]
        public void RadioTabLogsInBrowsesPlaysAndKeepsFavourites()
        {
            string output;
            // The device and the directory run only while the app runs, and the output is checked
            // after both have stopped.
            using (Harness.Device(Model))
            using (new Harness.StandIn("RadioDirectory", 8481))
                output = Harness.RunApp(Harness.DataDir("vtuner", Harness.StoredDevice(Model)),
                    Settled + "until \"Genres\"; tree; touch lbName_sml 0; until \"Jazz\"; tree; click btnBack; until \"Countries\"; tree; " +
                    "touch lbName_sml 0; until \"Jazz\"; touch lbName_sml 0; until \"Cool Cats\"; touch lbName_sml 0; until #song \"Blue Note Radio\"; tree; " +
                    "longclick lbName_sml 0; click relAction; click btnGoFav; until #lvTunList rows=1; tree; longclick lbName_sml 0; click relAction; until #lvTunList rows=0; tree");
            string[] trees = Harness.Trees(output);
            // Login and the top directory
            Assert.Contains("#lbName_sml \"Genres\"", trees[1]);
            // A folder opens, back returns
            Assert.Contains("#lbName_sml \"Jazz\"", trees[2]);
            // The folder's dump no longer lists the top directory's rows.
            Assert.DoesNotContain("\"Genres\"", trees[2]);
            Assert.Contains("#lbName_sml \"Genres\"", trees[3]);
            // A station plays on the device: the device's track title on the sidebar, the station's labels
            Assert.Contains("#song \"Blue Note Radio\"", trees[4]);
            Assert.Contains("#lbName \"Blue Note Radio\"", trees[4]);
            Assert.Contains("#lbMime \"MP3\"", trees[4]);
            // Bookmark added, listed by the favourites button, removed
            Assert.Contains("toast: Fav added: Blue Note Radio", trees[4]);
            Assert.Contains("#lbName_sml \"Blue Note Radio\"", trees[5]);
            Assert.Contains("toast: Fav removed: Blue Note Radio", trees[5]);
            Assert.Contains("#lvTunList rows=0", trees[6]);
        }

        [Theory]
        [InlineData(8481, "", "No MAC given")] // the directory refuses: 403 <Error>
        [InlineData(8489, "025441000001", "refused")] // no directory there
        public void FailedLoginReturnsFalseWithTheReason(int port, string mac, string reason)
        {
            using (new Harness.StandIn("RadioDirectory", 8481))
            {
                // Points the browser at the port under test, where 8489 has nothing listening.
                Environment.SetEnvironmentVariable("VTUNER_URL", "http://" + Harness.Address + ":" + port);
                var browser = new vTunerBrowser();
                var messages = new List<string>();
                bool ack = false;
                browser.Message += messages.Add;
                browser.vTunerBrowserReceiveAck += () => ack = true;
                Assert.False(browser.Login(mac));
                // A failed login never raises the acknowledgement event, and the reason arrives
                // only through Message.
                Assert.False(ack);
                Assert.Contains(reason, string.Join(" ", messages));
                Assert.Empty(browser.MediaList);
            }
        }

        [Fact]
        public void ListItemsAreReadByTypeAndAFailedListKeepsTheLast()
        {
            // This listener on port 8483 answers exactly two requests, in order: a list of five
            // items, then a 404 with an Error body.
            string url = "http://" + Harness.Address + ":8483/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // A background thread does not keep the test process alive if a second request never
            // comes.
            new Thread(() =>
            {
                foreach (var answer in new[] { (200, "<ListOfItems>" +
                    "<Item><ItemType>Dir</ItemType><Title>Genres</Title><UrlDir>u1</UrlDir></Item>" +
                    "<Item><ItemType>ShowOnDemand</ItemType><ShowOnDemandName>Show</ShowOnDemandName><ShowOnDemandURL>u2</ShowOnDemandURL><Logo>l2</Logo></Item>" +
                    "<Item><ItemType>ShowEpisode</ItemType><ShowEpisodeName>Ep</ShowEpisodeName><ShowEpisodeURL>u3</ShowEpisodeURL><ShowMime>MP3</ShowMime><ShowDesc>d3</ShowDesc><Logo>l3</Logo></Item>" +
                    "<Item><ItemType>Station</ItemType><StationName>St</StationName><StationUrl>u4</StationUrl><StationDesc>d4</StationDesc><Logo>l4</Logo>" +
                    "<StationFormat>Jazz</StationFormat><StationBandWidth>128</StationBandWidth><StationMime>AAC</StationMime><Bookmark>b4</Bookmark></Item>" +
                    "<Item><ItemType>Display</ItemType><Display>x</Display></Item></ListOfItems>"), (404, "<Error>No list</Error>") })
                {
                    // GetContext blocks until the next request arrives, so each answer serves
                    // exactly one request.
                    var ctx = listener.GetContext();
                    ctx.Response.StatusCode = answer.Item1;
                    ctx.Response.Close(Encoding.UTF8.GetBytes(answer.Item2), false);
                }
            }) { IsBackground = true }.Start();
            try
            {
                var browser = new vTunerBrowser();
                var events = new List<string>();
                browser.Message += m => events.Add(m);
                browser.vTunerBrowserDataChanged += () => events.Add("changed");
                browser.vTunerBrowserLoadCompleted += () => events.Add("completed");
                var dir = new VTunerItem { BURL = url + "list" };
                // The first Browse raises changed and then completed. The second one gets the 404,
                // reports the Error text through Message and raises completed without changed.
                browser.Browse(dir);
                browser.Browse(new VTunerItem { BURL = url + "missing" });
                // The failed browse leaves CurItem on the directory that last loaded, and
                // MediaList keeps that directory's items.
                Assert.Same(dir, browser.CurItem);
                Assert.Equal(new[] { "changed", "completed", "No list", "completed" }, events);
                // The Display item is left out of MediaList. A Dir's link is stored in BURL, while
                // episodes and stations store theirs in URL, and fields a type does not fill stay
                // empty.
                Assert.Equal(new[] { "Dir|Genres|u1|||||||", "ShowOnDemand|Show|u2||||l2|||", "ShowEpisode|Ep||u3|MP3|d3|l3|||", "Station|St||u4|AAC|d4|l4|Jazz|128|b4" },
                    browser.MediaList.Select(i => string.Join("|", i.ItemType, i.Name, i.BURL, i.URL, i.MIME, i.StationDesc, i.Logo, i.StationFormat, i.StationBandWidth, i.Bookmark)));
            }
            finally
            {
                // The listener is closed even when an assert fails, which frees the port.
                listener.Close();
            }
        }
    }
}
