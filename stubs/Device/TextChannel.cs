// The device stand-in's text channel (DEVICE_TEXT_PORT, lines ending in "\n"): hands out the streaming directory's
// root and auth URLs, signs directory tokens, gives the service credentials it holds and takes the app's login notices;
// a service logged out in the device's menu is told to every connected app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RadioDirectory;

namespace Device
{
    public static class TextChannel
    {
        static string directory;
        // service -> user name and password, from DEVICE_CREDENTIALS ("tidal user pass", more triples may follow)
        static readonly Dictionary<string, string[]> credentials = new Dictionary<string, string[]>();
        // services the app logged in to (SERVICE_LOGGED_IN) and not out again
        public static readonly SortedSet<string> LoggedIn = new SortedSet<string>();
        static readonly List<Stream> clients = new List<Stream>();

        public static void Start()
        {
            int port = int.Parse(Program.Env("DEVICE_TEXT_PORT", "8466"));
            directory = Program.Env("RADIO_DIRECTORY_URL", "http://127.0.0.1:8480").TrimEnd('/');
            string[] words = (Environment.GetEnvironmentVariable("DEVICE_CREDENTIALS") ?? "tidal user pass").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 2 < words.Length; i += 3)
                credentials[words[i]] = new[] { words[i + 1], words[i + 2] };

            Program.Listen(port, Serve);
            Program.Log("text channel on " + Program.Address + ":" + port + ", directory " + directory + ", credentials for " + string.Join(" ", credentials.Keys));
        }

        static void Serve(TcpClient client)
        {
            Program.Log("text channel: app connected");
            NetworkStream stream = client.GetStream();
            lock (clients)
                clients.Add(stream);
            try
            {
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string answer = Answer(line.Trim());
                    if (answer != null)
                        Write(stream, answer);
                }
            }
            catch (IOException)
            {
            }
            lock (clients)
                clients.Remove(stream);
            client.Close();
            Program.Log("text channel: app disconnected");
        }

        static void Write(Stream stream, string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            lock (stream)
                stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Logs the service out, as the device's menu does, and tells every connected app.</summary>
        public static void LogOut(string service)
        {
            lock (LoggedIn)
                LoggedIn.Remove(service);
            Program.Log("text channel: " + service + " logged out on the device");
            lock (clients)
                foreach (Stream stream in clients)
                {
                    try
                    {
                        Write(stream, "SERVICE_LOGGED_OUT: " + service);
                    }
                    catch (IOException)
                    {
                    }
                }
        }

        static string Answer(string line)
        {
            string[] p = line.Split(' ');
            string word = p.Length > 1 ? p[1] : "";
            if (p[0] == "GET" && word == "AIRABLE_ROOT_URL")
            {
                Program.Log("text channel: root URL asked");
                return "AIRABLE_ROOT_URL: " + directory + "/root";
            }
            if (p[0] == "GET" && word == "AIRABLE_AUTH_URL")
            {
                Program.Log("text channel: auth URL asked, language " + p.ElementAtOrDefault(2));
                return "AIRABLE_AUTH_URL: " + directory + "/auth?language=" + p.ElementAtOrDefault(2) + "&device=" + p.ElementAtOrDefault(3);
            }
            if (p[0] == "GET" && word == "AIRABLE_PASSWORD" && p.Length > 3)
            {
                Program.Log("text channel: token signed for time " + p[3]);
                return "AIRABLE_PASSWORD: " + AirablePassword.Compute(p[2], long.Parse(p[3]));
            }
            if (p[0] == "GET" && word == "SERVICE_CREDENTIALS" && p.Length > 2)
            {
                bool known = credentials.TryGetValue(p[2], out string[] c);
                Program.Log("text channel: credentials for " + p[2] + (known ? " given" : " unknown"));
                return "SERVICE_CREDENTIALS: " + p[2] + (known ? " known " + c[0] + " " + c[1] : " unknown ");
            }
            if ((p[0] == "SERVICE_LOGGED_IN:" || p[0] == "SERVICE_LOGGED_OUT:") && p.Length > 1)
            {
                Program.Log("text channel: " + p[1] + (p[0] == "SERVICE_LOGGED_IN:" ? " logged in as " + p.ElementAtOrDefault(2) : " logged out"));
                lock (LoggedIn)
                    if (p[0] == "SERVICE_LOGGED_IN:")
                        LoggedIn.Add(p[1]);
                    else
                        LoggedIn.Remove(p[1]);
                return null;
            }
            Program.Log("text channel: unknown line " + line);
            return null;
        }
    }
}
