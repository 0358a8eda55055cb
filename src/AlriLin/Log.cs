using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;


namespace AlriLin
{
    /// <summary>
    /// Levels are ordered by verbosity and logMsg filters by numeric comparison, so a new level
    /// must keep its place in this order and gets a matching prefix in gdebugInfo.
    /// </summary>
    public enum BTBCOLLogLevel
    {
        BTBCOL_NOLOG,
        BTBCOL_ERROR,
        BTBCOL_WARNING,
        BTBCOL_INFO,
        BTBCOL_DEBUG,
        BTBCOL_TRACE
    };

    public class Log
    {
     
        public static string oldLogFilePath = "";
        public static string logFilePath = "";
        public static string debugInfoPath = "";
        static public string m_addinRegRoot = String.Empty;
        public static bool bDisableLogCache = true;
        /// <summary>
        /// Size threshold in bytes for rotating the log, 10485760 being 10 * 1024 * 1024, so a file
        /// reaching 10 MB is renamed to the ".1" file on the next write.
        /// </summary>
        public static long maxFileSize = 10485760;
        public static string glogCacheString = "";
        //for use of log()
        public static BTBCOLLogLevel gCurrentDebugLevel = BTBCOLLogLevel.BTBCOL_INFO;
        /// <summary>
        /// Cache threshold counted in characters of glogCacheString, not bytes; 51200 is 50 * 1024.
        /// </summary>
        public const long LOGCACHE_SIZE = 51200;

        /// <summary>
        /// Indexed by (int)BTBCOLLogLevel, so its length and order must match the enum; NOLOG maps
        /// to the empty prefix.
        /// </summary>
        public static string[] gdebugInfo = { "", "ERROR: ", "WARNING: ", "INFO: ", "DEBUG: ", "TRACE: " };

        static private Object tmpFileLock = new Object();

        /* ### LOG ### */
        /// <summary>
        /// The log method which internally takes care of logging to
        /// log file or debugger or both.
        /// Setting of gCurrentDebugLevel withing values of 0 to 5
        /// can be used to control the debugging level.
        /// 
        /// </summary>
        /// <param name="level">Debug level of its significance</param>
        /// <param name="msg">Actual meaningful message to log</param>
        public static void logMsg(BTBCOLLogLevel level, string msg)
        {
            // The upper-bound check keeps a cast out-of-range level from indexing past the end of
            // gdebugInfo.
            if ((level > gCurrentDebugLevel) || (level > BTBCOLLogLevel.BTBCOL_TRACE))
                return;

            // The lock covers both the cache string and the file, so concurrent callers neither
            // lose messages nor interleave writes.
            lock (tmpFileLock)
            {
                // The "HH" format is a 24-hour clock, so morning and afternoon entries stay
                // apart; each message ends its own line, so cached messages flush one per line.
                msg = (DateTime.Now.ToString("HH.mm.ss.fff: ")) + gdebugInfo[(int)level] + msg;

                //Add msg to cache
                glogCacheString += msg + Environment.NewLine;

                //If log excedes max size by FileLogger_size, it will be written to permanent log file
                if((glogCacheString.Length > LOGCACHE_SIZE) || bDisableLogCache)
                {
                    // With bDisableLogCache true, which is the default, every message opens,
                    // writes and closes the file immediately.
                    WriteAllCacheToFile();
                }
            }

        }

        /// <summary>
        /// Write all cached log messages to file
        /// </summary>
        public static void WriteAllCacheToFile()
        {
            StreamWriter swLogFile = null;

            // Returns null when the level is NOLOG; the cache is then kept rather than cleared and
            // keeps growing until a later flush succeeds.
            swLogFile = createtracefile(false);
            if (swLogFile != null)
            {
                try
                {
                    swLogFile.Write(glogCacheString);
                    glogCacheString = "";
                }
                finally
                {
                    swLogFile.Close();
                }
            }
        }

        /// <summary>
        /// Open trace file using filestream through StreamWriter
        /// Trace file always appended
        /// File maxsize is given by maxFileSize
        /// 
        /// </summary>
        /// <returns> A StreamWriter object if sucessful otherwise null </returns>
        public static StreamWriter createtracefile(bool addDate)
        {

            // At NOLOG no file is opened or created at all, which is also why InitLogFile's first
            // call makes no file in that case.
            if (gCurrentDebugLevel == BTBCOLLogLevel.BTBCOL_NOLOG)
                return null;

            FileStream fsLogFileLoc = new FileStream(logFilePath, FileMode.Append);
       
            if (fsLogFileLoc == null)
                return null;

            bool bDateTimeCheck = false;
            // FileMode.Append already positions at the end; Length is the current size used for
            // the rotation check.
            fsLogFileLoc.Seek(0, SeekOrigin.End);
            long lFilesize = fsLogFileLoc.Length;

            //Check file size and delete if it exceeds maxFileSize
            if (lFilesize >= maxFileSize)
            {
                // The stream must be closed before the file can be moved, and the old backup is
                // deleted first because File.Move fails when the target exists, so only one backup
                // generation is kept.
                fsLogFileLoc.Close();
                File.Delete(oldLogFilePath);
                File.Move(logFilePath, oldLogFilePath);
                fsLogFileLoc = new FileStream(logFilePath, FileMode.Append);
                if (fsLogFileLoc == null)
                    return null;
                fsLogFileLoc.Seek(0, SeekOrigin.End);
                lFilesize = fsLogFileLoc.Length;
                // Forces the date banner so every freshly rotated file starts with the current
                // date.
                bDateTimeCheck = true;        //reprint the date info at top of new file
            }

            
            StreamWriter swLogFileLoc = new StreamWriter(fsLogFileLoc);
       
            if (bDateTimeCheck || addDate)
            {
                // Only a non-empty file gets a separating newline before the banner, so a new file
                // begins directly with it.
                if (lFilesize > 0)
                {
                    swLogFileLoc.Write("\n");
                }

                string sLoggingDateTime = "************* Logging date:" + DateTime.Now.ToString("MM:dd:yyyy") + " *************" + "\n\n";

                swLogFileLoc.Write(sLoggingDateTime);
            } 

            return swLogFileLoc;
        }

