using System;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Globalization;

namespace Generic
{
    class ShellProcess_Class
    {
        // Define static variables of the class
        private static string strStandardOut = "";
        private static string strStandardError = "";
        private static bool boolFinished = false;

        public bool ShellProcess(string strProgram, string strArguments, int intTimeout, bool boolTerminate, bool boolDebug, bool boolCapture, string strLogFileName, string strIndent, ref string strCommandStandardOut, ref string strCommandStandardError, ProcessPriorityClass procPriority)
        {
            Process objProcess = new Process();
            LogFile_Class objLog = new LogFile_Class();
            int intTimeRunning = 0;
            Encoding enc = Encoding.GetEncoding(CultureInfo.CurrentUICulture.TextInfo.OEMCodePage);

            // ******************************************************************************
            // Initialize the shared variables
            // ******************************************************************************
            boolFinished = false;
            strStandardOut = "";
            strStandardError = "";

		    // ******************************************************************************
		    // Setup the process
		    // ******************************************************************************
            try
            {
                objProcess.StartInfo.UseShellExecute = false;
                objProcess.StartInfo.RedirectStandardOutput = true;
                objProcess.StartInfo.RedirectStandardInput = true;
                objProcess.StartInfo.RedirectStandardError = true;
                objProcess.StartInfo.StandardErrorEncoding = enc;
                objProcess.StartInfo.StandardOutputEncoding = enc;

                objProcess.StartInfo.CreateNoWindow = true;
                objProcess.StartInfo.FileName = strProgram;
                objProcess.StartInfo.Arguments = strArguments;
                objProcess.EnableRaisingEvents = true;
                if (boolCapture)
                {
                    objProcess.ErrorDataReceived += objProcess_StandardErrorData_Received;
                    objProcess.OutputDataReceived += objProcess_StandardOutData_Received;
                }
                objProcess.Exited += objProcess_Exited;

                // ******************************************************************************
                // Starting the process
                // ******************************************************************************
                if (boolDebug)
                {
                    objLog.Logfile(strLogFileName, strIndent + "......Starting process: " + strProgram);
                }
                objProcess.Start();
                objProcess.BeginErrorReadLine();
                objProcess.BeginOutputReadLine();

                // ******************************************************************************
                // Wait for process to complete
                // ******************************************************************************
                if (intTimeout > 0)
                {
                    if (boolDebug)
                    {
                        objLog.Logfile(strLogFileName, strIndent + ".........Waiting for the process to finish or timeout of: " + intTimeout);
                    }
                    while (!boolFinished)
                    {
                        Thread.Sleep(100);
                        intTimeRunning++;

                        if (intTimeRunning >= (intTimeout * 10))
                        {
                            if (boolTerminate)
                            {
                                if (boolDebug)
                                {
                                    objLog.Logfile(strLogFileName, strIndent + "......Process has not completed in the specified time period. Killing process");
                                }
                                objProcess.Kill();
                                objProcess.Close();
                                objProcess.Dispose();
                                objProcess = null;
                                return false;
                            }
                            else
                            {
                                if (boolDebug)
                                {
                                    objLog.Logfile(strLogFileName, strIndent + "......Process has not completed in the specified time period. Continuing without killing");
                                }
                                boolFinished = true;
                            }
                            break;
                        }
                    }
                }
                if (objProcess.HasExited)
                {
                    objProcess.WaitForExit();
                }
                objProcess.Close();
                objProcess.Dispose();
                objProcess = null;

                // ******************************************************************************
                // Send the resulting captured data back to the calling procedure
                // ******************************************************************************
                if (boolCapture)
                {
                    strCommandStandardOut = strStandardOut;
                    strCommandStandardError = strStandardError;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static void objProcess_Exited(object sender, EventArgs e)
        {
            boolFinished = true;
        }

        private static void objProcess_StandardOutData_Received(object sender, DataReceivedEventArgs e)
        {
            strStandardOut = strStandardOut + e.Data + Environment.NewLine;
        }

        private static void objProcess_StandardErrorData_Received(object sender, DataReceivedEventArgs e)
        {
            strStandardError = strStandardError + e.Data + Environment.NewLine;
        }
    }
}
