/*
 * Runs the app through Harness command scripts and checks the settings screen, the log file and
 * its mailing, contact and support, the device journal and exit. Each scenario gets its own data
 * directory, and some run the app twice on it so a second start reads what the first one stored in
 * ta_settings.cfg and under the log folder. The crash tests take two sides: one seeds a stored
 * crash state and checks the next start, while the theory calls
 * MainActivity.HandleAndroidException directly and reads the config it writes.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace GarneTia.Tests
{
    /// <summary>Jobs 19-24: settings, log file and e-mail, contact, support, device journal, exit.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Root of the app's log folder inside a test data directory; the log files, mailed
        /// attachments and device journal are all checked here.
        /// </summary>
        static string Log(string dir) => Path.Combine(dir, "sdcard", "BRATAZA Control");

        [Fact]
        public void SettingsToggleAndStayLogIsMailedAndAskedForAfterRestart()
        {
            string dir = Harness.DataDir("settings-log");
            // The '#getlog' search runs while no device is connected, which is what produces the
            // NoDeviceConnected toast asserted for job 23.
            string first = Harness.RunApp(dir, "click btnSearch; text tbSearch #getlog; click btnRenderer; click tbCoverArt; click tbLogFile; " +
                "click tbPowerPlant; click btMusicService; click btnConntact; click btnSupport; click btSendLogFile; wait 2500; tree");
            string[] cfg = File.ReadAllLines(Path.Combine(dir, "files", "ta_settings.cfg"));
            // Collected before the second run, so an empty result shows the first run already
            // deleted the mailed attachment.
            string[] leftOver = Directory.GetFiles(Log(dir), "LogFile *.txt");
            // The second start reuses the same directory; button1 accepts the send-log prompt, and
            // later it answers Yes to the exit dialog.
            string second = Harness.RunApp(dir, "until A log file was recorded; click button1; click btnRenderer; tree; key BACK; click button1; tree");

            // Job 19: each setting shows its new state, is stored, and is shown again after the restart
            foreach (string output in new[] { first, second })
                foreach (string shown in new[] { "#tbLogFile checked", "#tbCoverArt unchecked", "#tbPowerPlant checked", "#btMusicService \"High quality\"" })
                    Assert.Contains(shown, output);
            // Index 4 is the logging flag, the same line the crash hook sets; the other three
            // lines belong to the remaining toggled controls.
            Assert.Equal(new[] { "False", "True", "True", "1" }, new[] { cfg[3], cfg[4], cfg[8], cfg[10] });
            // Job 20: the log grows, is mailed as an attachment that is deleted afterwards, and the restart asks to send it
            Assert.Contains("GoToSupport", File.ReadAllText(Path.Combine(Log(dir), "LastUserLog.txt")));
            Assert.Matches(@"action=android.intent.action.SEND type=text/html .*SUBJECT=1.9.7 / 26 / Log file / .*STREAM=content://garnetia.garnetia.provider/sdcard/BRATAZA%20Control/LogFile%20.*txt \(attached file .*, [1-9]\d* bytes\)", first);
            Assert.Contains("dialog: \"A log file was recorded.", second);
            Assert.Matches(@"SUBJECT=1.9.7 / 26 / Log file / .*/LastLogFile .*txt, [1-9]\d* bytes\)", second);
            Assert.Empty(leftOver);
            // Jobs 21, 22: contact mails without attachment, support opens the page
            string contact = first.Split('\n').Single(l => l.Contains("type=message/rfc822"));
            Assert.Contains("EMAIL=androidlog@audio-vendor.example android.intent.extra.SUBJECT=1.9.7 / 26 / Contact / ", contact);
            Assert.DoesNotContain("STREAM", contact);
            Assert.Contains("activity started: action=android.intent.action.VIEW data=http://www.audio-vendor.example/index.php?id=577", first);
            // Job 23 without a device: the app's message
            Assert.Contains("toast: NoDeviceConnected", first);
            // Job 24: BACK asks, Yes ends the app (nothing after it runs)
            Assert.EndsWith("dialog: \"Exit the app?\" [button1 \"Yes\"] [button2 \"No\"]\n> click button1\n", second.Replace("\r", ""));
        }

        [Fact]
        public void AfterACrashTheNextStartAsksForTheReportAndLogsOff()
        {
            // What HandleAndroidException stores: logging and the crash marker on
            string dir = Harness.DataDir("settings-crash", "\n0\n\nTrue\nTrue\n\n\nTrue\nFalse\nTrue\n3\n\n\n\n");
            Directory.CreateDirectory(Log(dir));
            File.WriteAllText(Path.Combine(Log(dir), "UserLog.txt"), "last run\n");
            string output = Harness.RunApp(dir, "until The app closed unexpectedly; click button1; click btnRenderer; tree");
            Assert.Contains("dialog: \"The app closed unexpectedly", output);
            Assert.Matches(@"SUBJECT=1.9.7 / 26 / Error report / .*/LastLogFile .*txt, [1-9]\d* bytes\)", output);
            Assert.Equal(new[] { "False", "False" }, File.ReadAllLines(Path.Combine(dir, "files", "ta_settings.cfg")).Where((l, i) => i == 4 || i == 7));
            // The settings overlay shows logging off, as stored
            string overlay = Harness.Trees(output)[1];
            Assert.Contains("#tbLogFile unchecked", overlay);
            Assert.DoesNotContain("#btSendLogFile", overlay);
        }

        [Fact]
        public void GetlogMailsTheDeviceJournalZipped()
        {
            string dir = Harness.DataDir("settings-getlog", Harness.StoredDevice());
            // A larger archive from an earlier fetch is replaced, not overwritten in part
            Directory.CreateDirectory(Log(dir));
            // A 100000-byte zero-filled file is larger than the new archive, so a partial
            // overwrite would leave zeros at its end.
            File.WriteAllBytes(Path.Combine(Log(dir), "DeviceLogFile2.zip"), new byte[100000]);
            string output;
            // The device from Harness.Device() exists only for the duration of this run.
            using (Harness.Device())
                output = Harness.RunApp(dir, "until #btnRendererText \"Device; click btnUPnP; click btnSearch; text tbSearch #getlog; until DeviceLogFile2.zip");
            Assert.Matches(@"SEND type=text/plain .*EMAIL=streaminglog@audio-vendor.example .*SUBJECT=1.9.7 / 26 / DeviceLog / .*STREAM=content://garnetia.garnetia.provider/sdcard/BRATAZA%20Control/DeviceLogFile2.zip \(attached file .*, [1-9]\d* bytes\)", output);
            Assert.Contains("MESSAGE=", File.ReadAllText(Path.Combine(Log(dir), "DeviceLogFile.txt")));
            Assert.StartsWith("PK\u0003\u0004", File.ReadAllText(Path.Combine(Log(dir), "DeviceLogFile2.zip")));
            byte[] zip = File.ReadAllBytes(Path.Combine(Log(dir), "DeviceLogFile2.zip"));
            // A zip without a comment ends in its 22-byte end-of-central-directory record, which
            // begins with this signature; leftover zeros from the stale file would fail this
            // check.
            Assert.Equal("PK\u0005\u0006", System.Text.Encoding.ASCII.GetString(zip, zip.Length - 22, 4));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CrashHookTurnsLoggingOnAndMarksTheCrashOnlyWhenLoggingWasOff(bool logging)
        {
            string cfg = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ta_settings.cfg");
            // The config is deleted first so File.Exists reflects only what this call writes.
            File.Delete(cfg);
            MainActivity.SettingsLogFile = logging;
            // Both flags are static and persist between tests, so each case sets them explicitly.
            MainActivity.ExceptionSetLogFile = false;
            new MainActivity { tasettings = new TELLAVEL.TA_settings() }.HandleAndroidException(null, new Android.Runtime.RaiseThrowableEventArgs(new Exception()));
            Assert.True(MainActivity.SettingsLogFile);
            Assert.Equal(!logging, MainActivity.ExceptionSetLogFile);
            Assert.Equal(!logging, File.Exists(cfg) && File.ReadAllLines(cfg)[4] == "True" && File.ReadAllLines(cfg)[7] == "True");
        }
    }
}
