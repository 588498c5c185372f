using System.IO;

namespace Dazzle
{
    public static class ConfigUtils
    {
        private const string DefaultSharedStore = @"%LOCALAPPDATA%\Obrotro\ConfigManagement\SharedStore";

        private static string sharedStoreFolder;

        /// <summary>
        /// Points the shared config store at a folder; an empty path picks the user's default store.
        /// </summary>
        public static void CWAShareConfigSdkInit(string storeFolder)
        {
            sharedStoreFolder = Utils.ExpandEnvironmentVariables(string.IsNullOrEmpty(storeFolder) ? DefaultSharedStore : storeFolder);
        }

        /// <summary>
        /// Deletes the shared config store's folder with its files.
        /// </summary>
        public static void DeleteSharedConfigFiles()
        {
            if (Directory.Exists(sharedStoreFolder))
                Directory.Delete(sharedStoreFolder, true);
        }
    }
}
