// Stand-in of the audio device: the state it keeps (power, volume, speakers, sources, display
// lines, menu, playback) and how each request of the control port changes it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using TELLAVEL;

namespace Device
{
    class Source
    {
        public readonly int Index;
        public readonly string Name;
        public readonly bool Streaming;
        public readonly string[] Entries;
        public string Input;
        public int Cursor;
        public int Chosen = -1;

        public Source(int index, string name, bool streaming, string input, params string[] entries)
        {
            Index = index;
            Name = name;
            Streaming = streaming;
            Input = input;
            Entries = entries;
        }
    }

    static class Dev
    {
        public const int MASTER = 0xE4;
        public const int SCL = 1;
        public const string Mac = "02:54:41:00:00:01";
        const int MaxLevel = 60;
        const int STOP = 1, PLAY = 2, PAUSE = 3, FFWD = 6, FRWD = 7, NONE = 15;

        static readonly object Gate = new object();
        static readonly List<Source> sources = new List<Source>();
        static Session session;
        static Source active;
        public static string FriendlyName = Program.Model;

        static bool on = true, startUp, muted, loud, zoneMode, powerPlant;
        static readonly int[] levels = { 20, 20, 20, 20 };
        static readonly bool[] speakers = { true, false, false, false };
        static int zone = 1;

        static string url, title = "", artist = "", album = "", playType = "";
        static string nextUrl, nextMeta, nextType;
        static int status, cur, total, repeat, seekTicks;
        static uint hash;
        static bool appQueue;

        static int discTrack = 1, discStatus = STOP, discCur, discRepeat;
        static int freq = 10170;
        static readonly int[] presetFreq = { 8790, 9420, 10170, 10480 };
        static readonly string[] presetName = { "Classic", "News 94", "Rock FM", "Jazz" };
        static int dabService;
        static readonly string[] dabName = { "Classic DAB", "News DAB", "Jazz DAB" };
        static readonly string[] dabBlock = { "11D 222.064 MHz", "12B 225.648 MHz", "12D 229.072 MHz" };

        static bool menuOpen, sourcePopup, editing;
        static int menuCursor, inputItem = -1;
        static readonly string[] menuItems = { "Display", "Auto standby", "Zones", "Power plant", "Device name", "Network key", "Sleep timer" };
        static readonly string[][] menuChoices = { new[] { "Bright", "Dim", "Off" }, new[] { "On", "Off" }, new[] { "A/B", "Multizone" }, new[] { "None", "Attached" } };
        static readonly int[] menuValue = new int[4];
        static string networkKey = "", sleepTimer = "0";
        static int popupId;

        static Dev()
        {
            sources.Add(new Source(SCL, "SCL", true, "ABC", "Favourites", "Playlists", "Recently played", "Settings"));
            if (Program.Model == "BRATAZA Streaming Board")
            {
                sources.Add(new Source(2, "UPNP/DLNA", true, "", "Media servers", "Queue", "Renderer info"));
                sources.Add(new Source(3, "USB Media", true, "ABC", "Music", "Folders", "Artists"));
                sources.Add(new Source(4, "Internet Radio", true, "ABC", "Stations", "Genres", "Countries"));
            }
            sources.Add(new Source(0x10, "Disc", false, "123", "Track list", "Program", "Info"));
            sources.Add(new Source(0x20, "Tuner", false, "123"));
            sources.Add(new Source(0x21, "DAB Radio", false, "123"));
            sources.Add(new Source(MASTER, "Line In", false, "", "Volume", "Zone", "Loudness"));
            active = sources[0];
            new Thread(Tick) { IsBackground = true }.Start();
        }

        static Source Find(int index)
        {
            return sources.Find(s => s.Index == index);
        }

        static Source StreamSource()
        {
            return active.Streaming ? active : Find(SCL);
        }

        static void Send(byte[] frame)
        {
            if (session != null && session.Open)
                session.Write(frame);
        }

