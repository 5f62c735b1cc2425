// Stand-in of the audio device: its control port, framing as the comment block at the top of
// src/TELLAVEL/TA_Net_API.cs lays it down.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Device
{
    class Session
    {
        public readonly TcpClient Client;
        public bool Open = true;

        public Session(TcpClient client)
        {
            Client = client;
        }

        /// <summary>
        /// One frame per write, spaced, so the app's 1024-byte reads never split one.
        /// </summary>
        public void Write(byte[] frame)
        {
            lock (this)
            {
                try
                {
                    Client.GetStream().Write(frame, 0, frame.Length);
                }
                catch (Exception ex)
                {
                    Open = false;
                    Program.Log("control: write failed: " + ex.Message);
                }
                Thread.Sleep(15);
            }
        }
    }

    static class ControlPort
    {
        public static void Start()
        {
            Program.Listen(Program.Port, Serve);
        }

        static void Serve(TcpClient client)
        {
            Session session = new Session(client);
            Program.Log("control: connection from " + client.Client.RemoteEndPoint);
            List<byte> buffer = new List<byte>();
            byte[] read = new byte[1024];
            try
            {
                NetworkStream stream = client.GetStream();
                int count;
                while ((count = stream.Read(read, 0, read.Length)) > 0)
                {
                    for (int i = 0; i < count; i++)
                        buffer.Add(read[i]);
                    Parse(session, buffer);
                }
            }
            catch (Exception ex)
            {
                Program.Log("control: read ended: " + ex.Message);
            }
            session.Open = false;
            client.Close();
            Dev.Closed(session);
        }

        static void Parse(Session session, List<byte> buffer)
        {
            while (buffer.Count > 0)
            {
                // Stray bytes (the 00 00 the app's tunnel sends after a link loss) are skipped up
                // to the next start byte.
                if (buffer[0] != 0xA9)
                {
                    buffer.RemoveAt(0);
                    continue;
                }
                if (buffer.Count < 4)
                    return;
                int len = buffer[1] * 256 + buffer[3];
                if (buffer.Count < len + 5)
                    return;
                byte sum = 0;
                for (int i = 0; i < len + 4; i++)
                    sum += buffer[i];
                if (sum != buffer[len + 4] || len < 2 || buffer[4] != 0x88)
                {
                    Program.Log("control: bad frame dropped");
                    buffer.RemoveAt(0);
                    continue;
                }
                byte[] data = buffer.GetRange(6, len - 2).ToArray();
                int dst = buffer[2];
                int sub = buffer[5];
                buffer.RemoveRange(0, len + 5);
                Dev.Request(session, dst, sub, data);
            }
        }

        /// <summary>
        /// count (u32) | words: index, cmd, then ints as one word and strings as UTF-8 bytes
        /// two per word, ended by 00 and padded to a whole word.
        /// </summary>
        public static byte[] Frame(int index, int cmd, params object[] data)
        {
            List<int> words = new List<int> { index, cmd };
            foreach (object item in data)
            {
                if (item is string)
                {
                    List<byte> bytes = new List<byte>(Encoding.UTF8.GetBytes((string)item));
                    bytes.Add(0);
                    if (bytes.Count % 2 != 0)
                        bytes.Add(0);
                    for (int i = 0; i < bytes.Count; i += 2)
                        words.Add(bytes[i] << 8 | bytes[i + 1]);
                }
                else
                {
                    words.Add(Convert.ToInt32(item));
                }
            }
            byte[] frame = new byte[4 + words.Count * 2];
            frame[2] = (byte)(words.Count >> 8);
            frame[3] = (byte)words.Count;
            for (int i = 0; i < words.Count; i++)
            {
                frame[4 + i * 2] = (byte)(words[i] >> 8);
                frame[5 + i * 2] = (byte)words[i];
            }
            return frame;
        }

        public static string[] Strings(byte[] data, int start)
        {
            List<string> parts = new List<string>();
            int from = start;
            for (int i = start; i < data.Length; i++)
            {
                if (data[i] == 0)
                {
                    parts.Add(Encoding.UTF8.GetString(data, from, i - from));
                    from = i + 1;
                }
            }
            return parts.ToArray();
        }
    }
}
