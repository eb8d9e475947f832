/*
 * Checks the three LogHelper writers, each reached by log file name through a table of delegates,
 * for console output, file contents, a missing local folder and a locked file. The static
 * constructor sets one temporary local folder for every test, and each test swaps Console.Out to
 * read what the writer printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Windows.Storage;
using Xunit;

namespace IXVEVO.DynamicWallpaper.Logging.Tests
{
    /// <summary>
    /// The three logs, each called through its LogHelper method. All tests share one local
    /// folder and stay in this class, so they never run in parallel.
    /// </summary>
    public class LogHelperTests
    {
        /// <summary>
        /// Matches the LogHelper writers' signature so their method groups convert. Because
        /// caller-info attributes on a delegate's parameters are filled at the invocation, logged
        /// caller data points at the test line that calls the delegate.
        /// </summary>
        private delegate void Writer(string message, LogType type = LogType.INFO, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

        private static readonly Dictionary<string, Writer> writers = new Dictionary<string, Writer>
        {
            ["DynamicWallpaper.log"] = LogHelper.WriteLog,
            ["DynamicWallpaperBackground.log"] = LogHelper.WriteBgLog,
            ["DynamicWallpaperWatchdog.log"] = LogHelper.WriteWatchdogLog,
        };

        private static readonly string localFolder;

        /// <summary>
        /// Points the local data folder at a temporary folder before LogHelper fixes its paths.
        /// </summary>
        static LogHelperTests()
        {
            // A new Guid gives each run an empty folder, and the variable is set before
            // LocalFolder is first read.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "LogHelperTests-" + Guid.NewGuid()));
            // Reading LocalFolder also creates the folder.
            localFolder = ApplicationData.Current.LocalFolder.Path;
        }

        [Theory]
        [InlineData("DynamicWallpaper.log")]
        [InlineData("DynamicWallpaperBackground.log")]
        [InlineData("DynamicWallpaperWatchdog.log")]
        public void WritesLineToConsoleAndAppendsItToFile(string fileName)
        {
            string logFile = Path.Combine(localFolder, fileName);
            // Starting without the file makes the expected line count exact.
            File.Delete(logFile);
            int line = LineNumber() + 3;
            string console = CaptureConsole(() =>
            {
                writers[fileName]("first message", LogType.WARN);
                writers[fileName]("second message");
            });

            // Doubled braces are literal regex quantifier braces in the interpolated string. The
            // timestamp is expected to carry four fractional digits.
            string first = $@"^\[\d{{4}}/\d{{2}}/\d{{2}} \d{{2}}:\d{{2}}:\d{{2}}\.\d{{4}}\]\[WARN\]\[LogHelperTests\.cs\]\[{nameof(WritesLineToConsoleAndAppendsItToFile)}\]\[{line}\] first message$";
            string[] consoleLines = console.Split(Environment.NewLine);
            Assert.Matches(first, consoleLines[0]);
            string[] fileLines = File.ReadAllLines(logFile);
            // The file is expected to hold an empty first line followed by the two entries.
            Assert.Equal(3, fileLines.Length);
            Assert.Equal(string.Empty, fileLines[0]);
            Assert.Equal(consoleLines[0], fileLines[1]);
            // The second call is one line lower, so its caller line is 113.
            Assert.EndsWith($"][INFO][LogHelperTests.cs][{nameof(WritesLineToConsoleAndAppendsItToFile)}][{line + 1}] second message", fileLines[2]);
        }

        [Theory]
        [InlineData("DynamicWallpaper.log")]
        [InlineData("DynamicWallpaperBackground.log")]
        [InlineData("DynamicWallpaperWatchdog.log")]
        public void WritesToConsoleOnlyWhenLocalFolderIsMissing(string fileName)
        {
            // Removing the folder and its log files lets the test show that writing does not
            // recreate them.
            Directory.Delete(localFolder, true);
            try
            {
                string console = CaptureConsole(() => writers[fileName]("no folder"));

                Assert.EndsWith("] no folder" + Environment.NewLine, console);
                // The parent of LocalState must stay empty, so no folder or file came back.
                Assert.Empty(Directory.GetFileSystemEntries(Path.GetDirectoryName(localFolder)));
            }
            finally
            {
                // Restores the folder for the other tests even when an assertion fails.
                Directory.CreateDirectory(localFolder);
            }
        }

        [Theory]
        [InlineData("DynamicWallpaper.log")]
        [InlineData("DynamicWallpaperBackground.log")]
        [InlineData("DynamicWallpaperWatchdog.log")]
        public void DropsMessageWhenFileStaysBusy(string fileName)
        {
            string logFile = Path.Combine(localFolder, fileName);
            string console;
            // FileShare.None keeps LogHelper from opening the file while the writer runs.
            // OpenOrCreate makes sure the file exists to be locked.
            using (FileStream holder = new FileStream(logFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                console = CaptureConsole(() => writers[fileName]("busy file"));
            }

            Assert.EndsWith("] busy file" + Environment.NewLine, console);
            // The file is read only after the holder is disposed.
            Assert.DoesNotContain("busy file", File.ReadAllText(logFile));
        }

        private static int LineNumber([CallerLineNumber] int line = 0)
        {
            return line;
        }

        private static string CaptureConsole(Action action)
        {
            TextWriter original = Console.Out;
            using (StringWriter writer = new StringWriter())
            {
                Console.SetOut(writer);
                try
                {
                    action();
                }
                finally
                {
                    // Restoring in finally keeps a throwing action from leaving the console
                    // redirected.
                    Console.SetOut(original);
                }
                return writer.ToString();
            }
        }
    }
}
