// Device jobs (issue 6) through the app in the Android host with the device stand-in; then TA_Net_API's decoder and screen controls in-process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TELLAVEL;
using Xunit;

namespace GarneTia.Tests
{
    public class DeviceTests
    {
        /// <summary>Connected, and the source the device reported (retried until the tabs are up) is drawn as the selected tab.</summary>
        const string Settled = "until img=white_stream; ";

        /// <summary>Runs the app with the device (and the media server) and cuts its print-out at each tree.</summary>
        static string[] Trees(string commands, bool mediaServer = false)
        {
            using (Harness.Device())
            using (mediaServer ? Harness.MediaServer() : null)
                return Harness.Trees(Harness.RunApp(Harness.DataDir("device", Harness.StoredDevice()), commands));
        }

        [Fact]
        public void ConnectSourceTabKeypadCursorMenuAndTextInput()
        {
            var t = Trees(Settled + "click btnUPnP; tree; click btnRadio; until 101.70 MHz; tree; click btnBtnPhone; until \" 94.20 MHz\"; tree; click ImageButtonRight; until \"94.25 MHz\"; tree; "
                + "click btndab; until img=dabblue; until Classic DAB; tree; click btnfm; until img=fmblue; until \"94.25 MHz\"; tree; "
                + "click btnShuffleTrack; click ImageButtonDn; click ImageButtonDn; click ImageButtonDn; click ImageButtonDn; click ImageButtonOk; until #tvInputTextDescription; tree; "
                + "text etInputText Kitchen; click btnOKTextInput; until \"Kitchen \"; tree; click ImageButtonOk; until #linTextInput; click btnCancelTextInput; wait 300; tree");
            Assert.Contains("toast: Connected to Device", string.Concat(t)); // connect: toast and a tab per reported source
            Assert.All(new[] { "#btnSCL", "#btnCD", "#btnRadio", "#btnSources" }, tab => Assert.Contains(tab, t[1]));
            Assert.Contains("#btnUPnP img=white_stream", t[1]); // the selected tab tapped again keeps its highlight
            Assert.Contains("#btnRadio img=white_radio", t[2]); // tab switch: tuner header
            Assert.Contains("101.70 MHz", t[2]);
            Assert.Contains("\" 94.20 MHz\"", t[3]); // keypad digit 2: preset 2
            Assert.Contains("\"94.25 MHz\"", t[4]); // cursor right: tuned up
            Assert.Contains("#btnfm img=fmblue", t[4]); // a DAB source: the band buttons show, FM lit
            Assert.Contains("#btndab img=dabblue", t[5]); // DAB: the tuner's DAB service
            Assert.Contains("\"Classic DAB\"", t[5]);
            Assert.Contains("\"94.25 MHz\"", t[6]); // FM again
            Assert.Contains("#textView1 \" Setup\"", t[7]); // setup menu, then its text-input request
            Assert.Contains("#tvInputTextDescription \"Device name\"", t[7]);
            Assert.Contains("#HLine2ItemName \"Kitchen \"", t[8]); // OK sent the text; Cancel closes the frame
            Assert.DoesNotContain("#linTextInput", t[8] + t[9]);
        }

        [Fact]
        public void VolumeWheelZoneSpeakerMuteTonePopupAndPower()
        {
            var t = Trees(Settled + "drag linVolume 0 0 480 0; until Volume : 26; tree; click btnZoneControl; until function_select; tree; click btnSpeaker; until volume_onsr; tree; "
                + "longclick btnSpeaker; until volume_off; tree; click btnUpperToneControl; until Loudness on; tree; longclick btnPowerButton; until power_on; tree; longclick btnPowerButton; until #StartUpFrame; tree");
            Assert.True(int.Parse(Regex.Match(t[1], "Volume : (\\d+)").Groups[1].Value) > 20);
            Assert.Contains("#btnZoneControl img=function_select", t[2]); // A/B mode: zone button is speaker A
            Assert.Contains("#btnSpeaker img=volume_onsr", t[3]);
            Assert.Contains("#btnSpeaker img=volume_off", t[4]); // muted: the device reports the speakers off
            Assert.Contains("#targetText \"Loudness on\"", t[5]); // tone key: the device's popup
            Assert.Contains("#btnPowerButton img=power_on", t[6]);
            Assert.Contains("#StartUpFrame", t[7]); // on again: start-up overlay
        }