        static void Send(int index, int cmd, params object[] data)
        {
            Send(ControlPort.Frame(index, cmd, data));
        }

        public static void Closed(Session s)
        {
            lock (Gate)
            {
                if (s == session)
                {
                    session = null;
                    Program.Log("control: session ended");
                }
            }
        }

        public static void Request(Session s, int dst, int sub, byte[] data)
        {
            lock (Gate)
            {
                if (sub == 3)
                {
                    Program.Log("control: language " + data[0]);
                    return;
                }
                if (sub == 0)
                {
                    Hello(s, data.Length > 0 && data[0] != 0);
                    return;
                }
                if (s != session)
                {
                    Program.Log("control: request " + sub + " from a connection without the session ignored");
                    return;
                }
                switch (sub)
                {
                    case 1:
                        Key(dst, data[0]);
                        break;
                    case 2:
                        Program.Log("control: volume zone " + data[0] + " = " + data[1]);
                        if (on && data[0] >= 1 && data[0] <= 4)
                        {
                            levels[data[0] - 1] = Math.Min((int)data[1], MaxLevel);
                            SendVolume();
                        }
                        break;
                    case 4:
                        if (on)
                            Select(Find(dst));
                        break;
                    case 5:
                        Source src = Find(dst);
                        Program.Log("control: MAC request for " + (src == null ? dst.ToString() : src.Name));
                        if (src != null)
                            Send(dst, 0xBF0A, src.Streaming ? Mac : "");
                        break;
                    case 6:
                        TextInput(data[0], ControlPort.Strings(data, 3)[0]);
                        break;
                    case 7:
                        Program.Log("control: NA " + data[0]);
                        if (data[0] == 1)
                        {
                            nextUrl = null;
                            appQueue = false;
                        }
                        break;
                    case 8:
                        Program.Log("control: keep-alive");
                        break;
                    case 9:
                    case 10:
                        string[] parts = ControlPort.Strings(data, 2);
                        Url(data[0], parts[0], parts[1], parts[2]);
                        break;
                    default:
                        Program.Log("control: unknown request " + sub);
                        break;
                }
            }
        }

        static void Hello(Session s, bool force)
        {
            if (session != null && session != s && session.Open)
            {
                if (!force)
                {
                    Program.Log("control: busy, another app holds the session");
                    s.Write(ControlPort.Frame(MASTER, 0xFA01));
                    return;
                }
                Program.Log("control: session taken over");
                session.Open = false;
                session.Client.Close();
            }
            session = s;
            Program.Log("control: session started");
            foreach (Source src in sources)
                Send(src.Index, 0xBE01, src.Index == MASTER ? 1 : 0, src.Name);
            Send(active.Index, 0xBE02);
            SendStatus();
            SendVolume();
            foreach (Source src in sources)
            {
                SendDisplay(src);
                SendTrack(src);
                Send(src.Index, 0xBF06, src.Input);
                SendMedia(src);
                if (src.Streaming)
                    Send(src.Index, 0xBF0A, Mac);
            }
            SendTuner();
            SendMenu();
            Send(MASTER, 0xBF08, 0, "");
            Send(MASTER, 0xF900);
            Send(MASTER, 0xFA02, 1);
        }

        public static void SetStandby(bool standby)
        {
            lock (Gate)
            {
                Program.Log("upnp: SetStandby " + standby);
                if (standby == on && !startUp)
                    Standby();
            }
        }

        static void Standby()
        {
            if (on)
            {
                on = false;
                if (url != null && status != STOP)
                    status = STOP;
                discStatus = STOP;
                menuOpen = sourcePopup = false;
                Program.Log("control: standby");
                SendStatus();
                SendMedia(StreamSource());
                SendMenu();
            }
            else if (!startUp)
            {
                startUp = true;
                Program.Log("control: starting up");
                SendStatus();
                ThreadPool.QueueUserWorkItem(o =>
                {
                    Thread.Sleep(3000);
                    lock (Gate)
                    {
                        startUp = false;
                        on = true;
                        Program.Log("control: on");
                        SendStatus();
                        SendDisplay(active);
                    }
                });
            }
        }

