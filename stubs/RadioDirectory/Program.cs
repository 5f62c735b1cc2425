// Stand-in of the radio directories: the streaming directory's JSON API on RADIO_PORT and the vTuner XML
// directory on VTUNER_PORT, both on RADIO_ADDRESS.
using System;
using System.IO;
using System.Threading;

namespace RadioDirectory
{
    public static class Program
    {
        public static void Main()
        {
            string address = Setting("RADIO_ADDRESS", "127.0.0.1");
            int port = int.Parse(Setting("RADIO_PORT", "8480"));
            int vtunerPort = int.Parse(Setting("VTUNER_PORT", "8481"));
            AirableDirectory.Start(address, port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.json"));
            VTunerDirectory.Start(address, vtunerPort);
            Console.WriteLine("radio directory on " + address + ":" + port + ", vTuner directory on port " + vtunerPort);
            Thread.Sleep(Timeout.Infinite);
        }

        static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