        [Fact]
        public void ServerTrackPlaysPausesAndStopsOnThePlayScreen()
        {
            var t = Trees(Settled + "until Media Server; key BACK; click button2; tree; item lvServer 0; until \"Hello\"; item lvServer 3; until #song \"Hello\"; click btnPlayView; until pause_normal; tree; "
                + "click btn_play; until play_normal; tree; click btn_skip_to_fb; until pause_normal; until #Label_PlayScreen_Time \"0:; tree; click btn_stop; until #layout_PB; tree; "
                + "click btnPlayView; item lvServer 1; until \"Slow Rain\"; item lvServer 0; until #song \"Late Train\"; click btnBack; until \"Collection\"; click btnPlayView; click btn_skip_fr; until #Label_Playscreen_Song \"Blue Hour\"; tree", true);
            // BACK at the top of the server list asks to exit and leaves the list as it was.
            Assert.Contains("\"Media Server (sample)\"", t[1]);
            Assert.DoesNotContain("#pbServer", t[1]);
            Assert.Contains("#Label_Playscreen_Song \"Hello\"", t[2]);
            Assert.Contains("#imgPlay img=pause_normal", t[2]);
            Assert.Contains("#imgPlay img=play_normal", t[3]);
            // Skip back from the folder's only track, listed after three sub-folders, plays that track again.
            Assert.Contains("#Label_Playscreen_Song \"Hello\"", t[4]);
            Assert.DoesNotContain("#imgPlay", t[5]);
            // Skip goes on in Jazz's queue while the root folder is shown.
            Assert.Contains("#Label_Playscreen_Song \"Blue Hour\"", t[6]);
        }

        [Fact]
        public void KeypadKeySendsItsCommandOnce()
        {
            using (Harness.Device())
            {
                Harness.RunApp(Harness.DataDir("device", Harness.StoredDevice()), Settled + "click btnSCL; until #btnDimmerF; click btnDimmerF; wait 500");
                string journal = new WebClient().DownloadString("http://" + Harness.Address + ":19531/entries");
                Assert.Single(Regex.Matches(journal, "control: key " + (TA_CMD)137 + " "));
            }
        }

        [Fact]
        public void RefusedConnectionShowsTheFailureToast()
        {
            string output = Harness.RunApp(Harness.DataDir("device-down", Harness.StoredDevice()), ""); // OnCreate tries the stored device
            Assert.Contains("toast: Connection to the renderer failed", output);
        }

        /// <summary>A device frame: count, then words (ints one word each, strings UTF-8 two bytes a word, 00-ended).</summary>
        static byte[] Frame(int index, int cmd, params object[] data)
        {
            var words = new List<int> { index, cmd };
            foreach (var item in data)
            {
                if (!(item is string s)) { words.Add((int)item); continue; }
                var b = Encoding.UTF8.GetBytes(s + "\0").ToList();
                if (b.Count % 2 != 0) b.Add(0);
                for (int i = 0; i < b.Count; i += 2) words.Add(b[i] << 8 | b[i + 1]);
            }
            return new byte[] { 0, 0, (byte)(words.Count >> 8), (byte)words.Count }.Concat(words.SelectMany(w => new[] { (byte)(w >> 8), (byte)w })).ToArray();
        }

        static byte[] Concat(params byte[][] frames) => frames.SelectMany(f => f).ToArray();

        /// <summary>The service after the device listed its master E4 "Line In" and source 1 "SCL".</summary>
        static TA_Net_API Api()
        {
            var api = new TA_Net_API();
            api.DecodeMessage(Concat(Frame(0xE4, 0xBE01, 1, "Line In"), Frame(1, 0xBE01, 0, "SCL")));
            return api;
        }

        /// <summary>Runs <paramref name="body"/> in-process on the host's stand-in screen (this thread its UI thread) with Api() as the service.</summary>
        static void OnScreen(Action<TA_Net_API> body)
        {
            var me = MainEngine.Instance;
            me.context = me.activity = new Activity();
            TA_Net_API.net_api = Api();
            HostState.RunQueue(0);
            try { body(TA_Net_API.net_api); }
            finally { me.context = me.activity = null; me.ucHeader = null; me.ucSidebarPlayer = null; TA_Net_API.net_api = null; }
        }

