/*
 * Tests the static Log class. UseFile points its path, level and cache fields at a fresh temporary
 * file. Each test then calls logMsg or InitLogFile and checks the file or the cache. These fields
 * are shared by every test in the process, so tests that turn the cache on turn it off again
 * before they end.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace AlriLin.Tests
{
    public class LogTests
    {
        private const string Key = @"HKEY_CURRENT_USER\Software\CydeLin\UC7\OutlookPlugin";

        /// <summary>
        /// GetTempFileName creates the file, so it is deleted at once and tests can tell whether
        /// logMsg created it. The rotated path is the same name plus ".1", and emptying
        /// glogCacheString drops text held from an earlier test.
        /// </summary>
        private static string UseFile(BTBCOLLogLevel level, bool disableCache)
        {
            string file = Path.GetTempFileName();
            File.Delete(file);
            Log.logFilePath = file;
            Log.oldLogFilePath = file + ".1";
            Log.gCurrentDebugLevel = level;
            Log.bDisableLogCache = disableCache;
            Log.glogCacheString = "";
            return file;
        }

        [Fact]
        public void WritesAtAndBelowItsLevelOnly()
        {
            string file = UseFile(BTBCOLLogLevel.BTBCOL_WARNING, true);
            Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "broken");
            Log.logMsg(BTBCOLLogLevel.BTBCOL_WARNING, "odd");
            Log.logMsg(BTBCOLLogLevel.BTBCOL_INFO, "chatty");
            string text = File.ReadAllText(file);
            Assert.Contains("ERROR: broken", text);
            Assert.Contains("WARNING: odd", text);
            Assert.DoesNotContain("chatty", text);
        }

        [Fact]
        public void RotatesToDotOneAtMaxFileSize()
        {
            string file = UseFile(BTBCOLLogLevel.BTBCOL_INFO, true);
            // A 200-character file over a lowered limit of 100 makes the next write move the old
            // text whole to file.1 and start a new file that begins with the logging-date header.
            File.WriteAllText(file, new string('x', 200));
            long max = Log.maxFileSize;
            Log.maxFileSize = 100;
            try { Log.logMsg(BTBCOLLogLevel.BTBCOL_INFO, "fresh"); }
            finally { Log.maxFileSize = max; }
            Assert.Equal(new string('x', 200), File.ReadAllText(file + ".1"));
            string text = File.ReadAllText(file);
            Assert.StartsWith("************* Logging date:", text);
            Assert.Contains("INFO: fresh", text);
        }

        [Fact]
        public void CacheHoldsMessagesUntilItPassesItsSize()
        {
            string file = UseFile(BTBCOLLogLevel.BTBCOL_INFO, false);
            Log.logMsg(BTBCOLLogLevel.BTBCOL_INFO, "held");
            Assert.False(File.Exists(file));
            // A message of LOGCACHE_SIZE characters takes the cache past its size, so the held
            // "held" line is flushed with its newline and the cache string is left empty.
            Log.logMsg(BTBCOLLogLevel.BTBCOL_INFO, new string('y', (int)Log.LOGCACHE_SIZE));
            Assert.Contains("INFO: held" + System.Environment.NewLine, File.ReadAllText(file));
            Assert.Equal("", Log.glogCacheString);
            Log.bDisableLogCache = true;
        }

        [Fact]
        public void InitLogFileReadsLevelAndCacheFromRegistryAndFallsBackToTemp()
        {
            try
            {
                Registry.SetValue(Key, "LoggingLevel", 2);
                Registry.SetValue(Key, "DisableCache", 0);
                Log.InitLogFile();
                Assert.Equal(BTBCOLLogLevel.BTBCOL_WARNING, Log.gCurrentDebugLevel);
                Assert.False(Log.bDisableLogCache);
                Assert.Contains("AppData", Log.logFilePath);
                Assert.Contains("************* Logging date:", File.ReadAllText(Log.logFilePath));

                // A non-numeric LoggingLevel is expected not to make InitLogFile fail: the path
                // falls back to one containing MELMEFEN_Outlook_Plugin, and the file still exists.
                Registry.SetValue(Key, "LoggingLevel", "not a number");
                Log.InitLogFile();
                Assert.Contains("MELMEFEN_Outlook_Plugin", Log.logFilePath);
                Assert.True(File.Exists(Log.logFilePath));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\CydeLin", false);
                Log.bDisableLogCache = true;
            }
        }
    }
}
