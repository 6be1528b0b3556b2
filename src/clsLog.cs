/*
 * Appends messages to a log file under the Log folder and echoes them to the console.
 */
using System;

namespace AlreZo
{
    class clsLog
    {
        static string LogPath { get { return clsSettings.Instance.Log; } }
        public static void WriteException(string LogMsg, string FileName = "")
        {
            try
            {
                // "HH" is the 24-hour clock, so 09:00 and 21:00 get folders of their own.
                string strDate = DateTime.Now.ToString("yyyyMMdd-HHmmss");
                // A folder and file are made for each second, so messages written in the same
                // second share one file.
                if (!System.IO.Directory.Exists(System.IO.Path.Combine(LogPath, strDate)))
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(LogPath, strDate));

                string strFilePath = System.IO.Path.Combine(LogPath, strDate, strDate + ".log");
                // A blank FileName writes only the Log line. A null one makes Trim throw; that and
                // any other failure are swallowed, so nothing is logged or printed.
                if (FileName.Trim() == "") { System.IO.File.AppendAllText(strFilePath, "\nLog:" + LogMsg); }
                else { System.IO.File.AppendAllText(strFilePath, "\nFileName:" + FileName + "\nLog:" + LogMsg); }
                Console.WriteLine("Log:" + LogMsg);
            }
            catch { }
        }
    }
}