        [Fact]
        public void TabsRebuiltFromAPoolThreadStayShownAndADabSourceBeforeFmCounts()
        {
            OnScreen(api =>
            {
                api.DecodeMessage(Concat(Frame(0x10, 0xBE01, 0, "DAB Radio"), Frame(0x20, 0xBE01, 0, "FM Radio")));
                var tabs = new ucNavigation(MainEngine.Instance.context);
                tabs.InitTabs(); // shown
                System.Threading.Tasks.Task.Run(() => tabs.InitTabs()).Wait(); // the source list again, from the service
                HostState.RunQueue(100);
                Assert.Equal(ViewStates.Visible, tabs.btnRadio.Visibility);
                Assert.True(TA_Net_API.dab_is_available);
            });
        }

        [Fact]
        public void DeviceMenuWindowFollowsAnActiveItemThatWraps()
        {
            OnScreen(api =>
            {
                var header = new ucHeader(MainEngine.Instance.context);
                var rows = new object[] { "Setup", "Display", "Bright", "Standby", "On", "Zones", "A/B", "Plant", "None", "Name", "", "Key", "", "Sleep", "0" };
                foreach (int active in new[] { 0, 6 }) // cursor up from the first item to the last
                {
                    api.DecodeMessage(Frame(0xE4, 0xBF07, new object[] { 1 | 4, 7, active, active, 7 }.Concat(rows).ToArray()));
                    header.ShowMenueSCL(null, null);
                }
                var last = header.FindViewById<TextView>(Resource.Id.HLine2ItemValue);
                Assert.Equal((" Sleep", true), (last.Text, last.Enabled));
                header.ShowMenue(null, api.master); // no source selected yet: logged, not thrown
            });
        }

        [Fact]
        public void NextAndPreviousKeysBeforeASourceIsSelectedDoNotThrow()
        {
            OnScreen(api =>
            {
                var rc = new ucSCL(MainEngine.Instance.context);
                rc.InitThis();
                rc.FindViewById<ImageView>(Resource.Id.btnCrossfadeS).PerformClick();
                rc.FindViewById<ImageView>(Resource.Id.btnPlayPrev).PerformClick();
            });
        }

        [Fact]
        public void SpeakerStatusBeforeTheVolumeDialIsMadeSetsTheButtons()
        {
            OnScreen(api =>
            {
                var sidebar = new ucSidebarPlayer();
                sidebar.HandleUpdateSpeakerInformations("SourceInit"); // the dial comes 100 ms after the sidebar
                HostState.RunQueue(300);
                Assert.Equal(ViewStates.Gone, sidebar.btnZoneControl.Visibility); // single output
            });
        }

        [Fact]
        public void SourceListSelectionAndSessionFramesRaiseTheirEvents()
        {
            var api = new TA_Net_API();
            var seen = new List<string>();
            api.DataChanged += (i, isNew, m, s) => seen.Add($"data {i:X} {isNew} {m}");
            api.SourceNameUpdate += () => seen.Add("renamed");
            api.SourceChanged += (d, r, id) => seen.Add("selected " + d);
            api.SourceInit += m => seen.Add("init " + m.DeviceName);
            api.ReceiveKeepAlive += a => seen.Add("alive " + a);
            api.NetAPIConnectionFail += () => seen.Add("busy");
            api.PlayListStopped += alert => seen.Add("stopped " + alert);
            api.DecodeMessage(Concat(Frame(0xE4, 0xBE01, 1, "Line In"), Frame(1, 0xBE01, 0, "SCL")));
            var scl = api.Sources["1"];
            api.DecodeMessage(Concat(Frame(1, 0xBE01, 0, "USB Media"), Frame(1, 0xBE02), Frame(0xE4, 0xF900), Frame(0xE4, 0xFA02, 1), Frame(0xE4, 0xFA01), Frame(1, 0xBA03, 1)));
            Assert.Same(scl, api.Sources["1"]);
            Assert.Equal(("USB Media", 0xE4, 1), (scl.DeviceName, api.MasterID, api.SelectedDevice));
            Assert.Equal(new[] { "data E4 True True", "data 1 True False", "renamed", "selected 1", "init Line In", "alive 1", "busy", "stopped True" }, seen);
            api.SelectSource("Tuner");
            Assert.False(api.SetSourceSelect);
            api.SelectSource("usb media");
            Assert.True(api.SetSourceSelect);
        }

