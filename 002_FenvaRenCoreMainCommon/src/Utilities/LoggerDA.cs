/*
 * Appends time-stamped lines to a log file in the user's roaming application data folder. Before
 * each write, a file over 2 MB is emptied. Any failure is swallowed, so logging never throws to
 * the caller.
 */
using System;
using System.IO;

namespace FenvaRen.Core.MainCommon.Utilities
{
    public class LoggerDA
    {
        
        private const String _LOG_FILE_NAME = "Log-ePubReader.log";


        private static void LogMessage(string logFileName, string message)
        {
            StreamWriter sw = null;
            try
            {
                // The file sits in an ePubReader subfolder of ApplicationData. If that folder does
                // not exist, the StreamWriter throws and the catch drops the message.
                String filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ePubReader\" + logFileName;
                if (File.Exists(filePath))
                {
                    FileInfo f = new FileInfo(filePath);
                    // If file size is bigger than 2 MB, then clean it
                    if (Decimal.Divide(f.Length, 1024 * 1024) > 2)
                    {
                        File.WriteAllText(filePath, String.Empty);
                    }
                }
                // The true argument opens the file for append, so each call adds to it instead of
                // replacing it.
                sw = new StreamWriter(filePath, true);
                sw.WriteLine(DateTime.Now + ":  " + message + Environment.NewLine);

            }
            catch (Exception ex)
            { }
            finally
            {
                // The writer is only non-null if the file opened, so a failure to open skips the
                // flush and close.
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                }

            }
        }

        /// <summary>
        /// The public entry point; it always writes to the single fixed log file name.
        /// </summary>
        public static void LogMessage(string logMessage)
        {

            LogMessage(_LOG_FILE_NAME, logMessage);
        }
        

    }
}
