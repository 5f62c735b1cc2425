using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarneTia.Tests
{
    /// <summary>Starts the stand-ins and the app in the Android host as the README does, one process each.</summary>
    public static class Harness
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>The checkout; each stand-in runs from its own build output, stubs/NAME/bin/CONFIG/net48.</summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(Bin, "../../../../.."));
        /// <summary>The loopback address every stand-in and the app's Wi-Fi use (TEST_ADDRESS, default 127.0.0.1).</summary>
        public static readonly string Address = Environment.GetEnvironmentVariable("TEST_ADDRESS") ?? "127.0.0.1";
        static readonly string Output = Path.GetFullPath(Bin).Substring(Path.Combine(Root, "tests/GarneTia.Tests/").Length);

        static ProcessStartInfo Mono(string exe, IDictionary<string, string> env)
        {
            string dir = Path.Combine(Root, "stubs", exe, Output);
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, exe + ".exe") + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = dir,
            };
            foreach (var name in new[] { "DEVICE_ADDRESS", "MEDIASERVER_ADDRESS", "RADIO_ADDRESS", "ANDROID_WIFI_IP" })
                psi.EnvironmentVariables[name] = Address;
            psi.EnvironmentVariables["VTUNER_URL"] = "http://" + Address + ":8481";
            psi.EnvironmentVariables["RADIO_DIRECTORY_URL"] = "http://" + Address + ":8480";
            psi.EnvironmentVariables["MEDIASERVER_FOLDER"] = Path.Combine(Root, "stubs/MediaServer/sample");
            if (env != null)
                foreach (var kv in env) psi.EnvironmentVariables[kv.Key] = kv.Value;
            return psi;
        }

        /// <summary>A fresh data folder for one app run; <paramref name="settings"/> become ta_settings.cfg.</summary>
        public static string DataDir(string name, string settings = null)
        {
            string dir = Path.Combine(Path.GetTempPath(), "garnetia-tests", name);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "files"));
            if (settings != null) File.WriteAllText(Path.Combine(dir, "files", "ta_settings.cfg"), settings);
            return dir;
        }

        /// <summary>ta_settings.cfg holding the device stand-in as the stored renderer, so the app connects at start.</summary>
        public static string StoredDevice(string model = "BRATAZA Streaming Board") =>
            "Device\n50001\n" + Address + "\nTrue\nFalse\n\n\nFalse\nFalse\nFalse\n3\n" + model + "\nuuid:device\nhttp://" + Address + ":49152/description.xml\n";

        /// <summary>Runs the app in the host with these typed commands and returns what the host printed.</summary>
        public static string RunApp(string dataDir, string commands, int timeoutMs = 60000, IDictionary<string, string> env = null)
        {
            var vars = new Dictionary<string, string> { ["ANDROID_DATA_DIR"] = dataDir, ["HOME"] = Path.Combine(dataDir, "files") };
            if (env != null) foreach (var kv in env) vars[kv.Key] = kv.Value;
            using (var p = Process.Start(Mono("AndroidHost", vars)))
            {
                var output = new System.Text.StringBuilder();
                p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                foreach (string command in commands.Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries))
                    if (command.StartsWith("until ")) Until(p, output, command.Substring(6));
                    else p.StandardInput.WriteLine(command);
                p.StandardInput.Write("quit\n");
                p.StandardInput.Close();
                if (!p.WaitForExit(timeoutMs)) p.Kill();
                p.WaitForExit();
                lock (output) return output.ToString();
            }
        }

        /// <summary>The host's print-out cut at each "> tree": [1] holds the first tree.</summary>
        public static string[] Trees(string output) => output.Split(new[] { "> tree" }, StringSplitOptions.None);

        /// <summary>
        /// "until TEXT" looks at the screen (tree) every 300 ms, as a person waits for something to show, up to 40 s.
        /// The trees looked at are dropped from the output; what the host printed meanwhile (toasts, ...) stays.
        /// </summary>
        static void Until(Process p, System.Text.StringBuilder output, string text)
        {
            int start, k = -1;
            lock (output) start = output.Length;
            // What the commands sent before print stays: the looking starts once the host has echoed this mark.
            p.StandardInput.WriteLine("wait 0");
            for (; !p.HasExited; Thread.Sleep(25))
            {
                lock (output) k = output.ToString(start, output.Length - start).IndexOf("> wait 0");
                if (k >= 0) break;
            }
            start += Math.Max(k, 0);
            for (int i = 0; i < 130; i++)
            {
                string mark = "wait " + (i + 1);
                p.StandardInput.WriteLine("tree\n" + mark);
                string seen = null;
                for (int j = 0; j < 400 && seen == null && !p.HasExited; j++)
                {
                    lock (output) if (output.ToString(start, output.Length - start).Contains("> " + mark)) seen = output.ToString(start, output.Length - start);
                    if (seen == null) Thread.Sleep(25);
                }
                if (seen == null || seen.Contains(text))
                {
                    lock (output)
                    {
                        string polled = output.ToString(start, output.Length - start);
                        output.Length = start;
                        foreach (string line in polled.Split('\n'))
                            if (line.StartsWith("toast:") || line.StartsWith("activity started:") || line.StartsWith("dialog:")) output.Append(line).Append('\n');
                    }
                    return;
                }
                Thread.Sleep(300);
            }
        }

        /// <summary>A stand-in program running until disposed; ready once its port takes connections.</summary>
        public sealed class StandIn : IDisposable
        {
            readonly Process process;

            public StandIn(string exe, int port, IDictionary<string, string> env = null)
            {
                process = Process.Start(Mono(exe, env));
                process.OutputDataReceived += (s, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                for (int i = 0; i < 100; i++)
                {
                    try { using (new TcpClient(Address, port)) return; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                throw new InvalidOperationException(exe + " did not open port " + port);
            }

            public void Dispose()
            {
                try { process.Kill(); process.WaitForExit(); } catch (InvalidOperationException) { }
                process.Dispose();
            }
        }

        public static StandIn Device(string model = "BRATAZA Streaming Board") =>
            new StandIn("Device", 50001, new Dictionary<string, string> { ["DEVICE_MODEL"] = model });
        public static StandIn MediaServer() => new StandIn("MediaServer", 49200);
        public static StandIn RadioDirectory() => new StandIn("RadioDirectory", 8480);
    }
}
