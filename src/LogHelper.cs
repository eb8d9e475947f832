/*
 * Writes timestamped log lines, tagged with level, caller file name, member name and line number,
 * to the console and to one of three files in the app's local data folder. Each public method
 * builds the same line, echoes it to the console, then appends it to its own file under a lock on
 * that file's path string, creating the file first if it is absent. A failed append is retried up
 * to ten times with 50 ms pauses, and other exceptions are caught and printed to the console
 * instead of reaching the caller.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using Windows.Storage;
using System.Threading;

namespace IXVEVO.DynamicWallpaper.Logging
{
    public class LogHelper
    {
        /// <summary>
        /// Each path string also serves as the lock object for its method, so appends to one file
        /// from threads in this process run one at a time, while the three files never block each
        /// other.
        /// </summary>
        private static readonly string logPath = Path.Combine(ApplicationData.Current.LocalFolder.Path, "DynamicWallpaper.log");
        private static readonly string bgLogPath = Path.Combine(ApplicationData.Current.LocalFolder.Path, "DynamicWallpaperBackground.log");
        private static readonly string watchdogLogPath = Path.Combine(ApplicationData.Current.LocalFolder.Path, "DynamicWallpaperWatchdog.log");

        /// <summary>
        /// The caller attributes are filled in by the compiler at each call site, so a line looks
        /// like "[yyyy/MM/dd HH:mm:ss.ffff][WARN][Foo.cs][Run][42] text", with only the file name
        /// kept from the full source path.
        /// </summary>
        public static void WriteLog(string message, LogType type = LogType.INFO, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                string content = $"[{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff")}][{type}][{Path.GetFileName(callerFilePath)}][{callerMemberName}][{callerLineNumber}] {message}";
                Console.WriteLine(content);

                lock (logPath)
                {
                    // If the local folder does not exist, the line reaches the console only and
                    // nothing is reported.
                    if (Directory.Exists(Path.GetDirectoryName(logPath)))
                    {
                        if (!File.Exists(logPath))
                        {
                            using (StreamWriter streamWriter = File.CreateText(logPath))
                            {
                                // A newly created file starts with one empty line, so the first
                                // entry lands on the second line.
                                streamWriter.WriteLine(string.Empty);
                            }
                        }

                        // Trace: an append that throws increments retryCount and sleeps 50 ms.
                        // After the tenth failure retryCount is 10, the loop ends and the line is
                        // dropped from the file. That means up to about 500 ms spent holding the
                        // lock and blocking other writers to the same file.
                        int retryCount = 0;
                        do
                        {
                            try
                            {
                                using (StreamWriter streamWriter = File.AppendText(logPath))
                                {
                                    streamWriter.WriteLine(content);
                                }
                                // Leaves the retry loop as soon as one append succeeds, so each
                                // call writes the line at most once.
                                break;
                            }
                            catch
                            {
                                if (retryCount < 10)
                                {
                                    Thread.Sleep(50);
                                    retryCount++;
                                }
                            }
                        } while (retryCount < 10);
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine($"WriteLog exception: {exception}");
            }
        }

        /// <summary>
        /// Same format, locking and retry rules as WriteLog, but it writes to the background log
        /// file. Its console error text still uses the "WriteLog exception" prefix.
        /// </summary>
        public static void WriteBgLog(string message, LogType type = LogType.INFO, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                string content = $"[{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff")}][{type}][{Path.GetFileName(callerFilePath)}][{callerMemberName}][{callerLineNumber}] {message}";
                Console.WriteLine(content);
                lock (bgLogPath)
                {
                    if (Directory.Exists(Path.GetDirectoryName(bgLogPath)))
                    {
                        if (!File.Exists(bgLogPath))
                        {
                            using (StreamWriter streamWriter = File.CreateText(bgLogPath))
                            {
                                streamWriter.WriteLine(string.Empty);
                            }
                        }

                        int retryCount = 0;
                        do
                        {
                            try
                            {
                                using (StreamWriter streamWriter = File.AppendText(bgLogPath))
                                {
                                    streamWriter.WriteLine(content);
                                }
                                break;
                            }
                            catch
                            {
                                if (retryCount < 10)
                                {
                                    Thread.Sleep(50);
                                    retryCount++;
                                }
                            }
                        } while (retryCount < 10);
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine($"WriteLog exception: {exception}");
            }
        }

        /// <summary>
        /// Same format, locking and retry rules as WriteLog, but it writes to the watchdog log
        /// file.
        /// </summary>
        public static void WriteWatchdogLog(string message, LogType type = LogType.INFO, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                string content = $"[{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff")}][{type}][{Path.GetFileName(callerFilePath)}][{callerMemberName}][{callerLineNumber}] {message}";
                Console.WriteLine(content);
                lock (watchdogLogPath)
                {
                    if (Directory.Exists(Path.GetDirectoryName(watchdogLogPath)))
                    {
                        if (!File.Exists(watchdogLogPath))
                        {
                            using (StreamWriter streamWriter = File.CreateText(watchdogLogPath))
                            {
                                streamWriter.WriteLine(string.Empty);
                            }
                        }
                        int retryCount = 0;
                        do
                        {
                            try
                            {
                                using (StreamWriter streamWriter = File.AppendText(watchdogLogPath))
                                {
                                    streamWriter.WriteLine(content);
                                }
                                break;
                            }
                            catch
                            {
                                if (retryCount < 10)
                                {
                                    Thread.Sleep(50);
                                    retryCount++;
                                }
                            }
                        } while (retryCount < 10);
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine($"WriteLog exception: {exception}");
            }
        }
    }

    /// <summary>
    /// The member name appears verbatim in the second bracket of each line, so renaming a member
    /// changes what the log files contain.
    /// </summary>
    public enum LogType
    {
        INFO,
        WARN,
        ERROR
    }
}
