using System;
using System.IO;
using System.Linq;

namespace Dazzle.Install
{
    public static class Uninstaller
    {
        /// <summary>
        /// Removes the folder and then each parent while it is empty, stopping at a folder in
        /// stopAt (which stays) or at the first folder that still holds something.
        /// </summary>
        public static void RemoveEmptyParentFoldersAbove(string folder, string[] stopAt)
        {
            while (!string.IsNullOrEmpty(folder)
                   && !stopAt.Any(s => string.Equals(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar), s?.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                   && Directory.Exists(folder)
                   && !Directory.EnumerateFileSystemEntries(folder).Any())
            {
                Directory.Delete(folder);
                folder = Path.GetDirectoryName(folder);
            }
        }
    }
}
