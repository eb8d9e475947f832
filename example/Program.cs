using System;
using IXVEVO.DynamicWallpaper.Logging;
using Windows.Storage;

namespace Example
{
    public class Program
    {
        /// <summary>
        /// Writes one line to each of the three logs and prints the folder that holds them.
        /// </summary>
        public static void Main()
        {
            LogHelper.WriteLog("App started");
            LogHelper.WriteBgLog("Background task is late", LogType.WARN);
            LogHelper.WriteWatchdogLog("Background task stopped", LogType.ERROR);
            Console.WriteLine($"Log files are in {ApplicationData.Current.LocalFolder.Path}");
        }
    }
}
