/*
 * Holds the last known state of one source device as plain public fields that other code fills in
 * and reads back. The ta_source constructor records the index and creates six status objects:
 * device, audio, volume, media, tuning and line counters. Plain getters return stored strings as
 * they are. GetTrackTime is the only getter that computes anything. Each status class follows the
 * same pattern: its finalizer and its Dispose run one guarded routine that sets a disposed flag
 * and suppresses finalization once.
 */
using System;
using System.Data.Common;

namespace TELLAVEL
{
    public class ta_source : IDisposable
    {
        /// <summary>
        /// The repeat mask covers the four bits 10 to 13, and MS_RPT_POS gives that shift of 10, so
        /// the codes 0 to 12 below fit the field; for example 0x0800 masked gives 0x0800, and
        /// shifting right by 10 gives 2, which is MS_RPT_ALL.
        /// </summary>
        public const int MS_RPT_MASK = 0x00003C00;
        public const int MS_RPT_POS = 0x0000000A;
        public const int MS_RPT_PLAY = 0x00000000;
        public const int MS_RPT_SINGLE = 0x00000001;
        public const int MS_RPT_ALL = 0x00000002;
        public const int MS_RPT_CHAPT = 0x00000003;
        public const int MS_RPT_TITLE = 0x00000004;
        public const int MS_RPT_FOLDER = 0x00000005;
        public const int MS_RPT_RPROG = 0x00000006;
        public const int MS_RPT_PPROG = 0x00000007;
        public const int MS_RPT_AB_A = 0x00000008;
        public const int MS_RPT_AB_B = 0x00000009;
        public const int MS_RPT_AB = 0x0000000A;
        public const int MS_RPT_PSHUFFLE = 0x0000000B;
        public const int MS_RPT_RSHUFFLE = 0x0000000C;

        public const int INIT_IDX_ERROR = 9999999;

        public string MAC;
        public int DeviceCMD;
        public byte DeviceADDR;
        public string DeviceName = "";
        public int HFLevel;
        public int CurrentTrackTime;
        public int TotalTrackTime;
        public string TotalMediaTime = "";
        public int CurrentTrack;
        public int TotalTracks;
        public int CurrentCommand;
        public string RDS_PS = "";
        public string RDS_Text0 = "";
        public string TrackName0 = "";
        public string TrackArtist0 = "";
        public string AlbumName0 = "";
        public string AlbumArtist0 = "";
        public string AlbumComposer0 = "";
        public string TitleName0 = "";
        public string InputStatus = "";
        /// <summary>
        /// The three display lines start as a single space, unlike the other text fields, which
        /// start empty; GetLine0 to GetLine2 return them unchanged.
        /// </summary>
        public string Line00 = " ";
        public string Line01 = " ";
        public string Line02 = " ";
        public bool Line0_highlighted;
        public bool Line1_highlighted;
        public bool Line2_highlighted;
        public byte Line0_type;
        public byte Line1_type;
        public byte Line2_type;

        /// <summary>
        /// These references are non-null as soon as the constructor has run, so callers can read
        /// their fields without a null check unless something assigns null to them later.
        /// </summary>
        public MedStatus MediaStatus;
        public VariousLineStat VariousLineStat;
        public TuningFrequency TuningFrequency;
        public Volume Volume;
        public DeviceStatus DeviceStatus;
        public AudioStatus AudioStatus;

        public int DeviceIndex = 0;

        /// <summary>
        /// DeviceIndex keeps the index given here; its field initializer of 0 is overwritten
        /// straight away.
        /// </summary>
        public ta_source(int index)
        {
            DeviceIndex = index;
            this.DeviceStatus = new DeviceStatus();
            this.AudioStatus = new AudioStatus();
            this.Volume = new Volume();
            this.MediaStatus = new MedStatus();
            this.TuningFrequency = new TuningFrequency();
            this.VariousLineStat = new VariousLineStat();
        }

        ~ta_source()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Treats CurrentTrackTime as whole seconds and formats it as minutes, a colon and a
        /// seconds part padded to two digits. For example, 125 gives min 2 and sec 5, so the result
        /// is "2:05". Minutes are not capped, so 3725 gives "62:05". Zero returns an empty string
        /// rather than "0:00".
        /// </summary>
        public string GetTrackTime()
        {
            if (CurrentTrackTime == 0)
            {
                return "";
            }
            int min, sec;

            min = CurrentTrackTime / 60;
            sec = CurrentTrackTime - min * 60;

            return min.ToString() + ":" + (sec < 10 ? "0" + sec.ToString() : sec.ToString());
        }

        public string GetLine0()
        {
            return this.Line00;
        }

        public string GetLine1()
        {
            return this.Line01;
        }

        public string GetTitleName()
        {
            return this.TitleName0;
        }

        public string GetLine2()
        {
            return this.Line02;
        }

        public string Get_RDS_Text()
        {
            return this.RDS_Text0;
        }

        public string GetTrackName()
        {
            return this.TrackName0;
        }

        public string GetTrackArtist()
        {
            return this.TrackArtist0;
        }

        public string GetAlbumName()
        {
            return this.AlbumName0;
        }

        public string GetAlbumArtist()
        {
            return this.AlbumArtist0;
        }

        public string GetAlbumComposer()
        {
            return this.AlbumComposer0;
        }

