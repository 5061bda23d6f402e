/*
 * Builds a grid thumbnail image for a video file, or for every video in a folder tree, by running
 * ffmpeg.exe and tiling the frames it extracts. Main merges settings from HKCU\Software\IXNETRO
 * with command-line options, validates them, and hands control to ProcessMovie for one file or to
 * Batch for a directory. ProcessMovie gets the movie's resolution and length from
 * MovieDetails_FFMpeg and works out the tile geometry and the time between frames. It then calls
 * GenerateFrameGrab once per tile, which has ffmpeg write a frame image into a temp folder, draws
 * each frame onto a black canvas, and saves the canvas beside the movie or in the output folder.
 * Settings travel as method parameters; the only shared state is the logger and the folder that
 * holds ffmpeg.exe.
 */
using System;
using System.Text;

using Microsoft.Win32;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;

namespace Generic
{
    /// <summary>
    /// All logic lives in static members. Apart from the two static fields, every setting is passed
    /// from Main through Batch and ProcessMovie into GenerateFrameGrab, so a new option has to be
    /// added to each of those parameter lists and to every call.
    /// </summary>
    class Program
    {
        /// <summary>
        /// One shared logger used by every method. Each call passes the log path chosen in Main,
        /// and every call sits behind a logging flag, so nothing is written unless logging was
        /// enabled.
        /// </summary>
        static LogFile_Class myLogFile = new LogFile_Class();
        /// <summary>
        /// Folder expected to hold ffmpeg.exe and the optional ixnetro.debug marker. It is set at
        /// the start of Main and read directly by GenerateFrameGrab, so it must be assigned before
        /// any frame grab runs. File names are appended without a separator, so the value has to
        /// end with one.
        /// </summary>
        private static string strCurrentLocation = "";

        /// <summary>
        /// The order of steps matters. Registry values are read first and command-line options then
        /// overwrite them, except the registry begin/end overrides, which are applied after parsing
        /// and win. Main exits with code 0 after showing help and with 1 on any validation failure.
        /// Failures for individual movies are only logged and do not change the exit code.
        /// </summary>
        static void Main(string[] args)
        {
            int intLoop = 0;
            // Rows and columns default to 1, which gives a single-frame thumbnail when -r and -c
            // are absent. Both must end up between 1 and 8 or Main exits.
            int intColumns = 1;
            int intRows = 1;
            int intBegin = 0;
            int intEnd = 0;
            // 0 means the thumbnail takes the source video's width. -1 means the exact width of
            // all tiles at source width plus borders. Any other value is the thumbnail width in
            // pixels.
            int intThumbWidth = 0;
            int intRegistryOverrideBegin = 0;
            int intRegistryOverrideEnd = 0;
            int intInternalBorder = 0;
            int intExternalBorder = 0;
            int intMaxThumbWidth = 0;

            bool boolKeepTileAR = false;
            bool boolHelp = false;
            bool boolDisableBlankFrameDetection = false;
            bool boolLogging = false;
            bool boolLeaveFiles = false;

            string strFilenamePath = "";
            string strOutputPath = "";
            // Appended to the movie's base name to form the thumbnail file name. It also takes
            // part in the "thumbnail already exists" checks that make ProcessMovie skip a movie.
            string strSuffix = "_s.jpg";
            string strLogFileName = "";
            string strCommandline = "";

            // -1 is kept as a marker meaning "save without a JPEG quality parameter". Any other
            // value outside 1..100 is reset to 100 below.
            long longJPEGQuality = 100;

            ProcessPriorityClass procPriority = new ProcessPriorityClass();

            //--------------------------------------------------------------------
            // Get the process priority
            procPriority = GetProcessPriority();
            // The registry priority is applied to this process as well. The same value is later
            // passed to every ffmpeg run through ShellProcess.
            Process.GetCurrentProcess().PriorityClass = procPriority;
            //--------------------------------------------------------------------

            if (InIDE())
            {
                // With a debugger attached, a fixed folder replaces the executable's folder, so
                // ffmpeg.exe and the debug marker must be placed there when debugging.
                strCurrentLocation = "c:\\temp\\thumb nailer\\";
            }
            else
            {
                strCurrentLocation = AppDomain.CurrentDomain.BaseDirectory;
            }

            //--------------------------------------------------------------------
            // Check if the logging/debug file has been created in the program
            // directory first, if so, then turn on logging
            if (RegistryDebugFlag() | System.IO.File.Exists(strCurrentLocation + "ixnetro.debug"))
            {
                // The single | evaluates both the registry flag and the file check, and either one
                // turns logging on. -debug on the command line can also switch it on later, but
                // nothing switches it off.
                boolLogging = true;
            }

            // The log goes into a shared Logs folder under ALLUSERSPROFILE when that folder
            // already exists; otherwise it is written beside the executable. The folder is only
            // tested, never created.
            if (System.IO.Directory.Exists(Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + Path.DirectorySeparatorChar + "Team Mediaportal" + Path.DirectorySeparatorChar + "Mediaportal" + Path.DirectorySeparatorChar + "Logs"))
            {
                strLogFileName = Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + Path.DirectorySeparatorChar + "Team Mediaportal" + Path.DirectorySeparatorChar + "Mediaportal" + Path.DirectorySeparatorChar + "Logs" + Path.DirectorySeparatorChar + "ixnetro_replacement.log";
            }
            else
            {
                strLogFileName = strCurrentLocation + "ixnetro_replacement.log";
            }
            //--------------------------------------------------------------------

            //--------------------------------------------------------------------
            // Get some settings from the registry first
            intThumbWidth = RegistryGetThumbnailWidth();

            // These registry flags only set initial values. -keeptilear can switch tile aspect
            // mode on but never off, and the other two flags have no command-line equivalent.
            boolKeepTileAR = RegistryKeepTileAR();
            boolDisableBlankFrameDetection = RegistryDisableBlankFrameDetection();
            boolLeaveFiles = RegistryLeaveFiles();

            // An unreadable or missing quality comes back as 0. The range check below turns that
            // into 100.
            longJPEGQuality = RegistryGetJPEGQuality();

            // 0 means no maximum. A positive value clamps the final thumbnail width in
            // ProcessMovie after the 0 and -1 width rules have been resolved.
            intMaxThumbWidth = RegistryGetMaxThumbnailWidth();

            // check the JPEG value is valid
            if (((longJPEGQuality < 1) | (longJPEGQuality > 100)) & longJPEGQuality != -1)
            {
                // For example, 0 or 150 becomes 100, while -1 passes through untouched and later
                // selects the plain Save overload.
                longJPEGQuality = 100;
            }

            // Check the internal border value is valid
            intInternalBorder = RegistryGetInternalBorder();
            // Borders outside 0..30 pixels fall back to no border rather than being clamped, so 40
            // becomes 0, not 30.
            if ((intInternalBorder < 0) | (intInternalBorder > 30))
            {
                intInternalBorder = 0;
            }

            intExternalBorder = RegistryGetExternalBorder();
            // The external border follows the same rule: a value outside 0..30 becomes 0.
            if ((intExternalBorder < 0) | (intExternalBorder > 30))
            {
                intExternalBorder = 0;
            }
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Get the commandline parameters
            for (intLoop = 0; intLoop < args.Length; intLoop++)
            {
                // Each argument is tested against every option independently. Options that take a
                // value read the following argument without skipping it. The movie path is taken
                // from the last argument later, so options must come before it.
                if ((args[intLoop] == "-h") | (args[intLoop] == "-help") | (args[intLoop] == "--h") | (args[intLoop] == "/?"))
                {
                    boolHelp = true;
                }

                if ((args[intLoop] == "-c") & (intLoop + 1 < args.Length))
                {
                    // Convert.ToInt32 throws on non-numeric text, and nothing in Main catches that
                    // exception.
                    intColumns = Convert.ToInt32(args[intLoop + 1]);
                }

                if ((args[intLoop] == "-r") & (intLoop + 1 < args.Length))
                {
                    intRows = Convert.ToInt32(args[intLoop + 1]);
                }

                if ((args[intLoop] == "-B") & (intLoop + 1 < args.Length))
                {
                    intBegin = Convert.ToInt32(args[intLoop + 1]);
                }

                if ((args[intLoop] == "-w") & (intLoop + 1 < args.Length))
                {
                    // -w 0 is ignored, so the registry width (or 0) stays in effect. -w -1 is
                    // accepted and selects the computed full width.
                    if (Convert.ToInt32(args[intLoop + 1]) != 0)
                    {
                        intThumbWidth = Convert.ToInt32(args[intLoop + 1]);
                    }
                }

                if ((args[intLoop] == "-E") & (intLoop + 1 < args.Length))
                {
                    intEnd = Convert.ToInt32(args[intLoop + 1]);
                }

                if ((args[intLoop] == "-O") & (intLoop + 1 < args.Length))
                {
                    // -O becomes the destination for every thumbnail, including every movie found
                    // in batch mode. It also disables the checks against the shared thumbnail
                    // folders in ProcessMovie.
                    strOutputPath = args[intLoop + 1];
                }

                if ((args[intLoop] == "-o") & (intLoop + 1 < args.Length))
                {
                    // The suffix includes the file extension. The thumbnail is saved under this
                    // name whichever Save path is used.
                    strSuffix = args[intLoop + 1];
                }

                if (args[intLoop] == "-keeptilear")
                {
                    boolKeepTileAR = true;
                }

                if (args[intLoop] == "-debug")
                {
                    boolLogging = true;
                }

                // Rebuilt only for the log line below, with a space before each argument.
                strCommandline = strCommandline + " " + args[intLoop];
            }
            //--------------------------------------------------------------------

            if (boolLogging)
            {
                myLogFile.Logfile(strLogFileName, "######################### Starting IXNETRO Replacement (" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version + ") - By CydaNo ###########################");
            }

            //--------------------------------------------------------------------
            // If help is requested, display the help and exit
            if (boolHelp)
            {
                // Help is handled before the argument-count, ffmpeg and temp-folder checks, so it
                // works even without ffmpeg.exe.
                DisplayHelp();
                if (boolLogging)
                {
                    myLogFile.Logfile(strLogFileName, "...Displaying help information to the commandline");
                    myLogFile.Logfile(strLogFileName, "################################### Finished IXNETRO Replacement #####################################");
                }
                Environment.Exit(0);

            }
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Check a file has been specified
            try
            {
                // Fewer than three arguments is refused outright. A bare path with no options
                // exits with code 1 even though every option has a default.
                if (args.Length < 3)
                {
                    if (boolLogging)
                    {
                        myLogFile.Logfile(strLogFileName, "...ERROR - Invalid commandline!!");
                        myLogFile.Logfile(strLogFileName, "...Try running IXNETRO with \"-help\" for more information");
                        myLogFile.Logfile(strLogFileName, "################################### Finished IXNETRO Replacement #####################################");
                    }
                    Environment.Exit(1);
                }
            }
            catch (Exception)
            {
                if (boolLogging)
                {
                    myLogFile.Logfile(strLogFileName, "...ERROR - Invalid commandline!!");
                    myLogFile.Logfile(strLogFileName, "...Try running IXNETRO with \"-help\" for more information");
                    myLogFile.Logfile(strLogFileName, "################################### Finished IXNETRO Replacement #####################################");
                }
                Environment.Exit(1);
            }
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Check that ffmpeg.exe is in the current directory
            if (!(File.Exists(strCurrentLocation + "ffmpeg.exe")))
            {
                // ffmpeg.exe must sit in strCurrentLocation. Without it nothing can be probed or
                // grabbed, so Main stops here with code 1.
                if (boolLogging)
                {
                    myLogFile.Logfile(strLogFileName, "...ERROR - Failed to find ffmpeg.exe in the current directory!!");
                    myLogFile.Logfile(strLogFileName, "################################### Finished IXNETRO Replacement #####################################");
                }
                Environment.Exit(1);
            }
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Check that the temporary directory exists and if not create it
            System.IO.Directory.CreateDirectory(Environment.GetEnvironmentVariable("temp") + Path.DirectorySeparatorChar + "ixnetro_replacement");
            // CreateDirectory leaves an existing folder alone. The Exists check confirms the
            // folder before any frame image is written into it.
            if (!(System.IO.Directory.Exists(Environment.GetEnvironmentVariable("temp") + Path.DirectorySeparatorChar + "ixnetro_replacement")))
            {
                if (boolLogging)
                {
                    myLogFile.Logfile(strLogFileName, "...ERROR - Failed to find the temporary directory: " + Environment.GetEnvironmentVariable("temp") + Path.DirectorySeparatorChar + "ixnetro_replacement");
                    myLogFile.Logfile(strLogFileName, "################################### Finished IXNETRO Replacement #####################################");
                }
                Environment.Exit(1);
            }
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Fix the filename/path
            strFilenamePath = args[args.Length - 1].Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar); // Make sure correct slashes are being used
            // Quotes are removed anywhere in the string, not just at the ends. For example,
            // "C:/Videos/show.ts" with surrounding quotes becomes C:\Videos\show.ts on Windows.
            strFilenamePath = strFilenamePath.Replace("\"", "");    // remove any quotes around the path
            //--------------------------------------------------------------------