        static void Key(int dst, int code)
        {
            string name = Enum.GetName(typeof(TA_CMD), (TA_CMD)code) ?? code.ToString();
            Source target = Find(dst) ?? active;
            Program.Log("control: key " + name + " to " + target.Name);
            if (code == (int)TA_CMD.CMD_STANDBY)
            {
                Standby();
                return;
            }
            if (!on)
                return;
            if (inputItem >= 0 && code == (int)TA_CMD.CMD_STOP)
            {
                Program.Log("control: text input cancelled");
                inputItem = -1;
                Send(MASTER, 0xBF09, 0, 0, "", "");
                return;
            }
            if (sourcePopup || menuOpen)
            {
                MenuKey(code);
                return;
            }
            switch (code)
            {
                case (int)TA_CMD.CMD_SYS_SETUP:
                    menuOpen = true;
                    menuCursor = 0;
                    editing = false;
                    SendMenu();
                    break;
                case (int)TA_CMD.CMD_SRC_MENU:
                    sourcePopup = true;
                    menuCursor = sources.IndexOf(active);
                    SendMenu();
                    break;
                case (int)TA_CMD.CMD_VOLPL:
                case (int)TA_CMD.CMD_VOLMI:
                    levels[zone - 1] = Math.Max(0, Math.Min(MaxLevel, levels[zone - 1] + (code == 0 ? 1 : -1)));
                    SendVolume();
                    break;
                case (int)TA_CMD.CMD_MUTING:
                    muted = !muted;
                    SendStatus();
                    break;
                case (int)TA_CMD.CMD_SP_A: speakers[0] = muted || !speakers[0]; muted = false; SendStatus(); break;
                case (int)TA_CMD.CMD_SP_B: speakers[1] = muted || !speakers[1]; muted = false; SendStatus(); break;
                case (int)TA_CMD.CMD_SPA_OFF: speakers[0] = false; SendStatus(); break;
                case (int)TA_CMD.CMD_SPA_ON: speakers[0] = true; SendStatus(); break;
                case (int)TA_CMD.CMD_SPB_OFF: speakers[1] = false; SendStatus(); break;
                case (int)TA_CMD.CMD_SPB_ON: speakers[1] = true; SendStatus(); break;
                case (int)TA_CMD.CMD_SPC_OFF: speakers[2] = false; SendStatus(); break;
                case (int)TA_CMD.CMD_SPC_ON: speakers[2] = true; SendStatus(); break;
                case (int)TA_CMD.CMD_SPD_OFF: speakers[3] = false; SendStatus(); break;
                case (int)TA_CMD.CMD_SPD_ON: speakers[3] = true; SendStatus(); break;
                case (int)TA_CMD.CMD_F3:
                    if (zoneMode)
                    {
                        zone = zone % 4 + 1;
                        SendStatus();
                        SendVolume();
                    }
                    break;
                case (int)TA_CMD.CMD_LOUD:
                    loud = !loud;
                    Popup("Loudness " + (loud ? "on" : "off"));
                    SendDisplay(Find(MASTER));
                    break;
                default:
                    SourceKey(target, code);
                    break;
            }
        }

        static int Digit(int code)
        {
            string name = Enum.GetName(typeof(TA_CMD), (TA_CMD)code);
            return name != null && name.Length == 5 && char.IsDigit(name[4]) ? name[4] - '0' : -1;
        }