        /// <summary>
        /// Unlike the const values above, these are static fields that are not readonly, so they
        /// can be reassigned while the program runs. The mask 0x1F covers the low five bits, and
        /// the position 0 means no shift. MS_Volume to MS_DevicePowerState reuse the values 1 to 4,
        /// which the state codes MS_STOP and MS_PLAY also use, so the number alone does not show
        /// which set is meant.
        /// </summary>
        public static int MS_MASK = 0x0000001F;
        public static int MS_POS = 0x00000000;
        public static int MS_FSTOP = 0x00000000;
        public static int MS_STOP = 0x00000001;
        public static int MS_PLAY = 0x00000002;
        public static int MS_PAUSE = 0x00000003;
        public static int MS_FFWD = 0x00000006;
        public static int MS_FRWD = 0x00000007;
        public static int MS_NONE = 0x0000000F;
        public static int MS_Volume = 0x00000001;
        public static int MS_Status = 0x00000002;
        public static int MS_DeviceStatus = 0x00000003;
        public static int MS_DevicePowerState = 0x00000004;
    }

    public class MedStatus : IDisposable
    {
        public bool busy = false;
        public byte status = 0;
        public byte MediaType = 0;
        public byte Repeat = 0;

        private bool disposed = false;

        /// <summary>
        /// Time seeking starts disabled; every field here keeps its initializer until code outside
        /// this class sets it.
        /// </summary>
        public bool TimeSeekIsEnable = false;
        public MedStatus()
        {}

        /// <summary>
        /// The finalizer runs the same guarded routine as Dispose, so the flag stays consistent
        /// whichever path runs first.
        /// </summary>
        ~MedStatus()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            // The disposed flag makes a second call do nothing, so repeated Dispose calls are
            // harmless.
            if (!disposed)
            {
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }
    }

    public class AudioStatus : IDisposable
    {
        public int BitRate = 0;
        public int AudioFormat = 0;
        public int PostProcess = 0;
        public int SampleRate = 0;

        private bool disposed = false;

        public AudioStatus()
        { }

        ~AudioStatus()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            if (!disposed)
            {
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }
    }

    public class DeviceStatus : IDisposable
    {
        /// <summary>
        /// These flags all start false, and their combination is not checked here; ON and STBY, for
        /// example, can both be true at once.
        /// </summary>
        public bool ON = false;
        public bool STBY = false;
        public bool OVERHEAT = false;
        public bool PROTECT = false;
        public bool MUTED = false;
        public bool SP_A = false;
        public bool SP_B = false;
        public bool SP_C = false;
        public bool SP_D = false;
        public int ACT_USB = 0;
        public bool SHOW_SP_A_SP_B = false;
        public bool SHOW_VOl = false;
        public bool MULTIZONE = false;
        public int ACT_ZONE = 0;
        public bool ShowZoneControl = false;
        public bool AppStandBy = false;
        public bool StartUp = false;
        /// <summary>
        /// The soft key functions start as the literal text "Nothing" rather than an empty string,
        /// so tests for an unassigned key must compare against that text.
        /// </summary>
        public string SoftKeyFunction1 = "Nothing";
        public string SoftKeyFunction2 = "Nothing";
        public string SoftKeyFunction3 = "Nothing";
        public string SoftKeyFunction4 = "Nothing";

        private bool disposed = false;


        public DeviceStatus()
        { }

        ~DeviceStatus()
        {
            this.Dispose();
        }


        public void Dispose()
        {
            if (!disposed)
            {
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }
    }

    public class TuningFrequency : IDisposable
    {
        public bool ABOVE = false;
        public bool MIDDLE = false;
        public bool BELOW = false;
        public bool ATTEN = false;
        public bool WIDE = false;
        public bool STEREO = false;
        /// <summary>
        /// Frequency has no initializer, so it stays null until it is assigned, and Dispose sets it
        /// back to null.
        /// </summary>
        public string Frequency;

        private bool disposed = false;


        public TuningFrequency()
        { }

        ~TuningFrequency()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // Clearing Frequency is the only cleanup in any of these Dispose methods; reading
                // it after disposal gives null.
                this.Frequency = null;
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }
    }

    public class VariousLineStat : IDisposable
    {
        /// <summary>
        /// Count and CurLine both start at 0, and nothing here ties CurLine to the range of Count.
        /// </summary>
        public int Count = 0;
        public int CurLine = 0;

        private bool disposed = false;


        public VariousLineStat()
        { }

        ~VariousLineStat()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            if (!disposed)
            {
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }
    }

    public class Volume : IDisposable
    {
        private bool disposed = false;

        /// <summary>
        /// The volume levels are bytes, so each holds 0 to 255; a larger value would need a cast by
        /// the caller and would wrap around.
        /// </summary>
        public byte MAX_LEVEL = 0;
        public byte VALUE_0 = 0;
        public byte LEVEL_ZONE_1 = 0;
        public byte LEVEL_ZONE_2 = 0;
        public byte LEVEL_ZONE_3 = 0;
        public byte LEVEL_ZONE_4 = 0;


        public Volume()
        { }

        ~Volume()
        {
            this.Dispose();
        }


        public void Dispose()
        {
            if (!disposed)
            {
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }
    }
}