            // Check if the skip positions have been overridden by a registry setting
            intRegistryOverrideBegin = RegistryGetOverrideBegin();
            // Applied after parsing, so a positive registry value replaces -B or -E. 0 or an
            // unreadable value keeps the command-line value.
            if (intRegistryOverrideBegin > 0)
            {
                intBegin = intRegistryOverrideBegin;
            }

            intRegistryOverrideEnd = RegistryGetOverrideEnd();
            if (intRegistryOverrideEnd > 0)
            {
                intEnd = intRegistryOverrideEnd;
            }

            if (boolLogging)
            {
                myLogFile.Logfile(strLogFileName, "Commandline arguments: " + strCommandline);
                myLogFile.Logfile(strLogFileName, "Number of rows: " + intRows);
                myLogFile.Logfile(strLogFileName, "Number of columns: " + intColumns);

                // Only the log text changes here. The -1 and 0 width markers are resolved per
                // movie in ProcessMovie.
                switch (intThumbWidth)
                {
                    case -1:
                        myLogFile.Logfile(strLogFileName, "Thumbnail width: (Width of all source videos + borders)");
                        break;

                    case 0:
                        myLogFile.Logfile(strLogFileName, "Thumbnail width: (Same as source)");
                        break;

                    default:
                        myLogFile.Logfile(strLogFileName, "Thumbnail width: " + Convert.ToString(intThumbWidth)); 
                        break;
                }

                // Check if the skip position has been overridden by a registry setting
                if (intRegistryOverrideBegin > 0)
                {
                    myLogFile.Logfile(strLogFileName, "Skip beginning position (specified in the registry): " + intBegin);
                }
                else
                {
                    myLogFile.Logfile(strLogFileName, "Skip beginning position: " + intBegin);
                }

                // Check if the skip position has been overridden by a registry setting
                if (intRegistryOverrideEnd > 0)
                {
                    myLogFile.Logfile(strLogFileName, "Skip end position (specified in the registry): " + intEnd);
                }
                else
                {
                    myLogFile.Logfile(strLogFileName, "Skip end position: " + intEnd);
                }

                myLogFile.Logfile(strLogFileName, "Output Suffix: " + strSuffix);
                myLogFile.Logfile(strLogFileName, "Output directory: " + ((string.IsNullOrEmpty(strOutputPath)) ? "(Same as source)" : strOutputPath));
                myLogFile.Logfile(strLogFileName, "Source file/directory: " + strFilenamePath);
                myLogFile.Logfile(strLogFileName, "Aspect ratio mode: " + ((boolKeepTileAR) ? "Tile" : "Thumb"));
                myLogFile.Logfile(strLogFileName, "JPEG Quality: " + ((longJPEGQuality == -1) ? "Turned off" : Convert.ToString(longJPEGQuality)));
                myLogFile.Logfile(strLogFileName, "Internal border size: " + intInternalBorder);
                myLogFile.Logfile(strLogFileName, "Extenal border size: " + intExternalBorder);
                myLogFile.Logfile(strLogFileName, "Maximum thumbnail width: " + ((intMaxThumbWidth == 0) ? "Not specified" : Convert.ToString(intMaxThumbWidth)));
                // Reports the registry priority. A missing or unrecognised registry value has
                // already become Normal in GetProcessPriority.
                switch (procPriority)
                {
                    case ProcessPriorityClass.AboveNormal:
                        myLogFile.Logfile(strLogFileName, "FFmpeg process priority: AboveNormal");
                        break;

                    case ProcessPriorityClass.BelowNormal:
                        myLogFile.Logfile(strLogFileName, "FFmpeg process priority: BelowNormal");
                        break;

                    case ProcessPriorityClass.High:
                        myLogFile.Logfile(strLogFileName, "FFmpeg process priority: High");
                        break;

                    case ProcessPriorityClass.Idle:
                        myLogFile.Logfile(strLogFileName, "FFmpeg process priority: Idle");
                        break;

                    case ProcessPriorityClass.Normal:
                        myLogFile.Logfile(strLogFileName, "FFmpeg process priority: Normal");
                        break;

                    case ProcessPriorityClass.RealTime:
                        myLogFile.Logfile(strLogFileName, "FFmpeg process priority: Realtime");
                        break;

                    default:
                        break;
                }

            }