        static void SourceKey(Source src, int code)
        {
            switch (code)
            {
                case (int)TA_CMD.CMD_UP_NEXT:
                    src.Cursor = Math.Max(0, src.Cursor - 1);
                    SendDisplay(src);
                    return;
                case (int)TA_CMD.CMD_DOWN_PREV:
                    src.Cursor = Math.Max(0, Math.Min(src.Entries.Length - 1, src.Cursor + 1));
                    SendDisplay(src);
                    return;
                case (int)TA_CMD.CMD_OK:
                    src.Chosen = src.Cursor;
                    SendDisplay(src);
                    return;
                case (int)TA_CMD.CMD_BLUE:
                    if (src.Input != "")
                    {
                        src.Input = src.Input == "ABC" ? "abc" : src.Input == "abc" ? "123" : "ABC";
                        Send(src.Index, 0xBF06, src.Input);
                    }
                    return;
            }
            if (src.Streaming && url != null)
                StreamKey(code);
            else if (src.Name == "Disc")
                DiscKey(code);
            else if (src.Name == "Tuner")
                TunerKey(code);
            else if (src.Name == "DAB Radio")
                DabKey(code);
            else
                Program.Log("control: no function for this key on " + src.Name);
        }

        static int NextRepeat(int rpt, bool shuffle)
        {
            if (shuffle)
                return rpt == 11 ? 0 : rpt == 12 ? 2 : rpt == 2 ? 12 : 11;
            return rpt == 0 ? 1 : rpt == 1 ? 2 : rpt == 2 ? 0 : rpt == 11 ? 12 : 11;
        }

        static void StreamKey(int code)
        {
            switch (code)
            {
                case (int)TA_CMD.CMD_PLAY:
                    status = status == PLAY ? PAUSE : PLAY;
                    break;
                case (int)TA_CMD.CMD_STOP:
                    status = STOP;
                    cur = 0;
                    break;
                case (int)TA_CMD.CMD_NEXT:
                    if (nextUrl != null)
                        Advance();
                    return;
                case (int)TA_CMD.CMD_PREV:
                    cur = 0;
                    break;
                case (int)TA_CMD.CMD_TUNE_UP:
                case (int)TA_CMD.CMD_TUNE_DN:
                    if (status != PLAY)
                        return;
                    cur = Math.Max(0, code == (int)TA_CMD.CMD_TUNE_UP ? (total > 0 ? Math.Min(total, cur + 10) : cur + 10) : cur - 10);
                    status = code == (int)TA_CMD.CMD_TUNE_UP ? FFWD : FRWD;
                    seekTicks = 1;
                    break;
                case (int)TA_CMD.CMD_REPEAT:
                case (int)TA_CMD.CMD_F6:
                    repeat = NextRepeat(repeat, code == (int)TA_CMD.CMD_F6);
                    break;
                default:
                    Program.Log("control: no function for this key while streaming");
                    return;
            }
            SendMedia(StreamSource());
            SendDisplay(StreamSource());
        }

        /// <summary>
        /// Every disc track gets a made-up length here: 150 s plus 17 s for each step of the track
        /// number, so track 3 lasts 201 s. A real player reports the lengths it reads from the
        /// disc.
        /// </summary>
        static int DiscTotal()
        {
            return 150 + discTrack * 17;
        }

        static void DiscKey(int code)
        {
            int digit = Digit(code);
            if (digit >= 0)
            {
                discTrack = digit == 0 ? 10 : digit;
                discCur = 0;
                discStatus = PLAY;
            }
            else
            {
                switch (code)
                {
                    case (int)TA_CMD.CMD_PLAY: discStatus = discStatus == PLAY ? PAUSE : PLAY; break;
                    case (int)TA_CMD.CMD_STOP: discStatus = STOP; discCur = 0; break;
                    case (int)TA_CMD.CMD_NEXT: discTrack = discTrack % 12 + 1; discCur = 0; break;
                    case (int)TA_CMD.CMD_PREV: discTrack = discTrack == 1 ? 12 : discTrack - 1; discCur = 0; break;
                    case (int)TA_CMD.CMD_TUNE_UP: discCur = Math.Min(DiscTotal() - 1, discCur + 10); break;
                    case (int)TA_CMD.CMD_TUNE_DN: discCur = Math.Max(0, discCur - 10); break;
                    case (int)TA_CMD.CMD_REPEAT:
                    case (int)TA_CMD.CMD_F6: discRepeat = NextRepeat(discRepeat, code == (int)TA_CMD.CMD_F6); break;
                    case (int)TA_CMD.CMD_OPEN_TRAY: discStatus = STOP; discCur = 0; Popup("Tray open"); break;
                    default: Program.Log("control: no function for this key on Disc"); return;
                }
            }
            Source disc = active;
            SendTrack(disc);
            SendMedia(disc);
        }

