using System;
using System.Text.RegularExpressions;

namespace Dazzle
{
    public static class Utils
    {
        /// <summary>
        /// Variables that are not set on every system (none of them are on Linux) and the user's
        /// folders they stand for.
        /// </summary>
        private static readonly (string Name, Environment.SpecialFolder Folder)[] FolderVariables =
        {
            ("LOCALAPPDATA", Environment.SpecialFolder.LocalApplicationData),
            ("APPDATA", Environment.SpecialFolder.ApplicationData),
        };

        /// <summary>
        /// Expands %NAME% variables, the user's folder variables even where the environment lacks
        /// them. Backslashes become the system's separator, so the result compares equal to the
        /// paths the file system hands back.
        /// </summary>
        public static string ExpandEnvironmentVariables(string text)
        {
            foreach (var (name, folder) in FolderVariables)
            {
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)))
                    text = Regex.Replace(text, "%" + name + "%", Environment.GetFolderPath(folder).Replace("$", "$$"), RegexOptions.IgnoreCase);
            }
            return Environment.ExpandEnvironmentVariables(text).Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        public static string GetAllUsersStartMenuDir() => Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);

        public static string GetAllUsersProgramsDir() => Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);

        public static string GetCurrentUserStartMenuDir() => Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);

        public static string GetCurrentUserProgramsDir() => Environment.GetFolderPath(Environment.SpecialFolder.Programs);
    }
}