        [Theory]
        [InlineData(false, 4)] // off without AppStandBy: MS_DevicePowerState, the app drops the renderer
        [InlineData(true, 3)]  // off with AppStandBy: MS_DeviceStatus, the power button stays
        public void StatusBitsFillDeviceStatusAndPowerOffDependsOnAppStandBy(bool appStandBy, int offStatus)
        {
            var api = Api();
            var statuses = new List<int>();
            int speakers = 0, power = 0, plant = 0;
            api.DataChanged += (i, n, m, s) => statuses.Add(s);
            api.UpdateSpeaker += m => speakers++;
            api.PowerButton += (i, s, m) => power++;
            api.FoundPowerPlant += () => plant++;
            int bits = 0x20 | 0x200 | 0x8000 | (appStandBy ? 0x2000 : 0);
            api.DecodeMessage(Frame(0xE4, 0x6400, bits | 1, 2, 1));
            var d = api.master.DeviceStatus;
            Assert.True(d.ON && d.SP_A && d.SHOW_SP_A_SP_B && !d.SP_B && !d.MUTED && d.AppStandBy == appStandBy);
            Assert.Equal(2, d.ACT_ZONE);
            api.DecodeMessage(Frame(0xE4, 0x6400, bits | 2, 2, 1));
            Assert.True(d.STBY && !d.ON);
            Assert.Equal(offStatus, statuses.Last());
            Assert.Equal((2, 1, 1), (power, speakers, plant));
        }

        [Fact]
        public void DisplayTrackTunerInputMacVolumeMenuPopupAndTextInputFrames()
        {
            var api = Api();
            string input = "";
            int abc = 0, volume = 0;
            api.InputFrameShow += (id, max, text, header, index) => input = $"{id} {max} {text} {header} {index}";
            api.ABCButtonUpdate += () => abc++;
            api.DataVolumeChanged += (i, n, m, s) => volume++;
            api.DecodeMessage(Concat(Frame(1, 0xBF01, 2, 4, 0, 0x103, 1, "Favourites", "Playlists", "Settings"), Frame(1, 0xBF02, "Song", "Artist", "Album"),
                Frame(1, 0xBF05, 0x21, 60, "94.20 MHz", "News 94", "on air"), Frame(1, 0xBF06, "abc"), Frame(1, 0xBF06, "abc"), Frame(1, 0xBF0A, "02:54:41:00:00:01"),
                Frame(0xE4, 0x4300, 60, 0, 20, 21, 22, 23), Frame(0xE4, 0xBF07, 1 | 4, 2, 1, 1, 7, "Setup", "Display", "Bright", "Zones", "A/B"),
                Frame(0xE4, 0xBF08, 1, "Loudness on"), Frame(0xE4, 0xBF09, 2, 32, "", "Network key")));
            var s = api.Sources["1"];
            Assert.Equal(("Favourites", "Playlists", "Settings", true, false, (byte)3), (s.Line00, s.Line01, s.Line02, s.Line1_highlighted, s.Line0_highlighted, s.Line1_type));
            Assert.Equal(("Song", "Artist", "Album"), (s.TrackName0, s.TrackArtist0, s.AlbumName0));
            Assert.True(s.TuningFrequency.STEREO && s.TuningFrequency.WIDE && !s.TuningFrequency.ATTEN);
            Assert.Equal(("94.20 MHz", "News 94", "on air"), (s.TuningFrequency.Frequency, s.RDS_PS, s.RDS_Text0));
            Assert.Equal(("abc", 1, "02:54:41:00:00:01"), (s.InputStatus, abc, s.MAC));
            Assert.Equal((22, 1), (api.master.Volume.LEVEL_ZONE_3, volume));
            var list = api.menu.ListView;
            Assert.True(list.ListViewActive && list.ShowValues && !list.PopupStyle);
            Assert.Equal(("Setup", "Zones", "A/B", 1), (list.ListViewHeader, list.ListViewItems[1], list.ListViewValues[1], list.ActiveItem));
            Assert.Equal((true, "Loudness on"), (api.menu.PopUp.PopUpActive, api.menu.PopUp.PopUpMessage));
            Assert.Equal("2 32  Network key 228", input);
            api.DecodeMessage(Frame(0xE4, 0xBF08, 0));
            Assert.False(api.menu.PopUp.PopUpActive);
        }