        static void TunerKey(int code)
        {
            int preset = Array.IndexOf(presetFreq, freq);
            int digit = Digit(code);
            if (digit >= 1 && digit <= presetFreq.Length)
                freq = presetFreq[digit - 1];
            else if (code == (int)TA_CMD.CMD_TUNE_UP || code == (int)TA_CMD.CMD_R_TUNE_UP)
                freq = freq >= 10800 ? 8750 : freq + 5;
            else if (code == (int)TA_CMD.CMD_TUNE_DN || code == (int)TA_CMD.CMD_L_TUNE_DN)
                freq = freq <= 8750 ? 10800 : freq - 5;
            else if (code == (int)TA_CMD.CMD_NEXT)
                freq = presetFreq[(preset + 1) % presetFreq.Length];
            else if (code == (int)TA_CMD.CMD_PREV)
                freq = presetFreq[preset <= 0 ? presetFreq.Length - 1 : preset - 1];
            else
            {
                Program.Log("control: no function for this key on Tuner");
                return;
            }
            SendTuner();
        }

        /// <summary>The tuner on DAB: a digit picks a service of the ensemble, next and previous step through them.</summary>
        static void DabKey(int code)
        {
            int digit = Digit(code);
            if (digit >= 1 && digit <= dabName.Length)
                dabService = digit - 1;
            else if (code == (int)TA_CMD.CMD_NEXT)
                dabService = (dabService + 1) % dabName.Length;
            else if (code == (int)TA_CMD.CMD_PREV)
                dabService = (dabService + dabName.Length - 1) % dabName.Length;
            else
            {
                Program.Log("control: no function for this key on DAB Radio");
                return;
            }
            SendTuner();
        }

        static void MenuKey(int code)
        {
            int count = sourcePopup ? sources.Count : menuItems.Length + Services().Length;
            switch (code)
            {
                case (int)TA_CMD.CMD_UP_NEXT:
                    menuCursor = Math.Max(0, menuCursor - 1);
                    editing = false;
                    break;
                case (int)TA_CMD.CMD_DOWN_PREV:
                    menuCursor = Math.Min(count - 1, menuCursor + 1);
                    editing = false;
                    break;
                case (int)TA_CMD.CMD_L_TUNE_DN:
                case (int)TA_CMD.CMD_R_TUNE_UP:
                    if (!sourcePopup && menuCursor < menuChoices.Length)
                    {
                        int n = menuChoices[menuCursor].Length;
                        menuValue[menuCursor] = (menuValue[menuCursor] + (code == (int)TA_CMD.CMD_R_TUNE_UP ? 1 : n - 1)) % n;
                        editing = true;
                    }
                    break;
                case (int)TA_CMD.CMD_OK:
                    if (sourcePopup)
                    {
                        sourcePopup = false;
                        SendMenu();
                        Select(sources[menuCursor]);
                        return;
                    }
                    MenuOk();
                    break;
                case (int)TA_CMD.CMD_SYS_SETUP:
                case (int)TA_CMD.CMD_SRC_MENU:
                case (int)TA_CMD.CMD_STOP:
                    menuOpen = sourcePopup = editing = false;
                    break;
                default:
                    Program.Log("control: no function for this key in the menu");
                    return;
            }
            SendMenu();
        }

