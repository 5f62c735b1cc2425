/*
 * VTunerItem holds an entry's text fields as settable properties: names, URLs, logos, paging
 * values and add/delete action links. It has two format helpers. GetMimeType guesses a format tag
 * by searching a URL for substrings, and MimeType turns the tag stored in MIME into a byte code.
 * GetMimeType does not write MIME, so a caller wanting a code from a URL must assign the tag
 * first. VTunerDisplayItem carries only a name, a format and a type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Android.OS;
using System.Collections;
using System.Linq;




namespace TELLAVEL
{
    /// <summary>
    /// Every property is a public auto-property with no validation. Values that look numeric, such
    /// as ItemsCount and Duration, are still kept as strings.
    /// </summary>
    public class VTunerItem
    {
        public string Name { get; set; }
        public string Album { get; set; }
        public string AlbumURL { get; set; }
        public string Interpret { get; set; }
        public string InterpretURL { get; set; }
        public string Description { get; set; }
        public string ItemsCount { get; set; }
        public string URL { get; set; }
        public string BURL { get; set; }
        public string SURL { get; set; }
        public string StationFormat { get; set; }
        public string Logo { get; set; }
        public string BigLogo { get; set; }
        public string ItemType { get; set; }
        public string MIME { get; set; }
        public string Bookmark { get; set; }
        public string StationDesc { get; set; }
        public string Slogan { get; set; }
        public string Released { get; set; }
        public string Duration { get; set; }
        public bool completed { get; set; }
        public bool IsPlaying { get; set; } = false;
        public bool IsSelected { get; set; } = false;
        public int Number { get; set; }
        public int position { get; set; } = 0;
        public string itemInfo { get; set; }
        public string ItemTrackID { get; set; }

        public string ItemID { get; set; }
        public string NextPageUrl { get; set; }

        public string PageURL { get; set; }

        public int CurrentPage { get; set; }

        public int MaxPage { get; set; }

        public int TrackPosition { get; set; }

        public int TotalTracks { get; set; }

        public string FinishUrl { get; set; }

        public string CancelUrl { get; set; }

        public string ItemIDType { get; set; }

        public string ActionAddString { get; set; }

        public string ActionAddURL { get; set; }

        public string ActionDelString { get; set; }

        public string ActionDelURL { get; set; }

        public string ActionPLAddString { get; set; }

        public string ActionPLAddURL { get; set; }

        public string ActionPLDelString { get; set; }

        public string ActionPLDelURL { get; set; }

        public string ItemHash { get; set; }

        public string EventStart { get; set; }

        public string EventStop { get; set; }

        public string StationBandWidth { get; set; }

        /// <summary>
        /// It has no initializer, so it is null until a caller assigns a list.
        /// </summary>
        public SortedList<int, EntriesCodec> RancList { get; set; } 

        public VTunerItem()
        {
        }

        /// <summary>
        /// Only URL and Name are set here. Other strings stay null, the flags false and the numbers
        /// 0.
        /// </summary>
        public VTunerItem(string url, string name)
        {
            URL = url;
            Name = name;
        }

        /// <summary>
        /// The match ignores case, so "mp3" and "MP3" both give 49. A null MIME becomes "nix",
        /// which matches no case and gives 48. The same happens to any unlisted tag, including
        /// GetMimeType's "AIF" and its single-space unknown value. AAC, 3GP, MP4, M4A and M4B all
        /// share 83.
        /// </summary>
        public byte MimeType()
        {
            switch ((MIME ?? "nix").ToUpper())
            {
                case "MP3":
                    return 49; // Audio stream
                case "M3U":
                    return 50; // Playlist
                case "PLS":
                    return 51; // Playlist
                case "WAV":
                    return 52; // Audiofile
                case "LPCM":
                    return 58;
                case "WMA":
                    return 62; // Audiofile
                case "WAX":
                    return 79; // Audiofile
                case "WMV":
                    return 64; // Videofile
                case "WVX":
                    return 65; // Videofile
                case "VMX":
                    return 67; // Videofile
                case "WMZ":
                    return 68; // Videofile
                case "WMD":
                    return 69; // Videofile
                case "AAC":
                    return 83; // Audiofile
                case "3GP":
                    return 83; // Audiofile
                case "MP4":
                    return 83; // Audiofile
                case "M4A":
                    return 83; // Audiofile
                case "M4B":
                    return 83; // Audiofile
                case "OGG":
                    return 85; // Audiofile
                case "FLAC":
                    return 86; // Audiofile
                default:
                    return 48; // unknow stream
            }
        }

        /// <summary>
        /// Reads only its url argument, which hides the URL property, and leaves MIME unchanged.
        /// Tags are searched in order and the first substring hit wins, so "radio.mp3.pls" returns
        /// "MP3". A host or path containing a tag also matches, even when the file type differs.
        /// Null and unmatched input return a single space, not an empty string.
        /// </summary>
        public string GetMimeType(string URL)
        {
            if (URL != null)
            {
                string upperURL = URL.ToUpper();

                if (upperURL.Contains("MP3")) // Audio stream
                    return "MP3";
                if (upperURL.Contains("M3U")) // Playlist
                    return "M3U";
                if (upperURL.Contains("PLS")) // Playlist
                    return "PLS";
                if (upperURL.Contains("WAV")) // Audiofile
                    return "WAV";
                if (upperURL.Contains("LPCM"))
                    return "LPCM";
                if (upperURL.Contains("WMA")) // Audiofile
                    return "WMA";
                if (upperURL.Contains("WAX")) // Audiofile
                    return "WAX";
                if (upperURL.Contains("WMV")) // Videofile
                    return "WMV";
                if (upperURL.Contains("WVX")) // Videofile
                    return "WVX";
                if (upperURL.Contains("VMX")) // Videofile
                    return "VMX";
                if (upperURL.Contains("WMZ")) // Videofile
                    return "WMZ";
                if (upperURL.Contains("WMD")) // Videofile
                    return "WMD";
                if (upperURL.Contains("AAC")) // Audiofile
                    return "AAC";
                if (upperURL.Contains("3GP")) // Audiofile
                    return "3GP";
                if (upperURL.Contains("MP4")) // Audiofile
                    return "MP4";
                if (upperURL.Contains("M4A")) // Audiofile
                    return "M4A";
                if (upperURL.Contains("M4B")) // Audiofile
                    return "M4B";
                if (upperURL.Contains("OGG")) // Audiofile
                    return "OGG";
                if (upperURL.Contains("FLAC")) // Audiofile
                    return "FLAC";
                // MimeType has no case for this tag, so it maps to the default code.
                if (upperURL.Contains("AIF")) // Audiofile
                    return "AIF";

                return " "; // unknown stream
            }
            else
            {
                return " ";
            }

        }

    }

    /// <summary>
    /// Holds just the three values shown for an entry. Nothing links it to a VTunerItem, so callers
    /// copy the values across, and the parameterless constructor leaves all three null.
    /// </summary>
    public class VTunerDisplayItem
    {
        public string Name { get; set; }
        public string StationFormat { get; set; }
        public string ItemType { get; set; }

        public VTunerDisplayItem()
        {
        }
        public VTunerDisplayItem(string name, string format, string type)
        {
            Name = name;
            StationFormat = format;
            ItemType = type;
        }

    }



}
