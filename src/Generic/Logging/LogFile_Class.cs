/*
 * Appends one line, stamped with the local time, to the named text file per call; any exception is
 * caught and ignored, so a failed write is silently dropped.
 */
using System;

namespace Generic
{
    class LogFile_Class
    {
        public void Logfile(string strLogFileName, string strMessage)
        {
            try
            {
                // Passing true opens the file for appending and creates it if missing, so earlier
                // entries are kept.
                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(strLogFileName, true);
                streamWriter.WriteLine(System.DateTime.Now + " - " + strMessage);
                streamWriter.Close();
                streamWriter.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}
