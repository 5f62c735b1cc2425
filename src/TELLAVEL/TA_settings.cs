/*
 * Saves renderer and playback options to a plain text file named ta_settings.cfg in the
 * MyDocuments folder, one value per line. saveSettings writes fourteen lines in a fixed order, and
 * loadSettings reads them back by position in that same order. Adding or moving a field therefore
 * means changing both methods together. When no file exists, the fields keep their initializer
 * defaults.
 */
using System;
using System.IO;

namespace TELLAVEL
{
    public class TA_settings
    {
        public string RendererName;
        public int RendererPort;
        public string RendererIP;
        public string RendererModel;
        public string RendererUdn;
        public string RendererLocation;
        public string LastExternSource;
        public string LastPlayList;
        /// <summary>
        /// saveSettings clears this after a write; nothing in this class sets it to true.
        /// </summary>
        public  bool NotSaved;
        public bool LogFile;
        public bool PowerPlant;
        public bool ExceptionSetLogFile;
        public bool CoverArt = true;
        public bool CheckPowerPlant = true;
        /// <summary>
        /// Stored as a plain integer on the eleventh line of the file. The default of 3 is kept
        /// when no settings file exists.
        /// </summary>
        public int MusicServiceHighQuali = 3;
        public TA_settings()
        {
            
        }
        public void loadSettings()
        {
            string filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder
                .MyDocuments),
            "ta_settings.cfg");
            // If the file is missing, nothing is read and every field keeps its current value.
            if (System.IO.File.Exists(filePath))
            {
                StreamReader sr = new System.IO.StreamReader(filePath);
                try
                {
                    if (System.IO.File.Exists(filePath))
                    {
                        RendererName = sr.ReadLine();
                        // int.Parse throws on a non-numeric or missing line. The catch below then
                        // ends the load, so fields read before that point are updated and later
                        // ones stay unchanged.
                        RendererPort = int.Parse(sr.ReadLine());
                        RendererIP = sr.ReadLine();

                        // saveSettings writes bools with WriteLine(bool), which gives True or
                        // False, and uppercasing makes the match case-insensitive. Any other text,
                        // such as an empty line, reads as false. A missing line returns null,
                        // throws on ToUpper and ends the load in the catch.
                        if (sr.ReadLine().ToUpper()=="TRUE")
                        {
                            CoverArt = true;
                        }
                        else
                        {
                            CoverArt = false;
                        }
                        if (sr.ReadLine().ToUpper() == "TRUE")
                        {
                            LogFile = true;
                        }
                        else
                        {
                            LogFile = false;
                        }

                        LastExternSource = sr.ReadLine();
                        LastPlayList = sr.ReadLine();
                        if (sr.ReadLine().ToUpper() == "TRUE")
                        {
                            ExceptionSetLogFile = true;
                        }
                        else
                        {
                            ExceptionSetLogFile = false;
                        }
                        if (sr.ReadLine().ToUpper() == "TRUE")
                        {
                            PowerPlant = true;
                        }
                        else
                        {
                            PowerPlant = false;
                        }
                        if (sr.ReadLine().ToUpper() == "TRUE")
                        {
                            CheckPowerPlant = true;
                        }
                        else
                        {
                            CheckPowerPlant = false;
                        }
                        // Parsed the same way as the port, so a non-numeric line here stops the
                        // load before the last three string fields are read.
                        MusicServiceHighQuali = int.Parse(sr.ReadLine());

                        RendererModel = sr.ReadLine();
                        RendererUdn = sr.ReadLine();
                        RendererLocation = sr.ReadLine();

                        sr.Close();
                    }
                }
                catch(Exception e)
                {
                    // Closes the reader on failure, because the normal Close call is skipped when
                    // an exception is thrown mid-read.
                    if (sr != null) sr.Close();
                    Linn.UserLog.WriteLine("load Settings ex :  " + e.ToString());

                }
                    
            
            
            }
        }
        public void saveSettings()
        {
            {
                string filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                    "ta_settings.cfg");
                // File.Create creates or truncates the file, so each save replaces the whole
                // content.
                using (var sw = new System.IO.StreamWriter(System.IO.File.Create(filePath)))
                {
                    sw.WriteLine(RendererName);
                    sw.WriteLine(RendererPort.ToString());
                    sw.WriteLine(RendererIP);
                    // Bools are written as True or False, which the uppercase TRUE test in
                    // loadSettings reads back.
                    sw.WriteLine(CoverArt);
                    sw.WriteLine(LogFile);
                    sw.WriteLine(LastExternSource);
                    sw.WriteLine(LastPlayList);
                    sw.WriteLine(ExceptionSetLogFile);
                    sw.WriteLine(PowerPlant);
                    sw.WriteLine(CheckPowerPlant);
                    sw.WriteLine(MusicServiceHighQuali);
                    sw.WriteLine(RendererModel);
                    sw.WriteLine(RendererUdn);
                    sw.WriteLine(RendererLocation);
                    sw.Flush();
                    sw.Close();
                    // Reached only if every write succeeded. Exceptions from this method are not
                    // caught here and go to the caller.
                    NotSaved = false;
                }
            }
        }
    }
}