        static void MenuOk()
        {
            editing = false;
            if (menuCursor >= menuItems.Length)
            {
                string service = Services()[menuCursor - menuItems.Length];
                TextChannel.LogOut(service);
                menuCursor = Math.Min(menuCursor, menuItems.Length + Services().Length - 1);
                Popup(service + " logged out");
                return;
            }
            string item = menuItems[menuCursor];
            if (menuCursor < menuChoices.Length)
            {
                zoneMode = menuValue[2] == 1;
                powerPlant = menuValue[3] == 1;
                if (!zoneMode)
                    zone = 1;
                SendStatus();
                SendVolume();
                Popup("Saved: " + item + " " + MenuValue(menuCursor));
                return;
            }
            inputItem = menuCursor;
            Program.Log("control: text input requested: " + item);
            if (item == "Device name")
                Send(MASTER, 0xBF09, 1, 20, FriendlyName, item);
            else if (item == "Network key")
                Send(MASTER, 0xBF09, 2, 32, "", item);
            else
                Send(MASTER, 0xBF09, 3, 3, sleepTimer, item + " (min)");
        }

        static void TextInput(int inputId, string text)
        {
            if (inputItem < 0)
            {
                Program.Log("control: text input without a request ignored");
                return;
            }
            string item = menuItems[inputItem];
            Program.Log("control: text input " + inputId + " for " + item + ": " + (inputId == 2 ? new string('*', text.Length) : text));
            if (item == "Device name")
                FriendlyName = text;
            else if (item == "Network key")
                networkKey = text;
            else
                sleepTimer = text;
            inputItem = -1;
            SendMenu();
            Popup("Saved: " + item);
        }

        static string MenuValue(int i)
        {
            if (i < menuChoices.Length)
                return menuChoices[i][menuValue[i]];
            if (menuItems[i] == "Device name")
                return FriendlyName;
            if (menuItems[i] == "Network key")
                return new string('*', networkKey.Length);
            return sleepTimer + " min";
        }

        /// <summary>The services the app logged in to: the setup menu offers to log each out, a row each after its items.</summary>
        static string[] Services()
        {
            lock (TextChannel.LoggedIn)
                return TextChannel.LoggedIn.ToArray();
        }

        static void SendMenu()
        {
            List<object> data = new List<object>();
            if (sourcePopup)
            {
                data.AddRange(new object[] { 1 | 2 | 4, sources.Count, menuCursor, menuCursor, sources.Count, "Source" });
                foreach (Source src in sources)
                {
                    data.Add("+");
                    data.Add(src.Name);
                }
            }
            else if (menuOpen)
            {
                string[] services = Services();
                int count = menuItems.Length + services.Length;
                data.AddRange(new object[] { 1 | 4 | (editing ? 8 : 0), count, menuCursor, menuCursor, count, "Setup" });
                for (int i = 0; i < menuItems.Length; i++)
                {
                    data.Add(menuItems[i]);
                    data.Add(MenuValue(i));
                }
                foreach (string service in services)
                {
                    data.Add("Log out");
                    data.Add(service);
                }
            }
            else
            {
                data.AddRange(new object[] { 0, 0, 0, 0, 0, "" });
            }
            Send(MASTER, 0xBF07, data.ToArray());
        }

        static void Popup(string message)
        {
            int id = ++popupId;
            // The app's popup line shows the menu list's active item; an item "+" shows its value.
            Send(MASTER, 0xBF07, 1 | 2, 1, 0, 0, 1, "", "+", message);
            Send(MASTER, 0xBF08, 1, message);
            ThreadPool.QueueUserWorkItem(o =>
            {
                Thread.Sleep(2000);
                lock (Gate)
                {
                    if (id == popupId)
                    {
                        Send(MASTER, 0xBF08, 0, "");
                        SendMenu();
                    }
                }
            });
        }