            //--------------------------------------------------------------------
            // Perform checks
            if (((intRows < 1) | (intRows > 8) | (intColumns < 1) | (intColumns > 8)) | string.IsNullOrEmpty(strFilenamePath))
            {
                // Rows and columns are limited to 1..8 each, so a thumbnail holds at most 64
                // tiles. A path left empty after quote removal is rejected too.
                if (boolLogging)
                {
                    myLogFile.Logfile(strLogFileName, "...ERROR - Invalid Commandline options!!");
                    myLogFile.Logfile(strLogFileName, "...Try running IXNETRO with \"-help\" for more information");
                    myLogFile.Logfile(strLogFileName, "################################### Finished IXNETRO Replacement #####################################");
                }

                Environment.Exit(1);
            }
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Check if we are processing a batch of files
            if (strFilenamePath.Right(1) == @"\" | Directory.Exists(strFilenamePath))
            {
                // Batch mode applies when the path ends in a backslash or names an existing
                // folder. Batch re-checks that the folder exists, so a trailing-backslash path to
                // a missing folder is only logged.
                if (boolLogging)
                {
                    myLogFile.Logfile(strLogFileName, "Batch mode: Yes");
                }

                if (strFilenamePath.Right(1) == @"\")
                {
                    // The trailing backslash is dropped, so C:\Videos\ becomes C:\Videos before
                    // the folder walk starts.
                    strFilenamePath = strFilenamePath.Left(strFilenamePath.Length - 1);
                }
                Batch(strFilenamePath, intRows, intColumns, intBegin, intEnd, intThumbWidth, strSuffix, strOutputPath, boolLogging, strLogFileName, procPriority, boolKeepTileAR, longJPEGQuality, boolDisableBlankFrameDetection, intInternalBorder, intExternalBorder, boolLeaveFiles, intMaxThumbWidth);
            }
            else
            {
                if (boolLogging)
                {
                    myLogFile.Logfile(strLogFileName, "Batch mode: No");
                }

                // A single file gets an empty indent. Batch passes "..." instead, so log lines for
                // files inside a folder appear nested.
                ProcessMovie(strFilenamePath, intRows, intColumns, intBegin, intEnd, intThumbWidth, strSuffix, strOutputPath, boolLogging, strLogFileName, "", procPriority, boolKeepTileAR, longJPEGQuality, boolDisableBlankFrameDetection, intInternalBorder, intExternalBorder, boolLeaveFiles, intMaxThumbWidth);
            }
            //--------------------------------------------------------------------

            if (boolLogging)
            {
                myLogFile.Logfile(strLogFileName, "################################### Finished IXNETRO Replacement #####################################");
            }
        }
        /// <summary>
        /// Sends every file in the folder to ProcessMovie, which itself drops unsupported
        /// extensions, then recurses into each subfolder, depth first. Files come before subfolders
        /// at each level. A failing movie only returns, so the walk continues. With -O set,
        /// thumbnails from all folders land in one folder. A second movie with the same base name
        /// is then skipped because its thumbnail name already exists.
        /// </summary>
        private static void Batch(string strFilenamePath, int intRows, int intColumns, int intBegin, int intEnd, int intThumbWidth, string strSuffix, string strOutputPath, bool boolDebug, string strLogFileName, ProcessPriorityClass procPriority, bool boolKeepTileAR, long longJPEGQuality, bool boolDisableBlankFrameDetection, int intInternalBorder, int intExternalBorder, bool boolLeaveFiles, int intMaxThumbWidth)
        {
            string[] arrFolders;

            if (boolDebug)
            {
                myLogFile.Logfile(strLogFileName, "===================================================================================");
                myLogFile.Logfile(strLogFileName, "Processing folder: " + strFilenamePath);
            }

            // A missing folder is logged and skipped without stopping the caller's loop.
            if (!(System.IO.Directory.Exists(strFilenamePath)))
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, "...ERROR - Folder does not exist: " + strFilenamePath);
                }

                return;
            }


            // Create a list of video files to process
            string[] arrFiles = System.IO.Directory.GetFiles(strFilenamePath);

            // Process all the files with the video file extensions
            foreach (string clip in arrFiles)
            {
                ProcessMovie(clip, intRows, intColumns, intBegin, intEnd, intThumbWidth, strSuffix, strOutputPath, boolDebug, strLogFileName, "...", procPriority, boolKeepTileAR, longJPEGQuality, boolDisableBlankFrameDetection, intInternalBorder, intExternalBorder, boolLeaveFiles, intMaxThumbWidth);
            }

