// Stand-in of the audio device: settings, the recent-lines log, and the start of its servers.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Device
{
    public static class Program
    {
        public static readonly string Address = Env("DEVICE_ADDRESS", "127.0.0.1");
        public static readonly int Port = int.Parse(Env("DEVICE_PORT", "50001"));
        public static readonly int JournalPort = int.Parse(Env("DEVICE_JOURNAL_PORT", "19531"));
        public static readonly int HttpPort = int.Parse(Env("DEVICE_HTTP_PORT", "49152"));
        public static readonly string Model = Env("DEVICE_MODEL", "BRATAZA Streaming Board");

        static readonly Queue<KeyValuePair<DateTime, string>> recent = new Queue<KeyValuePair<DateTime, string>>();

        public static string Env(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public static void Log(string line)
        {
            lock (recent)
            {
                recent.Enqueue(new KeyValuePair<DateTime, string>(DateTime.UtcNow, line));
                if (recent.Count > 500)
                    recent.Dequeue();
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line);
            }
        }

        public static KeyValuePair<DateTime, string>[] RecentLines()
        {
            lock (recent)
                return recent.ToArray();
        }

        /// <summary>Takes connections on the device's address and serves each on a thread of its own.</summary>
        public static void Listen(int port, Action<TcpClient> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(Address), port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Main()
        {
            ControlPort.Start();
            TextChannel.Start();
            Journal.Start();
            UpnpPresence.Start();
            Log("device \"" + Model + "\" ready on " + Address + ":" + Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
