/*
 * Buffers log entries in memory and adds them to a text file at the root of external storage once
 * the buffer reaches WriteinFileLength characters. WriteLogFile collects entries, and WriteInFile
 * reads the whole file back into oldtext and rewrites it with the buffer appended. ClearFile
 * resets the file and the text fields together. Each method catches its own exceptions and reports
 * them through Linn.UserLog.WriteLine instead of throwing.
 */
using System;
using System.Linq;
using Android.OS;
using System.IO;
using Android.App;
using Android.Content;
using Android.Widget;

namespace TELLAVEL
{
    public class Logfile
    {
        public string path = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        /// <summary>
        /// Static, so every instance shares it, and each constructor call sets it again.
        /// </summary>
        public static string filePath = System.IO.Path.Combine();
        public string filePathSend = System.IO.Path.Combine();
        public static string filename = "LogFile1.txt";
        public string textLogFile;
        public string oldtext;
        public string filetext;
        public string fromfiletext;
        public StreamWriter sw;
        public StreamReader sr;
        public FileStream fileStr;
        /// <summary>
        /// Flush threshold in characters, counted on the buffered text including the separators.
        /// </summary>
        public int WriteinFileLength = 1024;
        private DirectoryInfo iDataPath;
        public Logfile()
        {
            // Resolves to LogFile1.txt directly under the external storage root.
            filePath = System.IO.Path.Combine(path, filename);
        }
        public void loadLogFile()
        {
            try
            {
                StreamReader sr = new System.IO.StreamReader(filePath);
                // Keeps the current file content so WriteInFile can rewrite the file with the new
                // text after it.
                oldtext = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception e)
            {
                Linn.UserLog.WriteLine("loadLogFile : " + e.ToString());
            }
        }
        public void WriteLogFile(string from, string message)
        {
            try
            {
                // Each entry is prefixed by \n\r, and from is joined to message with no separator.
                // On the first call textLogFile is null, which C# concatenation treats as empty.
                textLogFile = textLogFile + "\n\r" + from + message;
                // For example, with 1000 characters buffered, a 30-character entry makes 1032,
                // which is at least 1024, so the buffer is flushed and emptied.
                if (textLogFile.Length >= WriteinFileLength)
                {
                    WriteInFile();
                    // The buffer is emptied even if WriteInFile failed, because that method
                    // catches its own errors.
                    textLogFile = "";
                }
            }
            catch (Exception e)
            {
                Linn.UserLog.WriteLine("WriteLogFile : " + e.ToString());
            }
        }
        public void WriteInFile()
        {
            try
            {
                // The file is overwritten rather than appended to, so the old content is loaded
                // first. If loading fails, oldtext keeps its previous value.
                loadLogFile();
                filetext = oldtext + textLogFile;

                sw = new StreamWriter(filePath);
                sw.WriteLine(filetext);
                sw.AutoFlush = true;
                sw.Close();
            }
            catch (Exception e)
            {
                Linn.UserLog.WriteLine("WriteInFile : " + e.ToString());
            }
        }
        public void ReadFromFile()
        {
            try
            {
                StreamReader sr = new System.IO.StreamReader(filePath);
                fromfiletext = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception e)
            {
                Linn.UserLog.WriteLine("ReadFromFile : " + e.ToString());
            }
        }
        public void ClearFile()
        {
            try
            {
                loadLogFile();

                sw = new StreamWriter(filePath);
                // Leaves a single space in the file, and the fields below are set to match.
                sw.Write(" ");
                sw.AutoFlush = true;
                sw.Close();
                filetext = " ";
                oldtext = " ";
                textLogFile = " ";
            }
            catch (Exception e)
            {
                Linn.UserLog.WriteLine("ClearFile : " + e.ToString());
            }
        }
    }
}
