using System.Windows.Media.Imaging;

namespace QueryEngine
{
    /// <summary>
    /// One search result: a file, a folder, or an installed app from the shell Apps folder.
    /// </summary>
    public class FileAndDirectoryEntry
    {
        public FileAndDirectoryEntry()
        {
        }

        /// <summary>
        /// An installed app; appUserModelID is its parsing name, launched as shell:AppsFolder\id.
        /// </summary>
        public FileAndDirectoryEntry(string fileName, string appUserModelID, BitmapSource icon)
        {
            FileName = fileName;
            AppUserModelID = appUserModelID;
            Icon = icon;
            IsProgram = true;
        }

        /// <summary>
        /// Name shown and matched for files and apps.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Folder part of the entry's location.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Full path of the file or folder; null for apps.
        /// </summary>
        public string FullFileName { get; set; }

        public bool IsFolder { get; set; }

        public bool IsProgram { get; set; }

        public string AppUserModelID { get; set; }

        public BitmapSource Icon { get; set; }
    }
}