        [Fact]
        public void MediaStatusRaisesOnStateChangeAndFindsTheSentStreamByHash()
        {
            var api = Api();
            int changes = 0;
            api.DataMediaStatusChanged += (i, m) => changes++;
            uint hash = new Hash().hashlittle("http://127.0.0.1/stream", 1192298517);
            TunInBrowser.EventList.Add(new TunInBrowser.EventItems { Hash = hash, Start = "start" });
            api.DecodeMessage(Concat(Frame(1, 0xBF03, 2 | 1 << 10 | 0x4000, 5, 30, (int)(hash >> 16), (int)(hash & 0xFFFF)),
                Frame(1, 0xBF03, 2 | 1 << 10 | 0x4000, 6, 30, (int)(hash >> 16), (int)(hash & 0xFFFF))));
            var s = api.Sources["1"];
            Assert.Equal(((byte)2, (byte)1, true, 6, 30), (s.MediaStatus.status, s.MediaStatus.Repeat, s.MediaStatus.TimeSeekIsEnable, s.CurrentTrackTime, s.TotalTrackTime));
            Assert.Equal((1, "start"), (changes, api.current_item.Start));
        }

        [Fact]
        public void SendNextTrackFrameMovesTheServicePlayIndexOn()
        {
            var browser = MainEngine.Instance.tuneinBrowser;
            browser.Items = new List<VTunerItem> { new VTunerItem(), new VTunerItem(), new VTunerItem() };
            var api = Api();
            TA_Net_API.PlayMode = "TIDAL";
            try { api.DecodeMessage(new byte[] { 0x00, 0x00, 0x00, 0x05, 0x00, 0x01, 0xba, 0x02, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00 }); }
            finally { TA_Net_API.PlayMode = ""; }
            Assert.True(browser.Items[1].IsPlaying && !browser.Items[0].IsPlaying);
            Assert.Equal(1, browser.SendIndex);
        }

        [Fact]
        public void ALinkRebuiltAfterAFailedSendIsClosedByDispose()
        {
            TA_Net_API saved = TA_Net_API.net_api;
            TA_Net_API.net_api = new TA_Net_API();
            var listener = new TcpListener(IPAddress.Parse(Harness.Address), 0);
            listener.Start();
            try
            {
                var tunnel = new IP_Tunnel(Harness.Address, ((IPEndPoint)listener.LocalEndpoint).Port, "test");
                listener.AcceptTcpClient().Close(); // the device drops the link: a send fails and the tunnel connects again
                for (int i = 0; i < 10 && !listener.Pending(); i++, Thread.Sleep(100))
                    tunnel.send(new byte[] { 0 }, 1, false);
                using (var again = listener.AcceptTcpClient())
                {
                    tunnel.Dispose();
                    again.ReceiveTimeout = 5000;
                    var buffer = new byte[16];
                    while (again.GetStream().Read(buffer, 0, buffer.Length) > 0) { } // the end of the stream, not the timeout
                }
            }
            finally
            {
                listener.Stop();
                TA_Net_API.net_api = saved;
            }
        }

        [Fact]
        public void TextLinkLineSplitBetweenTwoReadsIsHandledWhole()
        {
            var browser = MainEngine.Instance.tuneinBrowser;
            FieldInfo root = typeof(TunInBrowser).GetField("airable_root_url", BindingFlags.NonPublic | BindingFlags.Instance);
            var listener = new TcpListener(IPAddress.Parse(Harness.Address), 0);
            listener.Start();
            var tunnel = new IP_Rasp_Tunnel(Harness.Address, ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                using (var device = listener.AcceptTcpClient())
                {
                    // The second read starts inside the last character.
                    byte[] line = Encoding.UTF8.GetBytes("AIRABLE_ROOT_URL: http://h/caf\u00e9\n");
                    device.GetStream().Write(line, 0, line.Length - 2);
                    Thread.Sleep(300);
                    device.GetStream().Write(line, line.Length - 2, 2);
                    for (int i = 0; i < 50 && (string)root.GetValue(browser) != "http://h/caf\u00e9"; i++) Thread.Sleep(100);
                    Assert.Equal("http://h/caf\u00e9", root.GetValue(browser));
                }
            }
            finally
            {
                tunnel.Dispose();
                listener.Stop();
            }
        }

        [Theory]
        [InlineData("0000000200E4", 0)]                           // shorter than a count and two words
        [InlineData("00000000 0001 BE02", 0)]                     // zero count: the rest of the buffer is padding
        [InlineData("00000003 0001 BE02", 0)]                     // count running past the end
        [InlineData("00000002 0007 BE02", 0)]                     // a source the device never listed
        [InlineData("00000002 0001 BF01 00000002 0001 BE02", 1)]  // display frame without its words: dropped, the next one still read
        public void ShortGarbledOrUnknownFramesAreSkipped(string hex, int selected)
        {
            var api = Api();
            hex = hex.Replace(" ", "");
            api.DecodeMessage(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray());
            Assert.Equal(selected, api.SelectedDevice);
        }
    }
}
