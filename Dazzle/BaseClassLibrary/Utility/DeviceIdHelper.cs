using System;
using System.IO;

namespace Dazzle.BaseClassLibrary.Utility
{
    /// <summary>
    /// Keeps the sign-in module's device-id JSON for the user.
    /// </summary>
    public interface IDeviceIdHelper
    {
        /// <summary>
        /// The stored JSON, or an empty string when none is stored.
        /// </summary>
        string FetchDeviceIdJson();

        void StoreDeviceIdJson(string deviceIdJson);
    }

    /// <summary>
    /// Stores it in %LOCALAPPDATA%\Obrotro\Dazzle\DeviceId.json.
    /// </summary>
    public class DeviceIdHelper : IDeviceIdHelper
    {
        private static readonly string DeviceIdFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                   "Obrotro", "Dazzle", "DeviceId.json");

        public string FetchDeviceIdJson()
        {
            return File.Exists(DeviceIdFile) ? File.ReadAllText(DeviceIdFile) : string.Empty;
        }

        public void StoreDeviceIdJson(string deviceIdJson)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DeviceIdFile));
            File.WriteAllText(DeviceIdFile, deviceIdJson);
        }
    }
}
