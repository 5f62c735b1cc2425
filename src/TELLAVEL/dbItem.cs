/*
 * Row model for one list entry. The constructor copies a name, artist text, art URL, flags, album,
 * duration and list position, and turns an integer format code into a display label through
 * ConvMimeType.
 */
using Android.Graphics.Drawables;

namespace TELLAVEL
{
    public class dbItem
    {
        public dbItem(int index, string name, string interpret, string AlbumArtURL, bool music, bool folder, string album, int mime ,string duration)
        {
            this.Name = name;
            this.Interpret = interpret;
            this.folder = folder;
            this.music = music;
            this.album = album;
            this.Mime = ConvMimeType(mime);
            this.positionItem = index;
            this.Duration = duration;
            this.AlbumArtURL = AlbumArtURL;

        }
        public string Name
        {
            get;
            set;
        }

        public string Interpret
        {
            get;
            set;
        }

        public bool music
        {
            get;
            set;
        }

        public bool folder
        {
            get;
            set;
        }

        /// <summary>
        /// loading, IsPlaying and Image are not set by the constructor, so they start as false,
        /// false and null.
        /// </summary>
        public bool loading
        {
            get;
            set;
        }

        public bool IsPlaying
        {
            get;
            set;
        }


        public string AlbumArtURL
        {
            get;
            set;
        }

        public Drawable Image
        {
            get;
            set;
        }
        public int positionItem
        {
            get;
            set;
        }
        public string album;
        public string Duration
        {
            get;set; 
        }

        public string Mime
        {
            get;
            set;
        }

        /// <summary>
        /// Maps a format code to a label. Codes 30 and 95 both give "AIFF", and codes not listed
        /// give "unknown", such as 50 or 58 from mediaItem.MimeType. For example, a constructor
        /// argument mime of 86 becomes Mime "FLAC".
        /// </summary>
        public string ConvMimeType(int mime_code)
        {
            switch (mime_code)
            {
                case 30:
                    return "AIFF";
                case 49:
                    return "MP3";
                case 52:
                    return "WAV";
                case 62:
                    return "WMA";
                case 72:
                    return "LPCM L16";
                case 73:
                    return "LPCM L8";
                case 83:
                    return "AAC";
                case 84:
                    return "MP4/M4A/AAC";
                case 85:
                    return "OGG";
                case 86:
                    return "FLAC";
                case 95:
                    return "AIFF";
                case 96:
                    return "M4A/ALAC";
                case 97:
                    return "LPCM L24";

                default:
                    return "unknown";
            }
        }
    }
}
