// Stand-in for the Windows app platform's Windows.Storage API, which runs only on Windows.
// It holds only what LogHelper calls: ApplicationData.Current.LocalFolder.Path.
using System;
using System.IO;

namespace Windows.Storage
{
    /// <summary>
    /// The data store of the running app.
    /// </summary>
    public class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        /// <summary>
        /// The app's local folder, under the user's local application data (XDG_DATA_HOME on
        /// Linux). Like an installed app's folder, it exists when asked for.
        /// </summary>
        public StorageFolder LocalFolder
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Packages", AppDomain.CurrentDomain.FriendlyName, "LocalState");
                Directory.CreateDirectory(path);
                return new StorageFolder(path);
            }
        }
    }

    /// <summary>
    /// A folder on disk.
    /// </summary>
    public class StorageFolder
    {
        public StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