            // Process any subdirectories in the current directory
            arrFolders = System.IO.Directory.GetDirectories(strFilenamePath);
            foreach (string folder in arrFolders)
            {
                Batch(folder, intRows, intColumns, intBegin, intEnd, intThumbWidth, strSuffix, strOutputPath, boolDebug, strLogFileName, procPriority, boolKeepTileAR, longJPEGQuality, boolDisableBlankFrameDetection, intInternalBorder, intExternalBorder, boolLeaveFiles, intMaxThumbWidth);
            }
        }
        /// <summary>
        /// Produces one thumbnail for one movie. It filters by extension, derives the output names,
        /// skips when a thumbnail exists, probes size and length, computes the geometry, then grabs
        /// and tiles rows*columns frames and saves the result. Every failure logs (when debugging)
        /// and returns, leaving no thumbnail. The integers arrive by value, so the adjustments made
        /// here to begin, end and width affect only this movie; in batch mode each movie starts
        /// again from Main's values.
        /// </summary>
        private static void ProcessMovie(string strFilenamePath, int intRows, int intColumns, int intBegin, int intEnd, int intThumbWidth, string strSuffix, string strOutputPath, bool boolDebug, string strLogFileName, string strIndent, ProcessPriorityClass procPriority, bool boolKeepTileAR, long longJPEGQuality, bool boolDisableBlankFrameDetection, int intInternalBorder, int intExternalBorder, bool boolLeaveFiles, int intMaxThumbWidth)
        {
            // We will be using quite a few variables for this function
            string strThumbnailFilename = "";
            string strFrameFilename = "";
            string strMovieFilename = "";
            string strMoviePath = "";
            string strMovieFilenameWithoutExtension = "";
            string[] arrFilename;
            string strFFMpegOutputFilename = "";

       
            int intMovieLength = 0;
            int intCounter = 0;
            int intInterval = 0;
            int intVideoWidth = 0;
            int intVideoHeight = 0;
            int intPosition = 0;
            int intTileWidth = 0;
            int intTileHeight = 0;
            int intLoop = 0; // Used for rows
            int intLoop1 = 0; // Used for columns

            int intDrawPositionY;
            int intDrawPositionX;
            int intTotalBorderWidth;
            int intTotalBorderHeight;
            int intThumbHeight;

            Decimal decAspectRatio = 0;


            //--------------------------------------------------------------------
            // Check that the extension is for a Movie file
            if( !(strFilenamePath.Right(3) == ".ts" | strFilenamePath.Right(4) == ".avi" | strFilenamePath.Right(4) == ".mkv" |
                  strFilenamePath.Right(4) == ".mpg" | strFilenamePath.Right(4) == ".3gp" | strFilenamePath.Right(4) == ".3g2" | 
                  strFilenamePath.Right(4) == ".asf" | strFilenamePath.Right(4) == ".avs" | strFilenamePath.Right(4) == ".dat" |
                  strFilenamePath.Right(5) == ".divx" | strFilenamePath.Right(4) == ".dsm" | strFilenamePath.Right(4) == ".evo" |
                  strFilenamePath.Right(4) == ".flv" | strFilenamePath.Right(4) == ".m1v" | strFilenamePath.Right(5) == ".m2ts" |
                  strFilenamePath.Right(4) == ".m2v" | strFilenamePath.Right(4) == ".m4a" | strFilenamePath.Right(4) == ".mj2" | 
                  strFilenamePath.Right(5) == ".mjpg" | strFilenamePath.Right(5) == ".mjpeg" | strFilenamePath.Right(4) == ".mov" |
                  strFilenamePath.Right(5) == ".moov" | strFilenamePath.Right(4) == ".mp4" | strFilenamePath.Right(5) == ".mpeg" | 
                  strFilenamePath.Right(4) == ".mpv" | strFilenamePath.Right(4) == ".nut" | strFilenamePath.Right(4) == ".ogg" |
                  strFilenamePath.Right(4) == ".ogm" | strFilenamePath.Right(3) == ".qt" | strFilenamePath.Right(3) == ".rm" | 
                  strFilenamePath.Right(5) == ".rmvb" | strFilenamePath.Right(4) == ".swf" | strFilenamePath.Right(3) == ".ts" | 
                  strFilenamePath.Right(4) == ".vob" | strFilenamePath.Right(4) == ".wmv" | strFilenamePath.Right(5) == ".xvid"))
            {
                // Only the listed extensions go on. Everything else, including non-video files
                // swept up by batch mode, is dropped, with a log line only when debugging.
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "-----------------------------------------------------------------------------------");
                    myLogFile.Logfile(strLogFileName, strIndent + "...Unsupported file type: " + strFilenamePath);
                }
                return;
            }
            //--------------------------------------------------------------------

            if (boolDebug)
            {
                myLogFile.Logfile(strLogFileName, strIndent + "-----------------------------------------------------------------------------------");
                myLogFile.Logfile(strLogFileName, strIndent + "Movie file (with path): " + strFilenamePath);
            }

            // Batch paths come from Directory.GetFiles, so this mainly guards single-file mode
            // against a path that does not exist.
            if (!(System.IO.File.Exists(strFilenamePath)))
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...ERROR - Movie not found!!");
                }
                return;
            }

            if (boolDebug)
            {
                myLogFile.Logfile(strLogFileName, strIndent + "...Found movie");
            }

            //--------------------------------------------------------------------
            // Let's get some information about to movie from ffmpeg.exe
            arrFilename = strFilenamePath.Split(Path.DirectorySeparatorChar);
            // Splitting C:\Videos\show.ts on the separator gives C:, Videos and show.ts. Without
            // -O, the folder is rejoined from all pieces except the last, giving C:\Videos.
            if (string.IsNullOrEmpty(strOutputPath))
            {
                strMoviePath = arrFilename[0];
                for (intLoop = 1; intLoop <= arrFilename.Length - 2; intLoop++)
                {
                    strMoviePath = strMoviePath + Path.DirectorySeparatorChar + arrFilename[intLoop];
                }
            }
            else
            {
                strMoviePath = strOutputPath;
            }

            strMovieFilename = arrFilename[arrFilename.Length - 1];

            // Only the text after the last dot is dropped, so my.show.part1.mkv gives
            // my.show.part1. A name with no dot is used whole.
            if (strMovieFilename.IndexOf(".") > - 1)
            {
                arrFilename = strMovieFilename.Split('.');
                strMovieFilenameWithoutExtension = arrFilename[0];
                for (intLoop = 1; intLoop <= arrFilename.Length - 2; intLoop++)
                {
                    strMovieFilenameWithoutExtension = strMovieFilenameWithoutExtension + "." + arrFilename[intLoop];
                }
            }
            else
            {
                strMovieFilenameWithoutExtension = strMovieFilename;
            }


            if (boolDebug)
            {
                myLogFile.Logfile(strLogFileName, strIndent + "...Movie filename: " + strMovieFilename);
                myLogFile.Logfile(strLogFileName, strIndent + "...Movie output path (without filename): " + strMoviePath);
                myLogFile.Logfile(strLogFileName, strIndent + "...Movie filename without extension: " + strMovieFilenameWithoutExtension);
            }

            // Any empty piece aborts, for example the empty file name left when the path ends in a
            // separator.
            if (string.IsNullOrEmpty(strMovieFilename) | string.IsNullOrEmpty(strMoviePath) | string.IsNullOrEmpty(strMovieFilenameWithoutExtension))
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...ERROR - Missing file data!!");
                }
                return;
            }

            // Destination folder plus base name, e.g. C:\Videos\show. The suffix is appended at
            // each use, giving C:\Videos\show_s.jpg.
            strThumbnailFilename = strMoviePath + Path.DirectorySeparatorChar + strMovieFilenameWithoutExtension;

            // An existing thumbnail is never regenerated or overwritten; the movie is just
            // skipped.
            if (System.IO.File.Exists(strThumbnailFilename + strSuffix))
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "......Aborting Process - Thumbnail already exists: " + strThumbnailFilename + strSuffix);
                }
                return;
            }


            // Only without -O: four more names under ALLUSERSPROFILE also count as an existing
            // thumbnail. These are the recorded-TV and videos thumbnail folders, each checked for
            // both .jpg and the suffix. The first match returns.
            if (string.IsNullOrEmpty(strOutputPath))
            {
                // Check if there is already an automatic thumbnail for this movie
                if (System.IO.File.Exists(Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + Path.DirectorySeparatorChar + "Team Mediaportal" + Path.DirectorySeparatorChar + "Mediaportal" + Path.DirectorySeparatorChar + "Thumbs" + Path.DirectorySeparatorChar + "TV" + Path.DirectorySeparatorChar + "Recorded" + Path.DirectorySeparatorChar + strMovieFilenameWithoutExtension + ".jpg"))
                {
                    if (boolDebug)
                    {
                        myLogFile.Logfile(strLogFileName, strIndent + "......Aborting Process - Thumbnail already exists: " + Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + Path.DirectorySeparatorChar + "Team Mediaportal" + Path.DirectorySeparatorChar + "Mediaportal" + Path.DirectorySeparatorChar + "Thumbs" + Path.DirectorySeparatorChar + "TV" + Path.DirectorySeparatorChar + "Recorded" + Path.DirectorySeparatorChar + strMovieFilenameWithoutExtension + ".jpg");
                    }

                    return;
                }

                // Check if there is already an automatic thumbnail for this movie
                else if (System.IO.File.Exists(Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + Path.DirectorySeparatorChar + "Team Mediaportal" + Path.DirectorySeparatorChar + "Mediaportal" + Path.DirectorySeparatorChar + "Thumbs" + Path.DirectorySeparatorChar + "TV" + Path.DirectorySeparatorChar + "Recorded" + Path.DirectorySeparatorChar + strMovieFilenameWithoutExtension + strSuffix))
                {
                    if (boolDebug)
                    {
                        myLogFile.Logfile(strLogFileName, strIndent + "......Aborting Process - Thumbnail already exists: " + Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + Path.DirectorySeparatorChar + "Team Mediaportal" + Path.DirectorySeparatorChar + "Mediaportal" + Path.DirectorySeparatorChar + "Thumbs" + Path.DirectorySeparatorChar + "TV" + Path.DirectorySeparatorChar + "Recorded" + Path.DirectorySeparatorChar + strMovieFilenameWithoutExtension + strSuffix);
                    }

                    return;
                }

                // Check if there is already an automatic thumbnail for this movie
                else if (System.IO.File.Exists(Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + Path.DirectorySeparatorChar + "Team Mediaportal" + Path.DirectorySeparatorChar + "Mediaportal" + Path.DirectorySeparatorChar + "Thumbs" + Path.DirectorySeparatorChar + "videos" + Path.DirectorySeparatorChar + strMovieFilenameWithoutExtension + ".jpg"))
                {
                    if (boolDebug)
                    {
                        myLogFile.Logfile(strLogFileName, strIndent + "......Aborting Process - Thumbnail already exists: " + Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + Path.DirectorySeparatorChar + "Team Mediaportal" + Path.DirectorySeparatorChar + "Mediaportal" + Path.DirectorySeparatorChar + "Thumbs" + Path.DirectorySeparatorChar + "Videos" + Path.DirectorySeparatorChar + strMovieFilenameWithoutExtension + ".jpg");
                    }

                    return;
                }

                // Check if there is already an automatic thumbnail for this movie
                else if (System.IO.File.Exists(Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + Path.DirectorySeparatorChar + "Team Mediaportal" + Path.DirectorySeparatorChar + "Mediaportal" + Path.DirectorySeparatorChar + "Thumbs" + Path.DirectorySeparatorChar + "videos" + Path.DirectorySeparatorChar + strMovieFilenameWithoutExtension + strSuffix))
                {
                    if (boolDebug)
                    {
                        myLogFile.Logfile(strLogFileName, strIndent + "......Aborting Process - Thumbnail already exists: " + Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + Path.DirectorySeparatorChar + "Team Mediaportal" + Path.DirectorySeparatorChar + "Mediaportal" + Path.DirectorySeparatorChar + "Thumbs" + Path.DirectorySeparatorChar + "Videos" + Path.DirectorySeparatorChar + strMovieFilenameWithoutExtension + strSuffix);
                    }

                    return;
                }
            }
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Execute FFMPEG

            if (boolDebug)
            {
                myLogFile.Logfile(strLogFileName, strIndent + "...Extracting details about the movie using FFMpeg");
            }

            // A per-movie name in the temp folder. MovieDetails_FFMpeg only deletes a file of this
            // name if one is present.
            strFFMpegOutputFilename = Environment.GetEnvironmentVariable("TEMP") + Path.DirectorySeparatorChar + "ixnetro_replacement" + Path.DirectorySeparatorChar + "ixnetro_replacement." + strMovieFilenameWithoutExtension + ".FFmpeg.output";
            // On success the ref arguments hold the probed width, height and length in seconds.
            // Width and height stay 0 when no video stream line was parsed. procPriority is only
            // forwarded.
            if (!(MovieDetails_FFMpeg(strCurrentLocation, strFilenamePath, strFFMpegOutputFilename, boolDebug, strLogFileName, strIndent, ref intVideoWidth, ref intVideoHeight, ref intMovieLength, ref procPriority)))
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...ERROR - Failed to extarct all the required information from the video");
                }
                return;
            }
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Check that the details have been extracted
            if (intVideoHeight == 0 | intVideoWidth == 0)
            {
                // Fallback size: 1270 / 1.7777 is about 714.43, which Convert.ToInt32 rounds to
                // 714.
                intVideoWidth = 1270;
                intVideoHeight = Convert.ToInt32(intVideoWidth / 1.7777);

                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...Failed to extract video resolution. Setting it to a default resolution");
                }
            }

            if (intMovieLength == 0)
            {
                // ConvertToSeconds returns 0 for a duration it cannot parse, so such movies are
                // handled as if they were 300 seconds long.
                intMovieLength = 300;
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...Failed to extract length of the movie. Setting it to a default length:" + intMovieLength);
                }
            }

            // sanity check to make sure the movieLength is not very short
            if (intMovieLength < 30)
            {
                // Movies under 30 seconds are skipped. The 300-second default never trips this
                // check.
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...ERROR - Movie length is too short: " + intMovieLength);
                }
                return;
            }
            else
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "......Video width is: " + intVideoWidth);
                    myLogFile.Logfile(strLogFileName, strIndent + "......Video height is: " + intVideoHeight);
                    myLogFile.Logfile(strLogFileName, strIndent + "......Length is: " + intMovieLength);
                }
            }
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Check End and Begin skip doesn't go outside the bounds of the movie. 
            // If it does, set it to a factor of 12 the movies length
            if (intEnd > intMovieLength - intBegin - 400)
            {
                // The check keeps a 400-second margin. Example: length 1800, begin 0, end 1500:
                // 1500 > 1400, so end becomes 150. For any movie shorter than 400 seconds the
                // right side is negative, so both checks fire and begin and end each become
                // length/12; a 300-second movie gets 25 and 25.
                intEnd = intMovieLength / 12;

                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...Warning - End skip amount is too large for the movie length (including start skip)");
                    myLogFile.Logfile(strLogFileName, strIndent + "......Setting the end skip value to: " + intEnd);
                }
            }

            if (intBegin > intMovieLength - intEnd - 400)
            {
                // Begin is checked after end may have been reduced. Example: length 1800, end 150,
                // begin 1300: 1300 > 1250, so begin becomes 1800/12 = 150, using integer division.
                intBegin = intMovieLength / 12;
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...Warning - Beginning skip amount is too large for the movie length (including end skip)");
                    myLogFile.Logfile(strLogFileName, strIndent + "......Setting the begin skip value to: " + intBegin);
                }
            }
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Calculate some sizes

            //--- Calculate the amount of time between each of the Frame Grabs ---
            if ((intRows * intColumns) > 1)
            {
                // The usable span is split evenly and rounded to the nearest second. Example: 1800
                // - 150 - 150 = 1500 over 3x4 = 12 tiles gives 125, so grabs fall at 150, 275, and
                // so on up to 1525. A single tile keeps an interval of 0, so its one grab is at
                // begin and GenerateFrameGrab makes no blank-frame retry.
                intInterval = Convert.ToInt32(Convert.ToDouble(intMovieLength - intBegin - intEnd) / Convert.ToDouble(intRows * intColumns));
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...Thumbnail interval is: " + intInterval);
                }
            }

            // Work out all the external and internal border sizes
            intTotalBorderWidth = (intExternalBorder * 2) + (intInternalBorder * (intColumns - 1));
            // Example: external 10, internal 5, 4 columns and 3 rows give a border width of 20 +
            // 15 = 35 and a border height of 20 + 10 = 30.
            intTotalBorderHeight = (intExternalBorder * 2) + (intInternalBorder * (intRows - 1));

            // Set the initial image drawing position
            intDrawPositionX = intExternalBorder; // x draw position
            intDrawPositionY = intExternalBorder;// y draw position

            // If the thumbnail width is 0, we should use the width of the source video
            if (intThumbWidth == 0)
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...No custom thumbnail width specified - setting dimension to match source video");
                }
                // The 0 marker resolves to the probed or fallback source width, so the thumbnail
                // has the source width while holding all tiles.
                intThumbWidth = intVideoWidth;
            }

            // if the thumbnail width is -1, determine the exact width required (including external borders), and iused that
            if (intThumbWidth == -1)
            {
                // Example: 1920 * 4 + 35 = 7715, so each tile keeps source resolution. The maximum
                // width below is the only bound on this.
                intThumbWidth = intTotalBorderWidth + (intVideoWidth * intColumns);
            }

            if (intMaxThumbWidth > 0)
            {
                // Example: a computed 7715 with a maximum of 2000 becomes 2000. The tile and
                // height figures below are then derived from the clamped width.
                if (intThumbWidth > intMaxThumbWidth)
                {
                    if (boolDebug)
                    {
                        myLogFile.Logfile(strLogFileName, strIndent + "...Thumbnail width (" + intThumbWidth + ") is greater than the specified maximum. Setting to the maximum size: " + intMaxThumbWidth);
                    }
                    intThumbWidth = intMaxThumbWidth;
                }
            }

            // Calculate the aspect ratio of the source video
            decAspectRatio = (Decimal)intVideoWidth / intVideoHeight;
            
            // Calculate the thumb tile width
            intTileWidth = Convert.ToInt32(Math.Ceiling((Decimal)(intThumbWidth - intTotalBorderWidth) / intColumns));

            // In tile mode the tile height comes from the tile width, so each frame keeps the
            // source ratio and the thumbnail height follows. Example: 312 / 1.7777… = 175.5,
            // rounded up to 176; 3 rows give 528 + 30 = 558.
            if (boolKeepTileAR)
            {
                // Calculate the tile height if we need to keep the tile aspect ratio
                intTileHeight = Convert.ToInt32(Math.Ceiling(intTileWidth / decAspectRatio));

                // Calculate the thumbnail height
                intThumbHeight = (intTileHeight * intRows) + intTotalBorderHeight;
            } 
            else
            {
                // Calculate the thumbnail height
                if (intThumbWidth == intVideoWidth)
                {
                    // When the width is unchanged, the source height is used directly, avoiding a
                    // rounding step.
                    intThumbHeight = intVideoHeight;
                }
                else
                {
                    // Otherwise the whole thumbnail keeps the source ratio, with the fraction
                    // truncated: 1280 / 1.7777… = 720.
                    intThumbHeight = (int)((Decimal)intThumbWidth / decAspectRatio);
                }

                // Calculate the tileheight
                intTileHeight = Convert.ToInt32(Math.Ceiling((Decimal)(intThumbHeight - intTotalBorderHeight) / intRows));                
            }

            if (boolDebug)
            {
                myLogFile.Logfile(strLogFileName, strIndent + "......Thumb dimensions:");
                myLogFile.Logfile(strLogFileName, strIndent + ".........Width: " + intThumbWidth);
                myLogFile.Logfile(strLogFileName, strIndent + ".........Heigth:" + intThumbHeight);
                myLogFile.Logfile(strLogFileName, strIndent + "......Tile dimensions:");
                myLogFile.Logfile(strLogFileName, strIndent + ".........Width: " + intTileWidth);
                myLogFile.Logfile(strLogFileName, strIndent + ".........Height:" + intTileHeight);
            }

            // Set the intial position of the first Frame Grab to be the value of intBegin
            intPosition = intBegin;
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Create the Thumbnail canvas
            if (boolDebug)
            {
                myLogFile.Logfile(strLogFileName, strIndent + "...Processing Thumbnail");
            }

            // Create a canvas
            Bitmap bmpCanvasImage = new Bitmap(intThumbWidth, intThumbHeight);
            Graphics gCanvas = System.Drawing.Graphics.FromImage(bmpCanvasImage);
            gCanvas.Clear(Color.Black);
            gCanvas.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            gCanvas.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            gCanvas.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Generate the frame grabs
            for (intLoop = 1; intLoop <= intRows; intLoop++)
            {
                for (intLoop1 = 1; intLoop1 <= intColumns; intLoop1++)
                {
                    if (boolDebug)
                    {
                        myLogFile.Logfile(strLogFileName, strIndent + "+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
                    }

                    // Numbers the tiles 1..rows*columns in row-major order, which gives each frame
                    // image a distinct name in the temp folder.
                    intCounter += 1;

                    // Generate a frame grab
                    strFrameFilename = Environment.GetEnvironmentVariable("temp") + Path.DirectorySeparatorChar + "ixnetro_replacement" + Path.DirectorySeparatorChar + "ixnetro_replacement." + strMovieFilenameWithoutExtension + "_" + intCounter + ".jpg";

                    if (boolDebug)
                    {
                        myLogFile.Logfile(strLogFileName, strIndent + "...Generating the frame grab(" + intCounter + " - " + intPosition + "): " + strFrameFilename);
                    }

                    // A failed grab abandons the whole thumbnail. Tiles already drawn are
                    // discarded with the canvas.
                    if(!GenerateFrameGrab(intRows, intColumns, intLoop, intLoop1, intTileWidth, intTileHeight, intInternalBorder, intExternalBorder, intCounter, intInterval, intPosition, strFilenamePath, strFrameFilename, strMovieFilenameWithoutExtension, strLogFileName, strIndent, procPriority, boolDebug, boolDisableBlankFrameDetection))
                    {
                        if (boolDebug)
                        {
                                myLogFile.Logfile(strLogFileName, strIndent + "......ERROR - Failed to generate the frame grab: " + intCounter + " - " + intPosition);
                        }
                        return;
                    }

                    // Increment the frame location
                    intPosition = intPosition + intInterval;

                    // Insert the frame grabbed image ino the thumbnail canvas and save. Delete the frame image to keep things tidy.
                    Bitmap bmpGrabbedImage = new Bitmap(strFrameFilename);
                    gCanvas.DrawImage(bmpGrabbedImage, new Point(intDrawPositionX, intDrawPositionY));
                    // A Bitmap created from a file keeps that file open until disposed, so it must
                    // be disposed before the delete below.
                    bmpGrabbedImage.Dispose();
                    bmpGrabbedImage = null;

                    // With the leavefiles registry flag, frame images stay in the temp folder.
                    // ffmpeg's -y overwrites them the next time the same name is produced.
                    if (!boolLeaveFiles)
                    {
                        if (boolDebug)
                        {
                            myLogFile.Logfile(strLogFileName, strIndent + "......Tiled frame. Deleting frame file");
                        }

                        try
                        {
                            System.IO.File.Delete(strFrameFilename);
                        }
                        catch (Exception ex)
                        {
                            if (boolDebug)
                            {
                                myLogFile.Logfile(strLogFileName, strIndent + "......ERROR - Failed to delete frame file");
                            }
                            // A delete failure abandons the thumbnail even though this tile has
                            // already been drawn.
                            return;
                        }
                    }
                    else
                    {
                        if (boolDebug)
                        {
                            myLogFile.Logfile(strLogFileName, strIndent + "......Not deleting the frame grabbed file");
                        }
                    }

                    // Increment the horizontal position of the border tile
                    intDrawPositionX = intDrawPositionX + intTileWidth + intInternalBorder;
                }

                // Reset the horizontal position in case we are jumping to a new row
                intDrawPositionX = intExternalBorder;
                // The next row starts one tile height plus the internal border lower. Example:
                // external 10, tile height 176, internal 5 put rows at y = 10, 191, 372. Columns
                // step the same way with tile width 312: x = 10, 327, 644, 961.
                intDrawPositionY = intDrawPositionY + intTileHeight + intInternalBorder;
            }


            // Dispose of the canvas graphics
            gCanvas.Dispose();

            //--------------------------------------------------------------------


            //--------------------------------------------------------------------
            // Save the thumbnail
            System.IO.Directory.CreateDirectory(strMoviePath);
            // Creates a -O destination that does not exist yet. For the movie's own folder, which
            // already exists, nothing changes.
            if (!(System.IO.Directory.Exists(strMoviePath)))
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "......ERROR - Failed to find the destination directory for the thumbnail: " + strMoviePath);
                }
                return;
            }


            if (longJPEGQuality != -1)
            {
                // Returns null when no installed encoder reports the image/jpeg MIME type.
                ImageCodecInfo jpegEncoder = GetEncoderInfo("image/jpeg");
                EncoderParameters encoderParams = new EncoderParameters(1);
                // The quality value is passed as a long, which is why the quality is carried as
                // long throughout.
                EncoderParameter encoderParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, longJPEGQuality);

                encoderParams.Param[0] = encoderParam;

                try
                {
                    // A save failure is logged when debugging and ends processing for this movie.
                    bmpCanvasImage.Save(strThumbnailFilename + strSuffix, jpegEncoder, encoderParams);

                }
                catch (Exception ex)
                {
                    if (boolDebug)
                    {
                        myLogFile.Logfile(strLogFileName, strIndent + "......ERROR - Failed to generate the thumbnail: " + strThumbnailFilename + strSuffix);
                    }
                    return;
                }

            }

            else
            {
                try
                {
                    // With quality -1, the plain Save overload is used with no encoder or quality
                    // parameter, still under the suffix file name.
                    bmpCanvasImage.Save(strThumbnailFilename + strSuffix);
                }
                catch (Exception ex)
                {
                    if (boolDebug)
                    {
                        myLogFile.Logfile(strLogFileName, strIndent + "......ERROR - Failed to generate the thumbnail: " + strThumbnailFilename + strSuffix);
                    }
                    return;
                }
            }

            // Dispose of the canvas image object
            bmpCanvasImage.Dispose();
            bmpCanvasImage = null;


            // Success is judged by the file existing on disk, not only by Save returning.
            if (System.IO.File.Exists(strThumbnailFilename + strSuffix))
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "......Successfully generated the thumbnail: " + strThumbnailFilename + strSuffix);
                }
            }
            else
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "......ERROR - Failed to generate the thumbnail: " + strThumbnailFilename + strSuffix);
                }
                return;
            }
            //--------------------------------------------------------------------

            return;
        }


        #region Misc functions
        /// <summary>
        /// Searches the installed GDI+ encoders linearly and returns the first whose MIME type
        /// matches exactly, or null when none does.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }
        /// <summary>
        /// Converts "HH:MM:SS" to seconds, e.g. "01:30:05" gives 3600 + 1800 + 5 = 5405. Text with
        /// no colon, a count of parts other than three, or any part that fails to parse returns 0,
        /// which ProcessMovie treats as unknown length. Fractions must already be removed, since
        /// "17.52" would not parse.
        /// </summary>
        private static int ConvertToSeconds(string strDuration)
        {
            int intSeconds = 0;
            string[] arrTime = null;
            try
            {
                if (strDuration.IndexOf(":") < 0)
                {
                    return 0;
                }
                arrTime = strDuration.Split(':');

                if (arrTime.Length != 3)
                {
                    return 0;
                }

                // Parts that are zero or negative add nothing, so "00:00:45" gives 45.
                if (Convert.ToInt32(arrTime[0]) > 0)
                {
                    intSeconds = Convert.ToInt32(arrTime[0]) * 60 * 60;
                }

                if (Convert.ToInt32(arrTime[1]) > 0)
                {
                    intSeconds = intSeconds + (Convert.ToInt32(arrTime[1]) * 60);
                }

                if (Convert.ToInt32(arrTime[2]) > 0)
                {
                    intSeconds = intSeconds + Convert.ToInt32(arrTime[2]);
                }
                return intSeconds;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// True only when a debugger is attached. Main then swaps the program folder for a fixed
        /// one.
        /// </summary>
        private static bool InIDE()
        {
            return System.Diagnostics.Debugger.IsAttached;
        }
        #endregion


        #region Registry Settings functions
        /// <summary>
        /// True only for the value "1". A missing value reads as "0" and a missing key as "", so
        /// both give false.
        /// </summary>
        private static bool RegistryLeaveFiles()
        {
            try
            {
                if (ReadRegistry("leavefiles") == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                    return false;
            }
        }
        /// <summary>
        /// True only for "1"; a missing value or key gives false, leaving thumbnail-based aspect
        /// mode in effect unless -keeptilear is given.
        /// </summary>
        private static bool RegistryKeepTileAR()
        {
            try
            {
                if (ReadRegistry("keeptilear") == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                    return false;
            }
        }
        /// <summary>
        /// A missing value reads "0" and gives 0. A missing key reads "", which fails
        /// Convert.ToInt32 and also gives 0. Either way the thumbnail defaults to the source width
        /// unless -w is given.
        /// </summary>
        private static int RegistryGetThumbnailWidth()
        {
            try
            {
                return Convert.ToInt32(ReadRegistry("thumbnailwidth"));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// 0, missing or unparsable means "not overridden", since Main applies only positive
        /// values.
        /// </summary>
        private static int RegistryGetOverrideBegin()
        {
            try
            {
                return Convert.ToInt32(ReadRegistry("overridebegin"));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Same rule as the begin override: only a positive value replaces -E.
        /// </summary>
        private static int RegistryGetOverrideEnd()
        {
            try
            {
                return Convert.ToInt32(ReadRegistry("overrideend"));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Parsed as an int and widened to long. 0 from a missing value is reset to 100 in Main,
        /// while -1 switches the quality parameter off.
        /// </summary>
        private static long RegistryGetJPEGQuality()
        {
            try
            {
                return Convert.ToInt32(ReadRegistry("thumbnailquality"));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        private static int RegistryGetMaxThumbnailWidth()
        {
            try
            {
                return Convert.ToInt32(ReadRegistry("maxthumbnailwidth"));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Parses the registry value; 0 on any failure. Main discards values outside 0..30.
        /// </summary>
        private static int RegistryGetInternalBorder()
        {
            try
            {
                return Convert.ToInt32(ReadRegistry("internalborder"));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        private static int RegistryGetExternalBorder()
        {
            try
            {
                return Convert.ToInt32(ReadRegistry("externalborder"));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// "1" turns logging on. Main also checks for ixnetro.debug and -debug.
        /// </summary>
        private static bool RegistryDebugFlag()
        {
            try
            {
                if (ReadRegistry("debug") == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// "1" makes GenerateFrameGrab accept the first frame ffmpeg writes without testing it for
        /// blankness.
        /// </summary>
        private static bool RegistryDisableBlankFrameDetection()
        {
            try
            {
                if (ReadRegistry("disableblankframedetection") == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Opens HKCU\Software\IXNETRO, requesting write access, and returns the named value as
        /// upper-case text. A missing value yields the default "0". A missing key makes OpenSubKey
        /// return null, and the resulting exception is caught, yielding "". Upper-casing lets
        /// GetProcessPriority match any spelling of the priority names.
        /// </summary>
        private static string ReadRegistry(string strValueName)
        {
            try
            {
                RegistryKey objKey = null;
                string RegistryValue = null;
                objKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\IXNETRO", true);
                RegistryValue = Convert.ToString(objKey.GetValue(strValueName, "0")).ToUpper();
                objKey.Close();
                return RegistryValue;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        #endregion


        #region Functions to Extract data
        /// <summary>
        /// Runs ffmpeg with only an input file and parses its text output for the "Duration:" line
        /// and the video stream's size. Width and height are written only when a stream line is
        /// parsed; otherwise the caller's values stay as they were. Returns false when ShellProcess
        /// fails, when a resolution line cannot be split as expected, or when no usable duration is
        /// found.
        /// </summary>
        private static bool MovieDetails_FFMpeg(string strCurrentLocation, string strFilenamePath, string strFFMpegOutputFilename, bool boolDebug, string strLogFileName, string strIndent, ref int intVideoWidth, ref int intVideoHeight, ref int intNumberofSeconds, ref ProcessPriorityClass procPriority)
        {
            string strSTDOut = "";
            string strSTDErr = "";
            string[] arrSTDOut = null;
            string strDuration = "";
            string[] arrResolution = null;
            string strResolution = "";
            string strCombinedOutput = "";
            
            ShellProcess_Class myShellProcess = new ShellProcess_Class();
            // Given only -i, ffmpeg prints the stream summary to stderr, which is why both output
            // strings are captured and joined below.
            if (!(myShellProcess.ShellProcess(strCurrentLocation + "ffmpeg.exe", " -i \"" + strFilenamePath + "\"", 10, true, boolDebug, true, strLogFileName, strIndent, ref strSTDOut, ref strSTDErr, procPriority)))
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...ERROR - Failed to extract any output from FFMpeg");
                }
                return false;
            }

            // We expect to see some kind of carriage return
            strCombinedOutput = strSTDOut + Environment.NewLine + strSTDErr;
            if (strCombinedOutput.IndexOf(Environment.NewLine) < 0)
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "...ERROR - Failed to extract multiple lines from FFMpeg");
                }
                return false;
            }

            try
            {
                // Splitting on '\n' can leave a '\r' at line ends. The fixed-length and
                // comma-based reads below do not depend on the line end.
                arrSTDOut = strCombinedOutput.Split('\n');
                foreach (string strLine in arrSTDOut)
                {
                    // Grab the Duration
                    if (strLine.IndexOf("Duration: ") > -1)
                    {
                        // Takes the 8 characters after "Duration: ", e.g. "00:42:17.52, start"
                        // gives "00:42:17", dropping the fraction ConvertToSeconds cannot parse. A
                        // later matching line overwrites an earlier one.
                        strDuration = strLine.Substring(strLine.IndexOf("Duration: ") + 10, 8);
                    }

                    // Grab the Resolution
                    if ((strLine.IndexOf("Stream ") > -1) & (strLine.IndexOf("Video:") > -1) & (strLine.IndexOf(",") > -1))
                    {
                        arrResolution = System.Text.RegularExpressions.Regex.Replace(strLine, @"\([^)]*\)", "").Split(','); // details in brackets, such as "(tv, progressive)", hold commas too
                        if (arrResolution.Length < 2)
                        {
                            if (boolDebug)
                            {
                                myLogFile.Logfile(strLogFileName, strIndent + "...ERROR - Failed to extract movie resolution");
                            }
                            return false;
                        }
                        // Example: "Stream #0:0: Video: h264 (High), yuv420p(tv, bt709), 1920x1080
                        // [SAR 1:1 DAR 16:9], 25 fps" loses its bracketed parts, so the third
                        // comma piece is " 1920x1080 [SAR 1:1 DAR 16:9]".
                        strResolution = arrResolution[2];
                        if (strResolution.IndexOf(" ") < 0)
                        {
                            if (boolDebug)
                            {
                                myLogFile.Logfile(strLogFileName, strIndent + "...ERROR - Failed to extract movie resolution");
                            }
                            return false;
                        }
                        arrResolution = strResolution.Split(' ');
                        if (arrResolution.Length < 1)
                        {
                            if (boolDebug)
                            {
                                myLogFile.Logfile(strLogFileName, strIndent + "...ERROR - Failed to extract movie resolution");
                            }
                            return false;
                        }
                        // The piece starts with a space, so splitting on spaces makes the first
                        // element empty and index 1 holds "1920x1080".
                        strResolution = arrResolution[1];
                        if (strLine.IndexOf("x") < 0)
                        {
                            if (boolDebug)
                            {
                                myLogFile.Logfile(strLogFileName, strIndent + "...ERROR - Failed to extract movie resolution");
                            }
                            return false;
                        }
                        arrResolution = strResolution.Split('x');
                        if (arrResolution.Length < 1)
                        {
                            if (boolDebug)
                            {
                                myLogFile.Logfile(strLogFileName, strIndent + "...ERROR - Failed to extract movie resolution");
                            }
                            return false;
                        }
                        // The numbers on either side of the x become width and height, 1920 and
                        // 1080 here. With several video stream lines, the last one parsed wins.
                        intVideoWidth = Convert.ToInt32(arrResolution[0]);
                        intVideoHeight= Convert.ToInt32(arrResolution[1]);
                    }

                }

            }
            catch (Exception ex)
            {
            }

            // A duration is required, while a missing size is not, because ProcessMovie falls back
            // to a default size. A "Duration: N/A" line gives text with no colon and fails here.
            if ( string.IsNullOrEmpty(strDuration) | strDuration.IndexOf(":") < 0)
            {
                if (boolDebug)
                {
                    myLogFile.Logfile(strLogFileName, strIndent + "......ERROR - Failed to extract duration from the movie");
                }
                return false;
            }


            intNumberofSeconds = ConvertToSeconds(strDuration);

            //Delete the output file
            if (System.IO.File.Exists(strFFMpegOutputFilename))
            {
                // Removes a file of the temp output name if one exists. A delete failure is only
                // logged and does not fail the probe.
                try
                {
                    System.IO.File.Delete(strFFMpegOutputFilename);
                }
                catch (Exception ex)
                {
                    if (boolDebug)
                    {
                        myLogFile.Logfile(strLogFileName, strIndent + "......ERROR - Failed to delete the FFMpeg output file: " + strFFMpegOutputFilename);
                    }
                }
            }

            return true;
        }
        #endregion


        #region Display help
        /// <summary>
        /// Writes usage text to the console. Main calls it for -h, -help, --h or /? and then exits
        /// with code 0. The registry value names it lists are the ones read by the Registry
        /// functions and GetProcessPriority.
        /// </summary>
        private static void DisplayHelp()
        {
            System.Console.WriteLine("");
            System.Console.WriteLine("################ IXNETRO Replacement (" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version + ") - By CydaNo ############");
            System.Console.WriteLine("");
            System.Console.WriteLine("     This is a replacement program to the IXNETRO (MovieThumbNailer)");
            System.Console.WriteLine("     discontinued project.");
            System.Console.WriteLine("");
            System.Console.WriteLine("     This program simply takes some of the commandline options that the");
            System.Console.WriteLine("     original IXNETRO used and feeds them into FFmpeg.exe (FFMpeg.exe needs");
            System.Console.WriteLine("     to be in the same directory as this IXNETRO.exe).");
            System.Console.WriteLine("");
            System.Console.WriteLine("     It was written to allow Team Mediaportal to successfully process");
            System.Console.WriteLine("     all types of video format (the original IXNETRO had issues with H264).");
            System.Console.WriteLine("");
            System.Console.WriteLine("     There are a few subtle differences/features:");
            System.Console.WriteLine("         - Each tile is produced by FFMpeg and internal code then tiles");
            System.Console.WriteLine("             them into a single thumbnail.");
            System.Console.WriteLine("         - FFmpeg is used to extract video source resolution/duration.");
            System.Console.WriteLine("         - The gap between each tile is equally spaced throughout the");
            System.Console.WriteLine("             video (minus start and end skip periods).");
            System.Console.WriteLine("         - If the begin or end gaps are too large for the length, they");
            System.Console.WriteLine("             are resized.");
            System.Console.WriteLine("         - If no width is specified, then the source video dimensions");
            System.Console.WriteLine("              are used for the thumbnail");
            System.Console.WriteLine("         - If no video resolution or duration is obtained, then defaults");
            System.Console.WriteLine("             are used (width = 1270, duration = 300).");
            System.Console.WriteLine("         - The video/source file must be specified at the end of the");
            System.Console.WriteLine("             comamandline. (The options come first!!)");
            System.Console.WriteLine("");
            System.Console.WriteLine("     Options:");
            System.Console.WriteLine("                 -w XXXXX        = Width of thumbnail");
            System.Console.WriteLine("                 -B XXXXX        = Skip period at the beginning (Seconds)");
            System.Console.WriteLine("                 -E XXXXX        = Skip period at the end (Seconds)");
            System.Console.WriteLine("                 -r XX           = Number of rows");
            System.Console.WriteLine("                 -c XX           = Number of columns");
            System.Console.WriteLine("                 -o XXXX         = Thumbnail suffix (default: _s.jpg)");
            System.Console.WriteLine("                 -O XXXX         = Thumbnail output location (default:");
            System.Console.WriteLine("                                     Same as source)");
            System.Console.WriteLine("                 -debug          = Enable debugging/logging");
            System.Console.WriteLine("                 -keeptilear     = Change the mode from keeping the");
            System.Console.WriteLine("                                     thumbnail aspect ratio, to honouring");
            System.Console.WriteLine("                                     tile aspect ratio");
            System.Console.WriteLine("");


            System.Console.WriteLine("     Advanced features:");
            System.Console.WriteLine("                 To enable logging/debug - Either create a file called");
            System.Console.WriteLine("                     ixnetro.debug in the IXNETRO.EXE directory or");
            System.Console.WriteLine("                     create the following HKCU\\Software\\IXNETRO\\debug and set");
            System.Console.WriteLine("                     it to \"1\"(REG_SZ)");
            System.Console.WriteLine("");
            System.Console.WriteLine("                 To set the process priority (default: belownormal) - ");
            System.Console.WriteLine("                     Create the following HKCU\\Software\\IXNETRO\\priority and");
            System.Console.WriteLine("                     set it to:");
            System.Console.WriteLine("                             realtime");
            System.Console.WriteLine("                             high");
            System.Console.WriteLine("                             abovenormal");
            System.Console.WriteLine("                             normal");
            System.Console.WriteLine("                             belownormal");
            System.Console.WriteLine("                             idle");
            System.Console.WriteLine("");
            System.Console.WriteLine("                 To change the aspect ratio mode from being thumbnail");
            System.Console.WriteLine("                     based to tile based, create the following");
            System.Console.WriteLine("                     HKCU\\Software\\IXNETRO\\keeptilear and set it to");
            System.Console.WriteLine("                     it to \"1\"(REG_SZ)");
            System.Console.WriteLine("");
            System.Console.WriteLine("                 To change the JPEG/Thumbnail quality, create the");
            System.Console.WriteLine("                     following HKCU\\Software\\IXNETRO\\thumbnailquality");
            System.Console.WriteLine("                     and set it to a value between \"1\" and \"100\" (REG_SZ)");
            System.Console.WriteLine("");
            System.Console.WriteLine("                 To change the thumbnail size (where one is not");
            System.Console.WriteLine("                     specified on the commandline) from matching the");
            System.Console.WriteLine("                     video size/resolution to a new size, create the");
            System.Console.WriteLine("                     following HKCU\\Software\\IXNETRO\\thumbnailwidth and");
            System.Console.WriteLine("                     set it to the required width of the thumbnail (REG_SZ)");
            System.Console.WriteLine("");
            System.Console.WriteLine("                 To specify a black border around the edge of");
            System.Console.WriteLine("                     thumbnail, create the following key");
            System.Console.WriteLine("                     HKCU\\Software\\IXNETRO\\externalborder and");
            System.Console.WriteLine("                     set it to the required width of pixels (REG_SZ)");
            System.Console.WriteLine("");
            System.Console.WriteLine("                 To specify a black border between the tiles of");
            System.Console.WriteLine("                     the thumbnail, create the following key");
            System.Console.WriteLine("                     HKCU\\Software\\IXNETRO\\internalborder and");
            System.Console.WriteLine("                     set it to the required width of pixels (REG_SZ)");
            System.Console.WriteLine("");
            System.Console.WriteLine("                 To specify the maximum permissible thumbnail width");
            System.Console.WriteLine("                     (anything large than this is rescaled), create");
            System.Console.WriteLine("                     the following key HKCU\\Software\\IXNETRO\\maxthumbnailwidth");
            System.Console.WriteLine("                     and set it to the required width of pixels (REG_SZ)");
            System.Console.WriteLine("");
            System.Console.WriteLine("");

        }
        #endregion

        #region Tile image check
        /// <summary>
        /// Loads the frame image, asks IsBlank for the verdict, and disposes the bitmap so the file
        /// is released before ProcessMovie loads it again and deletes it.
        /// </summary>
        private static bool TileIsBlank(string strFrameFilename)
        {
            bool boolIsBlank = false;
            Bitmap bImage = new Bitmap(strFrameFilename);

            boolIsBlank = bImage.IsBlank();

            bImage.Dispose();
            return boolIsBlank;

        }
        #endregion


        #region Create a single FrameGrab with FFmpeg
        /// <summary>
        /// Has ffmpeg write one tile-sized frame at intPosition into the temp folder, retrying at
        /// later offsets while the frame tests blank. Returns false only when no frame file appears
        /// or an exception is thrown. Otherwise it returns true, even when the last frame kept is
        /// blank.
        /// </summary>
        private static bool GenerateFrameGrab(int intRows, int intColumns, int intLoop, int intLoop1, int intTileWidth, int intTileHeight, int intInternalBorder, int intExternalBorder, int intCounter, int intInterval, int intPosition, string strFilenamePath, string strFrameFilename, string strFilenamewithoutExtension, string strLogFileName, string strIndent, ProcessPriorityClass procPriority, bool boolDebug, bool boolDisableBlankFrameDetection)
        {

            int intOffset = 0;
            string strSTDOut = "";
            string strSTDErr = "";

            bool boolBlankFrame = false;

            try
            {
                // Rebuilt with the same formula ProcessMovie uses, so the caller loads exactly the
                // file written here.
                strFrameFilename = Environment.GetEnvironmentVariable("temp") + Path.DirectorySeparatorChar + "ixnetro_replacement" + Path.DirectorySeparatorChar + "ixnetro_replacement." + strFilenamewithoutExtension + "_" + intCounter + ".jpg";
                ShellProcess_Class myShellProcess = new ShellProcess_Class();
                do
                {
                    // -ss before -i seeks in the input, -s scales to the tile size, and -an drops
                    // audio. yadif deinterlaces, setsar=1:1 marks square pixels, and -vframes 1
                    // keeps one frame. -y overwrites, so a retry replaces the earlier blank frame.
                    // The return value is not used; the file check below decides.
                    myShellProcess.ShellProcess(strCurrentLocation + "ffmpeg.exe", "-ss " + Convert.ToString(intPosition + intOffset) + " -i \"" + strFilenamePath + "\" -s " + Convert.ToString(intTileWidth) + "x" + Convert.ToString(intTileHeight) + " -an -vsync 0 -vf \"yadif=0:-1:0,setsar=1:1\" -vframes 1 -y \"" + strFrameFilename + "\"", 12, true, boolDebug, false, strLogFileName, strIndent, ref strSTDOut, ref strSTDErr, procPriority);

                    if (System.IO.File.Exists(strFrameFilename))
                    {
                        if (boolDebug)
                        {
                            myLogFile.Logfile(strLogFileName, strIndent + "......Successfully generated the frame grab: " + intCounter + " - " + (intPosition + intOffset));
                        }
                        // With detection disabled, the loop condition is false after the first
                        // pass, so the method falls through to return true with that frame.
                        if (!(boolDisableBlankFrameDetection))
                        {
                            if (boolDebug)
                            {
                                myLogFile.Logfile(strLogFileName, strIndent + "......Checking the frame is not blank");
                            }

                            boolBlankFrame = TileIsBlank(strFrameFilename);
                            if (boolBlankFrame)
                            {
                                // The offset steps by a third of the interval, rounded up.
                                // Interval 125 gives steps of 42, so attempts fall at +0, +42 and
                                // +84; at 126 the loop stops and the third blank frame is kept.
                                // With interval 0 the offset stays 0, so there is only one
                                // attempt.
                                intOffset = Convert.ToInt32(intOffset + Math.Ceiling(Convert.ToDouble(intInterval) / 3.0));
                                if (boolDebug)
                                {
                                    myLogFile.Logfile(strLogFileName, strIndent + ".........Frame is blank");
                                    if ((intOffset < intInterval))
                                    {
                                        myLogFile.Logfile(strLogFileName, strIndent + "......Generating a replacement frame. Offset is: " + intOffset);
                                        // Only the local indent grows, so log lines for the retry
                                        // appear nested. The caller's indent is unchanged.
                                        strIndent = strIndent + "......";
                                    }
                                }
                            }
                            else
                            {
                                if (boolDebug)
                                {
                                    myLogFile.Logfile(strLogFileName, strIndent + ".........Frame is not blank");
                                }
                                return true;
                            }
                        }
                    }
                    else {
                    // No frame file means ffmpeg produced nothing at this position, so the caller
                    // abandons the thumbnail.
                    return false;
                    }

                } while (!(boolDisableBlankFrameDetection) & (intOffset < intInterval) & (boolBlankFrame));


                // Assume that the movie has just fade to black temporarily. Just populate with the blank frame
                if (boolDebug)
                {
                    // The message is logged only for multi-tile thumbnails whose retries overshot
                    // the interval. The method still returns true, so a blank tile is used.
                    if ((intOffset > intInterval) & ((intRows * intColumns) > 1))
                    {
                        myLogFile.Logfile(strLogFileName, strIndent + "......Failed to generate a non black frame after three attempts - Using blank frame");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions, such as a frame image that cannot be loaded for the blank test,
                // count as a failed grab.
                return false;
            }

        }
        #endregion


        #region Get the process priority for the FFmpeg process
        /// <summary>
        /// Maps the upper-cased "priority" registry value to a priority class. A missing,
        /// unrecognised or unreadable value gives Normal. Main applies the result to this process
        /// and passes it to every ffmpeg run.
        /// </summary>
        private static ProcessPriorityClass GetProcessPriority()
        {
            try
            {
                switch(ReadRegistry("priority"))
                {
                    case "ABOVENORMAL":
                        return ProcessPriorityClass.AboveNormal;

                    case "BELOWNORMAL":
                        return ProcessPriorityClass.BelowNormal;

                    case "HIGH":
                        return ProcessPriorityClass.High;

                    case "IDLE":
                        return ProcessPriorityClass.Idle;

                    case "NORMAL":
                        return ProcessPriorityClass.Normal;

                    case "REALTIME":
                        return ProcessPriorityClass.RealTime;
                    
                    default:
                        return ProcessPriorityClass.Normal;
                }
            }
            catch (Exception ex)
            {
                return ProcessPriorityClass.Normal;
            }
        }

        #endregion
    }

}
