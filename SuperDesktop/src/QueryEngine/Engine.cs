using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace QueryEngine
{
    /// <summary>
    /// Lists the files and folders the search box filters: every entry on the ready fixed drives,
    /// skipping hidden and system entries and folders that cannot be read.
    /// </summary>
    public static class Engine
    {
        public static List<FileAndDirectoryEntry> GetAllFilesAndDirectories()
        {
            var options = new EnumerationOptions
            {
                RecurseSubdirectories = true,
                IgnoreInaccessible = true,
                AttributesToSkip = FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint
            };
            var entries = new List<FileAndDirectoryEntry>();
            foreach (var drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady))
            {
                foreach (var info in drive.RootDirectory.EnumerateFileSystemInfos("*", options))
                {
                    entries.Add(new FileAndDirectoryEntry
                    {
                        FileName = info.Name,
                        Path = System.IO.Path.GetDirectoryName(info.FullName),
                        FullFileName = info.FullName,
                        IsFolder = info is DirectoryInfo
                    });
                }
            }
            return entries;
        }
    }
}