        /// <summary>
        /// Builds up the path where the logfile is located and set Loglevel.                
        /// </summary>
        public static void InitLogFile()
        {
            string logRootDir = "";

            //Clear log cache variable for next log file
            glogCacheString = "";

            //Retrieve log settings from registry
            String sCompanyName = global::Globals.ApplicationGlobals.getCompanyName();
            String sProductName = global::Globals.ApplicationGlobals.getProductName();

            string strLoggingData = String.Empty;
            try
            { 
                // HKEY_CURRENT_USER\Software\CydeLin\UC7\OutlookPlugin with the current names.
                m_addinRegRoot = "HKEY_CURRENT_USER\\Software\\" + sCompanyName + "\\" + sProductName + "\\OutlookPlugin";

                // The check only proves the key exists: with the key present but no value, the
                // default -1 comes back and logging is turned off.
                if (Registry.GetValue(m_addinRegRoot, "LoggingLevel", -1) != null)
                {
                    // The cast throws if LoggingLevel is not a DWORD, dropping to the catch block
                    // that logs to the temp folder; a value above 5 is accepted and then silently
                    // filters nothing out above TRACE.
                    int iData = (int)Registry.GetValue(m_addinRegRoot, "LoggingLevel", -1);

                    if (iData != -1)
                        gCurrentDebugLevel = (BTBCOLLogLevel)iData;
                    else
                        gCurrentDebugLevel = BTBCOLLogLevel.BTBCOL_NOLOG;

                    // DisableCache is read only when the key exists; a missing value leaves the
                    // current setting, and anything other than 1 enables caching.
                    int iDisableCache = (int)Registry.GetValue(m_addinRegRoot, "DisableCache", -1);
                    if (iDisableCache != -1)
                    {
                        if(iDisableCache == 1)
                            bDisableLogCache = true;
                        else
                            bDisableLogCache = false;
                    }

                    strLoggingData = "Found logging values: \"" + gCurrentDebugLevel + "\" and \"" + bDisableLogCache + "\"";
                }
                else
                {
                    strLoggingData = "Could not read \"" + m_addinRegRoot + "\"";
                    gCurrentDebugLevel = BTBCOLLogLevel.BTBCOL_NOLOG;
                }

                //get log source directory
                logRootDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                                                    "\\AppData\\Local\\" + sCompanyName + "\\" + sProductName + "\\logs");

                if (!Directory.Exists(logRootDir))
                    Directory.CreateDirectory(logRootDir);

                logFilePath = System.IO.Path.Combine(logRootDir + "\\OutlookPluginDLL.log");

                oldLogFilePath = System.IO.Path.Combine(logRootDir + "\\OutlookPluginDLL.log.1");

                // Opening with addDate true writes the date banner at every start-up, not only
                // after rotation.
                StreamWriter swLogFile = createtracefile(true);
                if (swLogFile != null)
                    swLogFile.Close();

                // Caching is switched off briefly so the settings line is written at once, then
                // the registry choice is restored.
                bool backupDisableLog = bDisableLogCache;
                bDisableLogCache = true;
                logMsg(BTBCOLLogLevel.BTBCOL_INFO, strLoggingData);
                bDisableLogCache = backupDisableLog;
            }
            catch (Exception e)
            {
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "Outlook Add-In for " + sProductName ;
                    eventLog.WriteEntry("Initializing/creating log file failed and now log file will be created in $TEMP/MELMEFEN_Outlook_Plugin folder: " + e.Message, EventLogEntryType.Warning);
                }

                // GetTempPath already ends in a separator, so this path contains a doubled
                // backslash, which Windows accepts.
                logRootDir = System.IO.Path.GetTempPath() + "\\MELMEFEN_Outlook_Plugin";
                if (!Directory.Exists(logRootDir))
                    Directory.CreateDirectory(logRootDir);

                logFilePath = System.IO.Path.Combine(logRootDir + "\\OutlookPluginDLL.log");

                oldLogFilePath = System.IO.Path.Combine(logRootDir + "\\OutlookPluginDLL.log.1");

                StreamWriter swLogFile = createtracefile(true);
                if (swLogFile != null)
                    swLogFile.Close();
            }
        }
    }
}