        static void Select(Source src)
        {
            if (src == null)
                return;
            Source old = active;
            active = src;
            Program.Log("control: source " + src.Name);
            if (old.Streaming && !src.Streaming && url != null)
            {
                bool stopped = appQueue && status != STOP;
                url = null;
                nextUrl = null;
                status = STOP;
                title = artist = album = "";
                appQueue = false;
                if (stopped)
                    Send(SCL, 0xBA03, 1);
            }
            if (old.Name == "Disc" && src != old)
                discStatus = STOP;
            Send(src.Index, 0xBE02);
            SendDisplay(src);
            SendTrack(src);
            SendMedia(src);
        }

        static void Url(int slot, string type, string u, string meta)
        {
            Program.Log("control: URL slot " + slot + " " + type + " " + u);
            if (slot == 1 && url != null && status != STOP)
            {
                nextUrl = u;
                nextMeta = meta;
                nextType = type;
                appQueue = true;
                return;
            }
            Load(u, meta, type);
        }

        static void Load(string u, string meta, string type)
        {
            if (!active.Streaming)
                Select(Find(SCL));
            string[] parts = meta.Split('\x1D');
            url = u;
            playType = type;
            title = parts[0];
            artist = parts.Length > 1 ? parts[1] : "";
            album = parts.Length > 2 ? parts[2] : "";
            hash = new Hash().hashlittle(u, 1192298517);
            appQueue = type != "IRADIO";
            nextUrl = null;
            cur = 0;
            total = 0;
            status = FRWD;
            Source src = StreamSource();
            SendTrack(src);
            SendMedia(src);
            SendDisplay(src);
            ThreadPool.QueueUserWorkItem(o =>
            {
                int length = Length(u);
                lock (Gate)
                {
                    if (url != u || status != FRWD)
                        return;
                    total = length;
                    status = PLAY;
                    SendMedia(StreamSource());
                }
            });
        }

