using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace UpdaterServiceUtility
{
    /// <summary>
    /// Reads and writes updater state under HKLM and HKCU; every public method catches all
    /// exceptions and returns false, the default interval or an empty string instead.
    /// </summary>
    public class RegistryValues : IRegistryValues
    {
        #region Constants

        // Registry Value to decide if update installation was completed.
        // bool value, false - UpdateInstall is Failed, true - Updateinstall is Passed.
        private const string UpdateInstallCompleteValue = "UpdateInstallComplete";

        // Period command to check and notify latest update
        private const string PeriodicUpdateCheckIntervalInSeconds = "PeriodicUpdateCheckIntervalInSeconds";

        // registry path for Auto update
        private const string AutoUpdateRegistryPath = @"Software\Obrotro\ICA Client\AutoUpdate";

        // registry path for Installation.
        private const string IcaClientInstallRegistryPath = @"SOFTWARE\Obrotro\Install\ICA Client";

        // Registry path for Obrotro key
        private const string ObrotroRegistryPath = @"SOFTWARE\Obrotro";

        // Install folder value of the Registry Key for Ica Client.
        private const string InstallFolderKey = "InstallFolder";

        // Updater binaries folder name where the update files are extracted.
        private const string UpdateBinariesFolderName = @"Obrotro\UpdaterBinaries\";

        // Value to get defer count
        private const string DeferCount = "Count";

        // Default Updater check time interval is every day.
        private const double DefaultUpdaterCheckInterval = 24 * 60 * 60 * 1000;

        // Default Updater check time interval is every hour for Canary Version.
        private const double DefaultUpdaterCheckIntervalForCanary = 1 * 60 * 60 * 1000;
        #endregion

        #region RegistryValues

        /// <summary>
        /// To find if last update was completed properly
        /// </summary>
        /// <returns></returns>
        public bool IsUpdateInstallComplete()
        {
            try
            {
                // CreateSubKey with write access creates the key if it is absent, so this read
                // also needs write rights to HKLM; without them it throws and the method returns
                // false.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(IcaClientInstallRegistryPath, true))
                {
                    if (key != null)
                    {
                        var setting = key.GetValue(UpdateInstallCompleteValue);
                        key.Close();

                        // A missing value counts as complete, so a machine that never ran an
                        // update is not treated as mid-install.
                        return setting == null || Convert.ToBoolean(setting);
                    }
                }

                return false;
            }
            catch (Exception){
                return false;
            }
        }

        /// <summary>
        /// Get Periodic update check Interval 
        /// </summary>
        /// <param name="ChannelName">upgrade to latest version</param>
        /// <returns>get interval value for time to check update</returns>
        public double GetPeriodicUpdateCheckIntervalInMS(string ChannelName)
        {
            double DefaultUpdaterCheckIntervalValue = DefaultUpdaterCheckInterval;
            try
            {
                // Only the channel name "Canary", in any letter case, gets the hourly default;
                // null, empty or other names keep the daily one.
                if(!String.IsNullOrEmpty(ChannelName) && (ChannelName.Equals("Canary", System.StringComparison.OrdinalIgnoreCase)))
                {
                    DefaultUpdaterCheckIntervalValue = DefaultUpdaterCheckIntervalForCanary;
                }

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ObrotroRegistryPath, true))
                {
                    if (key != null)
                    {
                        var setting = key.GetValue(PeriodicUpdateCheckIntervalInSeconds);
                        key.Close();
                        // The registry value is in seconds and overrides the channel default; e.g.
                        // 7200 gives 7,200,000 ms. A value that will not parse falls to the catch
                        // and returns the channel default.
                        if (setting != null)
                        {
                            DefaultUpdaterCheckIntervalValue = double.Parse(setting.ToString()) * 1000;
                        }
                    }
                }
                return DefaultUpdaterCheckIntervalValue;
            }
            catch (Exception)
            {
                return DefaultUpdaterCheckIntervalValue;
            }
            
        }

        /// <summary>
        /// Update Registry with Updatinstall complete value
        /// </summary>
        /// <param name="isUpdateInstallComplete"></param>
        /// <returns></returns>
        public bool SetUpdateInstallCompleteStatus(bool isUpdateInstallComplete)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(IcaClientInstallRegistryPath, true))
                {
                    if (key != null)
                    {
                        // Stored as a DWord, so the bool is written as 0 or 1; Convert.ToBoolean
                        // reads it back as nonzero = true.
                        key.SetValue(UpdateInstallCompleteValue, isUpdateInstallComplete, RegistryValueKind.DWord);
                        key.Close();

                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Delete UpdateInstallComplete value
        /// </summary>
        /// <returns></returns>
        public bool DeleteUpdateInstallCompleteStatus()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(IcaClientInstallRegistryPath, true))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    // A missing value already means the goal is met, so this returns true rather
                    // than letting DeleteValue throw and turn into false.
                    if (!key.GetValueNames().Contains(UpdateInstallCompleteValue))
                    {
                        return true;
                    }
                    key.DeleteValue(UpdateInstallCompleteValue);
                    key.Close();

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the Ica Client Installation folder path applicable for both admin and non-admin install
        /// (For non-admin install assuming that it is a per user install not a per machine non-admin install).
        /// </summary>
        /// <returns></returns>
        public string GetIcaClientInstallationPath()
        {
            try
            {
                var icaInstallPath = string.Empty;
                // Picks HKLM for an admin install and HKCU otherwise; a path is returned only when
                // the registry folder also exists on disk, else an empty string.
                using (
                    RegistryKey key =
                        (NativeUpdaterHelper.IsPreviousAdminInstall() ? Registry.LocalMachine : Registry.CurrentUser).OpenSubKey(
                            IcaClientInstallRegistryPath))
                {
                    var installFolder = key?.GetValue(InstallFolderKey);

                    if (installFolder != null && System.IO.Directory.Exists(installFolder.ToString()))
                    {
                        icaInstallPath = installFolder.ToString();
                    }

                    key?.Close();
                }

                return icaInstallPath;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// This API is used to create the update binaries folder where the update files are extracted and verified.
        /// </summary>
        /// <returns></returns>
        public string GetUpdateBinariesFolderPath()
        {
            try
            {
                // A new GUID each call gives a fresh subfolder, so two calls never return the same
                // path.
                var updateBinariesFolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                                                UpdateBinariesFolderName, Guid.NewGuid().ToString());
                // On a 64-bit OS any "system32" in the profile path, in any case, is swapped for
                // SysWOW64, e.g. when the profile lies under the system folder.
                return Environment.Is64BitOperatingSystem
                           ? Regex.Replace(updateBinariesFolderPath, "system32", "SysWOW64",
                                           RegexOptions.IgnoreCase)
                           : updateBinariesFolderPath;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// This API is used to get the Receiver folder path where the update files are extracted and verified.
        /// </summary>
        /// <returns></returns>
        public string GetReceiverFolderPath()
        {
            try
            {
                // An empty install path makes this combine to the relative "Receiver", which is
                // checked against the current directory.
                var receiverFolderPath = System.IO.Path.Combine(GetIcaClientInstallationPath(), "Receiver");

               return System.IO.Directory.Exists(receiverFolderPath)? receiverFolderPath : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// This API is used to check to see if there is any update in progress before any upgrade.
        /// </summary>
        public bool IsUpdateInProgress()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(IcaClientInstallRegistryPath, true))
                {
                    if (key != null)
                    {
                        var setting = key.GetValue(UpdateInstallCompleteValue);
                        key.Close();

                        // True only when the value exists and is false:
                        // SetUpdateInstallCompleteStatus(false) marks an install as started, and a
                        // missing value means none is running.
                        return setting != null && (!Convert.ToBoolean(setting));
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
