/*
 * A settable holder for one entry's name, URL and integer bitrate.
 */
using System.Xml.Serialization;

namespace TELLAVEL
{
    public class EntriesCodec
    {
        public string name { get; set; }
        public string URL { get; set; }
        public int bitrate { get; set; }
    }
}