        /// <summary>
        /// Track length from the size the URL's server gives (only the headers are read), at an
        /// assumed 16 kB/s and at least 30 s; 0 for a live stream or an unreachable URL.
        /// </summary>
        static int Length(string u)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(u);
                request.Timeout = 3000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    return response.ContentLength > 0 ? (int)Math.Max(30, response.ContentLength / 16000) : 0;
            }
            catch (Exception ex)
            {
                Program.Log("control: no length for " + u + ": " + ex.Message);
                return 0;
            }
        }

        static void Advance()
        {
            Program.Log("control: next track");
            Load(nextUrl, nextMeta, nextType);
            Send(SCL, 0xBA02, 0, 0x0100, 0);
        }

        static void Tick()
        {
            while (true)
            {
                Thread.Sleep(1000);
                lock (Gate)
                {
                    if (!on)
                        continue;
                    if (url != null && seekTicks > 0 && --seekTicks == 0)
                    {
                        status = PLAY;
                        SendMedia(StreamSource());
                    }
                    else if (url != null && status == PLAY)
                    {
                        cur++;
                        if (total > 0 && cur >= total)
                        {
                            if (nextUrl != null)
                            {
                                Advance();
                                continue;
                            }
                            status = STOP;
                            cur = 0;
                            if (appQueue)
                                Send(SCL, 0xBA03, 0);
                            appQueue = false;
                            SendDisplay(StreamSource());
                        }
                        SendMedia(StreamSource());
                    }
                    if (active.Name == "Disc" && discStatus == PLAY)
                    {
                        if (++discCur >= DiscTotal())
                        {
                            discCur = 0;
                            if (discTrack < 12 || discRepeat != 0)
                                discTrack = discTrack % 12 + 1;
                            else
                                discStatus = STOP;
                            SendTrack(active);
                        }
                        SendMedia(active);
                    }
                }
            }
        }

        static void SendStatus()
        {
            int bits = (on ? 1 : 2) | (muted ? 0x10 : 0) | 0x400 | 0x2000;
            for (int i = 0; i < 4; i++)
                bits |= speakers[i] && !muted ? 0x20 << i : 0;
            bits |= zoneMode ? 0x800 | 0x1000 : 0x200;
            bits |= startUp ? 0x4000 : 0;
            bits |= powerPlant ? 0x8000 : 0;
            Send(MASTER, 0x6400, bits, zone, active.Name == "USB Media" ? 1 : 0);
            SendDisplay(Find(MASTER));
        }

        static void SendVolume()
        {
            Send(MASTER, 0x4300, MaxLevel, levels[zone - 1], levels[0], levels[1], levels[2], levels[3]);
            SendDisplay(Find(MASTER));
        }

        static string[] Entries(Source src)
        {
            if (src.Index != MASTER)
                return src.Entries;
            return new[] { "Volume " + levels[zone - 1] + "/" + MaxLevel, muted ? "Muted" : "Zone " + zone, "Loudness " + (loud ? "on" : "off") };
        }

        /// <summary>
        /// A window of three entries around the cursor; empty lines while a URL plays (the app
        /// then shows the track) and on the tuner (the app shows frequency and RDS).
        /// </summary>
        static void SendDisplay(Source src)
        {
            string[] entries = Entries(src);
            bool playing = src.Streaming && src == StreamSource() && url != null && status != STOP;
            if (playing || src.Name == "Tuner")
                entries = new string[0];
            int top = Math.Max(0, Math.Min(src.Cursor - 1, entries.Length - 3));
            object[] data = new object[8];
            data[0] = entries.Length == 0 ? 0 : src.Cursor + 1;
            data[1] = entries.Length;
            for (int i = 0; i < 3; i++)
            {
                int n = top + i;
                data[2 + i] = n >= entries.Length ? 0 : n == src.Cursor ? 0x100 | 3 : n == src.Chosen ? 1 : 0;
            }
            Send(ControlPort.Frame(src.Index, 0xBF01, data[0], data[1], data[2], data[3], data[4],
                top < entries.Length ? entries[top] : "", top + 1 < entries.Length ? entries[top + 1] : "", top + 2 < entries.Length ? entries[top + 2] : ""));
        }

        static void SendTrack(Source src)
        {
            // Disc tracks carry fixed text here ("Track N", "Sample Artist", "Sample Disc"), not
            // the metadata of a disc in a drive.
            if (src.Streaming && src == StreamSource() && url != null)
                Send(src.Index, 0xBF02, title, artist, album);
            else if (src.Name == "Disc")
                Send(src.Index, 0xBF02, "Track " + discTrack, "Sample Artist", "Sample Disc");
            else
                Send(src.Index, 0xBF02, "", "", "");
        }

        static void SendMedia(Source src)
        {
            if (src.Streaming && src == StreamSource())
            {
                int word = (url == null ? NONE : status) | (status == FRWD && seekTicks == 0 ? 0x20 : 0) | repeat << 10 | (total > 0 ? 0x4000 : 0);
                Send(src.Index, 0xBF03, word, cur, total, (int)(hash >> 16), (int)(hash & 0xFFFF));
            }
            else if (src.Name == "Disc")
                Send(src.Index, 0xBF04, discStatus | discRepeat << 10 | 0x4000, discCur, DiscTotal(), 0, 0);
            else
                Send(src.Index, 0xBF04, NONE, 0, 0, 0, 0);
        }

        static void SendTuner()
        {
            int preset = Array.IndexOf(presetFreq, freq);
            string ps = preset >= 0 ? presetName[preset] : "";
            // Tuner names and RDS text come from the four fixed presets. A frequency that is not a
            // preset gets an empty name and a level of 20, where a preset gets 60. DAB always
            // reports itself on air with the chosen service of the fixed list.
            Send(0x20, 0xBF05, preset >= 0 ? 1 : 0, preset >= 0 ? 60 : 20, (freq / 100) + "." + (freq % 100).ToString("00") + " MHz", ps, ps != "" ? ps + " - on air" : "");
            Send(0x21, 0xBF05, 1, 60, dabBlock[dabService], dabName[dabService], dabName[dabService] + " - on air");
        }
    }
}
