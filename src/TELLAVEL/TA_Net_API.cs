/*
 * Holds the app's single link to a device. Connect opens an IP_Tunnel and sends the language and a
 * hello. Every read the tunnel delivers goes through DecodeMessage, which splits it into word
 * frames, and then DecodeFrame, which updates the ta_source in Sources named by the frame's first
 * word and raises events for the UI. Sources, MasterID and master are filled from the source
 * entries, and frames from a source not yet listed are logged and dropped. Every outgoing call
 * builds its frame through Send, addressed to the given source, MasterID or the source named SCL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Linn;
using GarneTia;

namespace TELLAVEL
{
    /*  Device protocol, TCP port 50001 through IP_Tunnel.

        App -> device:  A9 | lenHi | dst | lenLo | 88 | sub | data[len-2] | sum
            len = lenHi*256 + lenLo counts the payload bytes (88, sub, data); sum = all earlier
            bytes added modulo 256. dst = DeviceIndex of the addressed source; E4 = the device as a
            whole (system). Strings are UTF-8, each ended by 00.
            sub 00  hello, data: force (1 = take the session over)      dst E4, after connecting
            sub 01  key, data: TA_CMD code                                 dst source or MasterID
            sub 02  volume, data: zone (1..4), level                      dst MasterID
            sub 03  language, data: code (0 en, 1 de, 2 fr, 3 it, 4 nl, 5 es) dst E4 (IP_Tunnel.SendLanguage)
            sub 04  select this source                                   dst source
            sub 05  MAC request                                          dst source
            sub 06  text input, data: inputId, sourceIndex, maxLen, text  dst MasterID
            sub 07  NA, data: mode, text (mode 1 = the app gives up its play queue)   dst SCL
            sub 08  keep-alive ping                                      dst E4
            sub 09  URL, data: slot (0 play now, 1 next), mime, playType, url, name   dst SCL
            sub 0A  crypt URL: as 09 with name = title 1D artist 1D album. The first commit holds
                    no key or algorithm for the "crypt" step, so the URL goes as plain text.
            A device ignores stray 00 bytes between frames (IP_Tunnel sends 00 00 after a link loss).

        Device -> app:  count (u32 big endian) | count x u16 big endian words, one write per frame,
            at most 1024 bytes. Word 0 = DeviceIndex of the sender, word 1 = cmd<<8 | sub (kept in
            ta_source.CurrentCommand), then data words. A string is its UTF-8 bytes two per word
            (first byte high), ended by a 00 byte, padded with 00 to a whole word.
            BE01  source entry: flags (bit 0 = master), name
            BE02  this source is now the selected one
            F900  end of the state dump that answers the hello (the source list is complete)
            6400  device status: bits, ACT_ZONE, ACT_USB. bits 0 ON, 1 STBY, 2 OVERHEAT, 3 PROTECT,
                  4 MUTED, 5-8 SP_A..SP_D, 9 SHOW_SP_A_SP_B, 10 SHOW_VOl, 11 MULTIZONE,
                  12 ShowZoneControl, 13 AppStandBy, 14 StartUp, 15 power plant attached
            4300  volume: MAX_LEVEL, VALUE_0, LEVEL_ZONE_1..4
            BF01  display: CurLine, Count, 3 x attr (low byte = line type, 0x100 = highlighted), 3 lines
            BF02  track: title, artist, album
            BF03  media status of what the app sent: status, current s, total s, hash high, hash low.
                  status bits 0-4 play state (ta_source.MS_*), 5 busy, 6-9 media type,
                  10-13 repeat, 14 time seek enabled; hash = lookup3 (initval 1192298517) of the URL
            BF04  media status of the source's own playback, same words
            BF05  tuner: bits (0 STEREO, 1 ABOVE, 2 MIDDLE, 3 BELOW, 4 ATTEN, 5 WIDE), HF level,
                  frequency, RDS PS, RDS text
            BF06  input status ("ABC", "abc", "123" or empty)
            BF07  menu list: bits (0 active, 1 popup style, 2 show values, 3 edit item), used items,
                  active item, item number, item count, header, used items x (item, value)
            BF08  popup: active, message
            BF09  text input request: inputId (0 hide, 1 text, 2 password, 3 number), max length,
                  text, header
            BF0A  MAC of the source
            BA02  playlist info 00 00 | 01 00 | 00 00 (byte 10 = slot 1): the next track was taken,
                  send the one after it
            BA03  the device stopped the app's play queue: alert
            FA01  busy, another app holds the session
            FA02  keep-alive: action (1 start, 2 stop)
    */
    [Service]
    public class TA_Net_API : Service
    {
        public enum repeatMode { none = 0, one = 1, all = 2, shuffle = 11, shuffleAll = 12 }
        public enum Screen { Tab1 = 1, Tab2 = 2, Tab3 = 3 }
        public static class Enums
        {
            public enum SendRaspPasswordFrom { from_TuneIn_Search = 18 }
        }

        /// <summary>
        /// Destination byte for frames meant for the device itself rather than one source, such as
        /// the hello and the keep-alive ping.
        /// </summary>
        private const byte SYSTEM = 0xE4;
        /// <summary>
        /// The position in this array is the language code sent after connecting, so the order must
        /// match the device's codes; an unlisted UI language falls back to index 0.
        /// </summary>
        private static readonly string[] Languages = { "en", "de", "fr", "it", "nl", "es" };
        /// <summary>
        /// Commands that SendCmdCheckMaster redirects to the master source when one is known.
        /// </summary>
        private static readonly TA_CMD[] MasterCommands = { TA_CMD.CMD_STANDBY, TA_CMD.CMD_MUTING, TA_CMD.CMD_SP_A, TA_CMD.CMD_LOUD, TA_CMD.CMD_SP_B,
            TA_CMD.CMD_SPA_OFF, TA_CMD.CMD_SPC_OFF, TA_CMD.CMD_SPB_ON, TA_CMD.CMD_SPD_ON, TA_CMD.CMD_SPA_ON, TA_CMD.CMD_SPC_ON, TA_CMD.CMD_SPB_OFF,
            TA_CMD.CMD_SPD_OFF, TA_CMD.CMD_F3 };

        /// <summary>
        /// Set in OnCreate to this instance; other classes reach the service through it.
        /// </summary>
        public static TA_Net_API net_api;
        public static string PlayMode = "";
        public static bool dab_is_selected;
        public static bool dab_is_available;

        public event newData DataChanged;
        public event newVolumeData DataVolumeChanged;
        public event NewMediaStatusData DataMediaStatusChanged;
        public event PowerButtonChanged PowerButton;
        public event InitSource SourceInit;
        public event UpdateSourceName SourceNameUpdate;
        public event UpdateABCButtonName ABCButtonUpdate;
        public event receivekeepalive ReceiveKeepAlive;
        public event sourcechanged SourceChanged;
        public event NotConnected NetAPIConnectionFail;
        public event FoundpowerPlantNetApi FoundPowerPlant;
        public event NotConnected NotConnected;
        public event PlayListStopped PlayListStopped;
        public event UpdateSpeakerInformations UpdateSpeaker;
        public event ShowInputFrame InputFrameShow;

        /// <summary>
        /// Keyed by DeviceIndex as a decimal string, so every lookup must use index.ToString(). The
        /// shown code reads and adds entries only under lock(Sources).
        /// </summary>
        public SortedList<string, ta_source> Sources = new SortedList<string, ta_source>();
        public SortedList<string, ta_source> TempSources = new SortedList<string, ta_source>();
        /// <summary>
        /// Placeholder until a source entry with the master flag arrives, when AddSource replaces
        /// it with that entry.
        /// </summary>
        public ta_source master = new ta_source(0);
        /// <summary>
        /// Zero until a master is listed; SendCmdCheckMaster treats 0 as no master known.
        /// </summary>
        public int MasterID;
        public int SelectedDevice;
        public ta_menu menu = new ta_menu();
        public int SetTabs;
        public bool SetSourceSelect;
        public int sourcelistcount;
        public string connectedIP = "";
        public bool TunnelConnected;
        public bool TrackIsSelected;
        public TunInBrowser.EventItems current_item = new TunInBrowser.EventItems();

        private IP_Tunnel tunnel;
        private bool powerPlantReported;
        /// <summary>
        /// Hash of the last URL the device reported for the app's own playback; only a different
        /// non-zero hash triggers a new lookup.
        /// </summary>
        private uint playingHash;

        public bool Connected
        {
            // Needs both a tunnel and the TunnelConnected flag; DisconnectAPI clears both.
            get { return tunnel != null && TunnelConnected; }
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Published here, before MainActivity.NewView builds the controls that subscribe.
            net_api = this;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            DisconnectAPI();
            base.OnDestroy();
        }

        public void Connect(string ip, int port, bool force)
        {
            UserLog.WriteLine("TA_Net_API : Connect : " + ip + ":" + port + " " + force);
            // SetTabs is cleared for every new link, as in DisconnectAPI.
            SetTabs = 0;
            // Reset per connection so a power plant is reported once on each link.
            powerPlantReported = false;
            IP_Tunnel t = new IP_Tunnel(ip, port, "TA_Net_API");
            // Stored before the connect check so DecodeMessage and Send can find it; on failure it
            // is cleared again and NotConnected fires through LinkLost.
            tunnel = t;
            t.DataReceivedEvent += DecodeMessage;
            t.NotConnected += LinkLost;
            if (!t.Connected())
            {
                tunnel = null;
                connectedIP = "";
                LinkLost();
                return;
            }
            connectedIP = ip;
            // IP_Tunnel starts its reader about 1 s after connecting; the device's answer must
            // not arrive before it reads.
            ThreadPool.QueueUserWorkItem(o =>
            {
                Thread.Sleep(1500);
                // A DisconnectAPI or a newer Connect during the wait replaces the field, and then
                // this stale hello is dropped.
                if (tunnel != t)
                {
                    return;
                }
                // Example: a German UI gives "de", index 1; an unlisted language gives -1, which
                // is sent as 0.
                int language = Array.IndexOf(Languages, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
                t.SendLanguage(language < 0 ? 0 : language);
                // force 1 asks to take the session over; a device held by another app reports
                // FA01, which is raised here as NetAPIConnectionFail.
                Send(SYSTEM, 0x00, new byte[] { (byte)(force ? 1 : 0) });
            });
        }

        private void LinkLost()
        {
            if (NotConnected != null)
                NotConnected();
        }

        public void DisconnectAPI()
        {
            IP_Tunnel t = tunnel;
            // The field is cleared before disposing, so Send and the delayed hello see null at
            // once and send nothing.
            tunnel = null;
            TunnelConnected = false;
            connectedIP = "";
            SetTabs = 0;
            if (t != null)
            {
                t.DataReceivedEvent -= DecodeMessage;
                t.NotConnected -= LinkLost;
                t.Dispose();
            }
        }

        public bool CheckConnect()
        {
            IP_Tunnel t = tunnel;
            // Asks the tunnel itself, unlike Connected, which also needs the TunnelConnected flag.
            return t != null && t.Connected();
        }

        public void KeepAlivePing()
        {
            Send(SYSTEM, 0x08, new byte[0]);
        }

        public void SendCmdCheckMaster(TA_CMD cmd, int device)
        {
            // Example: CMD_MUTING with MasterID 3 goes to 3 whatever device is given; with
            // MasterID 0, or with a command outside MasterCommands, it goes to device.
            Send(Array.IndexOf(MasterCommands, cmd) >= 0 && MasterID != 0 ? MasterID : device, 0x01, new byte[] { (byte)cmd });
        }

        public void SendCMD(TA_CMD cmd, int device)
        {
            Send(device, 0x01, new byte[] { (byte)cmd });
        }

        public void SendCmdToMaster(TA_CMD cmd)
        {
            Send(MasterID, 0x01, new byte[] { (byte)cmd });
        }

        public void SendVolume(byte value)
        {
            // With zone control shown, the master's active zone is used; otherwise zone 1.
            // Example: ShowZoneControl set, ACT_ZONE 2 and value 40 send 02 28 to MasterID.
            int zone = master.DeviceStatus.ShowZoneControl ? master.DeviceStatus.ACT_ZONE : 1;
            Send(MasterID, 0x02, new byte[] { (byte)zone, value });
        }

        public void SelectSource(string name)
        {
            // Names match without regard to case, and an unknown name sends nothing.
            ta_source source = FindSource(name);
            if (source == null)
            {
                return;
            }
            SetSourceSelect = true;
            Send(source.DeviceIndex, 0x04, new byte[0]);
        }

        public void SendURL(string url, byte index, string name, byte mime, string playType)
        {
            // Kept for NextTrackRequested and MediaStatusReceived, which choose their path by it.
            PlayMode = playType;
            // The data is the slot and mime bytes, then playType, url and name, each ended by 00.
            Send(SclIndex(), 0x09, Join(new byte[] { index, mime }, Text(playType, url, name)));
        }

        public void SendCryptURL(string url, byte index, string meta, byte mime, string playType)
        {
            PlayMode = playType;
            Send(SclIndex(), 0x0A, Join(new byte[] { index, mime }, Text(playType, url, meta)));
        }

        public void SendTextInputToMaster(string text, int len, int maxLen, int inputId, int sourceIndex)
        {
            byte[] head = new byte[] { (byte)inputId, (byte)sourceIndex, (byte)maxLen };
            // len must not exceed text.Length, or Substring throws. Trailing 00 characters are
            // trimmed so that Text adds exactly one terminator. inputId, sourceIndex and maxLen go
            // as single bytes, so values above 255 keep only their low 8 bits.
            Send(MasterID, 0x06, Join(head, Text(text.Substring(0, len).TrimEnd('\0'))));
        }

        public void SendNA(int mode, string text)
        {
            // The data is the mode byte, then the zero-ended text, sent to the SCL source.
            Send(SclIndex(), 0x07, Join(new byte[] { (byte)mode }, Text(text)));
        }

        public void RequestMAC(int deviceIndex)
        {
            Send(deviceIndex, 0x05, new byte[0]);
        }

        private void Send(int dst, byte sub, byte[] data)
        {
            IP_Tunnel t = tunnel;
            if (t == null)
            {
                return;
            }
            // len counts the 88 byte, sub and data. The frame adds A9, two length bytes, dst and
            // the sum, hence len + 5. dst keeps only its low 8 bits.
            int len = data.Length + 2;
            byte[] frame = new byte[len + 5];
            frame[0] = 0xA9;
            frame[1] = (byte)(len >> 8);
            frame[2] = (byte)dst;
            frame[3] = (byte)len;
            frame[4] = 0x88;
            frame[5] = sub;
            Array.Copy(data, 0, frame, 6, data.Length);
            // Byte addition wraps, which gives the modulo-256 sum. Example: the keep-alive ping A9
            // 00 E4 02 88 08 sums to 0x21F, so the last byte is 1F.
            for (int i = 0; i < frame.Length - 1; i++)
            {
                frame[frame.Length - 1] += frame[i];
            }
            t.send(frame, frame.Length, false);
        }

        private static byte[] Text(params string[] parts)
        {
            List<byte> bytes = new List<byte>();
            foreach (string part in parts)
            {
                // A null part still adds its 00 terminator, so field positions stay fixed.
                bytes.AddRange(Encoding.UTF8.GetBytes(part ?? ""));
                bytes.Add(0);
            }
            return bytes.ToArray();
        }

        private static byte[] Join(byte[] head, byte[] tail)
        {
            byte[] all = new byte[head.Length + tail.Length];
            head.CopyTo(all, 0);
            tail.CopyTo(all, head.Length);
            return all;
        }

        private ta_source FindSource(string name)
        {
            if (name == null)
            {
                return null;
            }
            lock (Sources)
            {
                foreach (ta_source source in Sources.Values)
                {
                    if (string.Equals(source.DeviceName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return source;
                    }
                }
            }
            return null;
        }

        private int SclIndex()
        {
            // Frames for the SCL source go to the listed source of that name, or to the selected
            // source when none is listed.
            ta_source scl = FindSource("SCL");
            return scl != null ? scl.DeviceIndex : SelectedDevice;
        }

        /// <summary>
        /// Takes one read of the tunnel (a zero-padded 1024-byte buffer) or any shorter array and
        /// decodes every whole frame in it. A zero count or a frame running past the end stops it.
        /// </summary>
        public void DecodeMessage(byte[] data)
        {
            int pos = 0;
            // Eight bytes are the least a frame can have: four count bytes plus the index and
            // command words.
            while (pos + 8 <= data.Length)
            {
                // A first byte of 0x80 or more makes count negative, and the next test treats that
                // as the end.
                int count = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
                // Zero padding after the last frame reads as count 0 and ends the loop. Example:
                // 00 00 00 02 00 05 BE 02 gives words 0005 and BE02 and moves pos by 8.
                if (count < 2 || pos + 4 + count * 2 > data.Length)
                {
                    break;
                }
                ushort[] words = new ushort[count];
                for (int i = 0; i < count; i++)
                {
                    words[i] = (ushort)((data[pos + 4 + i * 2] << 8) | data[pos + 5 + i * 2]);
                }
                pos += 4 + count * 2;
                // A frame that fails to decode is logged, and the loop goes on with the next one.
                try
                {
                    DecodeFrame(words);
                }
                catch (Exception ex)
                {
                    UserLog.WriteLine("TA_Net_API : Decode : " + ex);
                }
            }
        }

        private void DecodeFrame(ushort[] w)
        {
            int index = w[0];
            int command = w[1];
            int pos = 2;
            // These commands are handled without a known source, so they work before and during
            // the source listing; BE01 is the command that adds sources.
            switch (command)
            {
                case 0xBA02:
                    // The slot is the high byte of word 3; for the example 00 00 | 01 00 it is 1.
                    NextTrackRequested(w[3] >> 8);
                    return;
                case 0xBA03:
                    if (PlayListStopped != null)
                        PlayListStopped(w[2] != 0);
                    return;
                case 0xFA01:
                    if (NetAPIConnectionFail != null)
                        NetAPIConnectionFail();
                    return;
                case 0xFA02:
                    if (ReceiveKeepAlive != null)
                        ReceiveKeepAlive(w[2]);
                    return;
                case 0xF900:
                    if (SourceInit != null)
                        SourceInit(master);
                    return;
                case 0xBE01:
                    // Word 2 holds the flags, so the name starts at word 3.
                    pos = 3;
                    AddSource(index, (w[2] & 1) != 0, ReadString(w, ref pos));
                    return;
            }
            ta_source source;
            lock (Sources)
            {
                // Frames from a source not yet listed are logged and dropped.
                if (!Sources.TryGetValue(index.ToString(), out source))
                {
                    UserLog.WriteLine("TA_Net_API : unknown source " + index.ToString("X") + " / " + command.ToString("X4"));
                    return;
                }
            }
            // Before any master is listed, MasterID is 0, so a source with index 0 counts as
            // master.
            bool isMaster = index == MasterID;
            source.CurrentCommand = command;
            // Example: BF03 stores 0xBF03 in CurrentCommand and 0xBF in DeviceCMD.
            source.DeviceCMD = command >> 8;
            switch (command)
            {
                case 0xBE02:
                    // BE02 moves SelectedDevice, which SclIndex falls back to.
                    SelectedDevice = index;
                    if (SourceChanged != null)
                        SourceChanged(index, false, "BE02");
                    break;
                case 0x6400:
                    DeviceStatusReceived(source, w, isMaster);
                    break;
                case 0x4300:
                    // Words 2-7 map in order to max level, value 0 and the four zone levels;
                    // DataVolumeChanged and DataChanged both fire with MS_Volume.
                    source.Volume.MAX_LEVEL = (byte)w[2];
                    source.Volume.VALUE_0 = (byte)w[3];
                    source.Volume.LEVEL_ZONE_1 = (byte)w[4];
                    source.Volume.LEVEL_ZONE_2 = (byte)w[5];
                    source.Volume.LEVEL_ZONE_3 = (byte)w[6];
                    source.Volume.LEVEL_ZONE_4 = (byte)w[7];
                    if (DataVolumeChanged != null)
                        DataVolumeChanged(index, false, isMaster, ta_source.MS_Volume);
                    Changed(index, isMaster, ta_source.MS_Volume);
                    break;
                case 0xBF01:
                    source.VariousLineStat.CurLine = w[2];
                    source.VariousLineStat.Count = w[3];
                    // The byte cast keeps the line type and drops the highlight bit. Example:
                    // 0x0103 gives type 3, highlighted.
                    source.Line0_type = (byte)w[4];
                    source.Line1_type = (byte)w[5];
                    source.Line2_type = (byte)w[6];
                    source.Line0_highlighted = (w[4] & 0x100) != 0;
                    source.Line1_highlighted = (w[5] & 0x100) != 0;
                    source.Line2_highlighted = (w[6] & 0x100) != 0;
                    // The strings start after the three attribute words.
                    pos = 7;
                    source.Line00 = ReadString(w, ref pos);
                    source.Line01 = ReadString(w, ref pos);
                    source.Line02 = ReadString(w, ref pos);
                    Changed(index, isMaster, 0);
                    break;
                case 0xBF02:
                    // pos is still 2 here, because the track strings follow the command word
                    // directly.
                    source.TrackName0 = ReadString(w, ref pos);
                    source.TitleName0 = source.TrackName0;
                    source.TrackArtist0 = ReadString(w, ref pos);
                    source.AlbumName0 = ReadString(w, ref pos);
                    Changed(index, isMaster, 0);
                    break;
                case 0xBF03:
                case 0xBF04:
                    MediaStatusReceived(source, w, isMaster, command == 0xBF03);
                    break;
                case 0xBF05:
                    source.TuningFrequency.STEREO = (w[2] & 1) != 0;
                    source.TuningFrequency.ABOVE = (w[2] & 2) != 0;
                    source.TuningFrequency.MIDDLE = (w[2] & 4) != 0;
                    source.TuningFrequency.BELOW = (w[2] & 8) != 0;
                    source.TuningFrequency.ATTEN = (w[2] & 0x10) != 0;
                    source.TuningFrequency.WIDE = (w[2] & 0x20) != 0;
                    source.HFLevel = w[3];
                    // The strings start after the bits word and the HF level word.
                    pos = 4;
                    source.TuningFrequency.Frequency = ReadString(w, ref pos);
                    source.RDS_PS = ReadString(w, ref pos);
                    source.RDS_Text0 = ReadString(w, ref pos);
                    Changed(index, isMaster, 0);
                    break;
                case 0xBF06:
                    string input = ReadString(w, ref pos);
                    // ABCButtonUpdate fires only when the input status text actually changes.
                    if (input != source.InputStatus)
                    {
                        source.InputStatus = input;
                        if (ABCButtonUpdate != null)
                            ABCButtonUpdate();
                    }
                    break;
                case 0xBF07:
                    MenuReceived(w);
                    Changed(index, isMaster, 0);
                    break;
                case 0xBF08:
                    // Word 2 is the active flag; 0 ends the popup and carries no message.
                    if (w[2] != 0)
                    {
                        pos = 3;
                        menu.PopUp.PopUpMessage = ReadString(w, ref pos);
                        menu.PopUp.PopUpActive = true;
                    }
                    else
                    {
                        menu.PopUp.PopUpEnd();
                    }
                    Changed(index, isMaster, 0);
                    break;
                case 0xBF09:
                    // Words 2 and 3 are inputId and maximum length, passed straight to
                    // InputFrameShow; the strings start at word 4.
                    pos = 4;
                    string text = ReadString(w, ref pos);
                    string header = ReadString(w, ref pos);
                    if (InputFrameShow != null)
                        InputFrameShow(w[2], w[3], text, header, index);
                    break;
                case 0xBF0A:
                    source.MAC = ReadString(w, ref pos);
                    break;
                default:
                    UserLog.WriteLine("TA_Net_API : unknown command " + command.ToString("X4"));
                    break;
            }
        }

        private void Changed(int index, bool isMaster, int status)
        {
            if (DataChanged != null)
                DataChanged(index, false, isMaster, status);
        }

        private void AddSource(int index, bool isMaster, string name)
        {
            ta_source source;
            bool isNew;
            lock (Sources)
            {
                // The source is found or created under the lock; the remaining updates run outside
                // it.
                isNew = !Sources.TryGetValue(index.ToString(), out source);
                if (isNew)
                {
                    source = new ta_source(index);
                    Sources.Add(index.ToString(), source);
                }
            }
            source.DeviceADDR = (byte)index;
            // A master flag on any entry moves MasterID and master to it; entries without the flag
            // leave them alone.
            if (isMaster)
            {
                MasterID = index;
                master = source;
            }
            // Decided before the name is overwritten. A first listing is reported as new (status
            // 0xFF) and never as a rename.
            bool renamed = !isNew && source.DeviceName != name;
            source.DeviceName = name;
            if (isNew && DataChanged != null)
                DataChanged(index, true, isMaster, 0xFF);
            if (renamed && SourceNameUpdate != null)
                SourceNameUpdate();
        }

        private void DeviceStatusReceived(ta_source source, ushort[] w, bool isMaster)
        {
            DeviceStatus d = source.DeviceStatus;
            int bits = w[2];
            bool wasOn = d.ON;
            // Compared against the stored flags before they are overwritten below. Example: SP_A
            // stored false with bits 0x21 gives true, so UpdateSpeaker fires for the master.
            bool speakers = d.SP_A != ((bits & 0x20) != 0) || d.SP_B != ((bits & 0x40) != 0) || d.SP_C != ((bits & 0x80) != 0)
                || d.SP_D != ((bits & 0x100) != 0) || d.ShowZoneControl != ((bits & 0x1000) != 0) || d.ACT_ZONE != w[3]
                || d.MUTED != ((bits & 0x10) != 0);
            d.ON = (bits & 1) != 0;
            d.STBY = (bits & 2) != 0;
            d.OVERHEAT = (bits & 4) != 0;
            d.PROTECT = (bits & 8) != 0;
            d.MUTED = (bits & 0x10) != 0;
            d.SP_A = (bits & 0x20) != 0;
            d.SP_B = (bits & 0x40) != 0;
            d.SP_C = (bits & 0x80) != 0;
            d.SP_D = (bits & 0x100) != 0;
            d.SHOW_SP_A_SP_B = (bits & 0x200) != 0;
            d.SHOW_VOl = (bits & 0x400) != 0;
            d.MULTIZONE = (bits & 0x800) != 0;
            d.ShowZoneControl = (bits & 0x1000) != 0;
            d.AppStandBy = (bits & 0x2000) != 0;
            d.StartUp = (bits & 0x4000) != 0;
            d.ACT_ZONE = w[3];
            d.ACT_USB = w[4];
            // PowerButton fires for every status frame, master or not.
            if (PowerButton != null)
                PowerButton(source.DeviceIndex, source, master);
            if (isMaster && speakers && UpdateSpeaker != null)
                UpdateSpeaker(master);
            if (isMaster && DataVolumeChanged != null)
                DataVolumeChanged(source.DeviceIndex, false, true, ta_source.MS_DeviceStatus);
            // A device that keeps the app link in standby (AppStandBy) shows the power button; one
            // without it going off makes the app drop the renderer (MS_DevicePowerState).
            Changed(source.DeviceIndex, isMaster, wasOn != d.ON && !d.AppStandBy ? ta_source.MS_DevicePowerState : ta_source.MS_DeviceStatus);
            // Bit 15 is reported at most once per Connect, and only while
            // MainActivity.CheckPowerPlant is set; later frames with the bit are ignored.
            if ((bits & 0x8000) != 0 && !powerPlantReported && MainActivity.CheckPowerPlant)
            {
                powerPlantReported = true;
                if (FoundPowerPlant != null)
                    FoundPowerPlant();
            }
        }

        private void MediaStatusReceived(ta_source source, ushort[] w, bool isMaster, bool fromApp)
        {
            MedStatus m = source.MediaStatus;
            int word = w[2];
            byte oldStatus = m.status;
            // Computed before the stored status is overwritten. Only play state, repeat and busy
            // count as a change, not the times or the media type.
            bool statusChanged = oldStatus != (word & ta_source.MS_MASK) || m.Repeat != (word & ta_source.MS_RPT_MASK) >> ta_source.MS_RPT_POS
                || m.busy != ((word & 0x20) != 0);
            m.status = (byte)(word & ta_source.MS_MASK);
            m.busy = (word & 0x20) != 0;
            // Example: word 0x0141 gives media type 5, since (0x141 >> 6) & 0x0F is 5.
            m.MediaType = (byte)((word >> 6) & 0x0F);
            m.Repeat = (byte)((word & ta_source.MS_RPT_MASK) >> ta_source.MS_RPT_POS);
            m.TimeSeekIsEnable = (word & 0x4000) != 0;
            source.CurrentTrackTime = w[3];
            source.TotalTrackTime = w[4];
            // Example: words 1234 and 5678 give hash 0x12345678.
            uint hash = ((uint)w[5] << 16) | w[6];
            MainEngine me = MainEngine.Instance;
            // Only BF03 describes what the app sent, so only it moves the playing item. Hash 0, or
            // the hash already playing, leaves current_item as it is.
            if (fromApp && hash != 0 && hash != playingHash)
            {
                playingHash = hash;
                // An unknown hash gives an empty item rather than null.
                current_item = TunInBrowser.EventList.Find(e => e.Hash == hash) ?? new TunInBrowser.EventItems();
                me.tuneinBrowser.SetPlayingSongOfHash(hash.ToString());
            }
            if (statusChanged)
            {
                if (DataMediaStatusChanged != null)
                    DataMediaStatusChanged(source.DeviceIndex, isMaster);
                Changed(source.DeviceIndex, isMaster, ta_source.MS_Status);
            }
            else
            {
                Changed(source.DeviceIndex, isMaster, 0);
            }
            // The stream a radio row sent has started: the row shows its station or track.
            if (fromApp && oldStatus != m.status && m.status == ta_source.MS_PLAY && PlayMode != "UPNP" && me.currentRadioItem != null)
            {
                if (me.VTunerEnable)
                    me.currentRadioItem.SetItemInformations();
                else
                    me.currentRadioItem.SetAirableItemInformations();
            }
        }

        private void MenuReceived(ushort[] w)
        {
            TAListView list = menu.ListView;
            list.ListViewActive = (w[2] & 1) != 0;
            list.PopupStyle = (w[2] & 2) != 0;
            list.ShowValues = (w[2] & 4) != 0;
            list.EditItem = (w[2] & 8) != 0;
            list.UsedItems = w[3];
            list.ActiveItem = w[4];
            list.ListViewItemNum = w[5];
            list.ListViewItemMax = w[6];
            int pos = 7;
            list.ListViewHeader = ReadString(w, ref pos);
            list.ClearList();
            // Items are read in (item, value) pairs. The loop also stops at the array length, so
            // entries beyond it are not read.
            for (int i = 0; i < list.UsedItems && i < list.ListViewItems.Length; i++)
            {
                list.ListViewItems[i] = ReadString(w, ref pos);
                list.ListViewValues[i] = ReadString(w, ref pos);
            }
        }

        private void NextTrackRequested(int slot)
        {
            MainEngine me = MainEngine.Instance;
            // Only UPNP and the three streaming modes advance a queue; any other PlayMode ignores
            // the request.
            if (PlayMode == "UPNP")
            {
                // The play index moves before the next song is fetched for the slot the device
                // named.
                me.playlist.IncPlayIndex();
                mediaItem mi = me.playlist.GetNextSongs(slot);
                if (mi != null)
                {
                    me.SendNextTrackToServer(mi, "UPNP");
                }
            }
            else if (PlayMode == "TIDAL" || PlayMode == "DEEZER" || PlayMode == "QOBUZ")
            {
                me.tuneinBrowser.IncrementPlayIndex();
                me.tuneinBrowser.SetPlayingSong();
                // The streaming modes move the browser's index, mark the playing song, then fetch
                // the next song for the slot.
                me.tuneinBrowser.GetNextSong(slot, true);
            }
        }

        private static string ReadString(ushort[] w, ref int pos)
        {
            // Takes bytes high first, two per word, and stops at the first 00 byte; pos ends after
            // the word holding it, so the next string starts at the next word. Example: "ABC" is
            // 4142 4300 and "AB" is 4142 0000, and both move pos by 2. Past the end of the frame
            // it returns what it has, or an empty string.
            List<byte> bytes = new List<byte>();
            while (pos < w.Length)
            {
                int hi = w[pos] >> 8;
                int lo = w[pos] & 0xFF;
                pos++;
                if (hi == 0)
                {
                    break;
                }
                bytes.Add((byte)hi);
                if (lo == 0)
                {
                    break;
                }
                bytes.Add((byte)lo);
            }
            // Bytes are collected before decoding, so a multi-byte UTF-8 character split across
            // two words decodes whole.
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
