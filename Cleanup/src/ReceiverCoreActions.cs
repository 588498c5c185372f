/*
 * Removes the current user's Receiver settings from HKCU and local app data, and the user storage
 * of the shared configuration SDK. CleanUserConfig either deletes the whole Receiver key or
 * deletes only selected subkeys and values, depending on whether an uninstall entry is registered.
 */
using System;
using Microsoft.Win32;
using Dazzle;

namespace Cleanup
{
    public static class ReceiverCoreActions
    {
        public static void CleanUserConfig()
        {
            // isPerUser is true when the ObrotroOnlinePluginPackWeb uninstall key is found. In
            // that case the Receiver key itself is kept and only the listed subkeys and values are
            // removed. Otherwise the whole Software\Obrotro\Receiver tree goes.
            bool isPerUser = RegUtils.HasRegKey(false, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ObrotroOnlinePluginPackWeb");
            Dazzle.Logger.Tracer.CleanUp.Trace("ReceiverCore.CleanUserConfig isPerUser={0}", isPerUser);

            if (!isPerUser)
            {
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver", false);
            }
            else
            {
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver\CtxAccount", false);
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver\SR", false);
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver\InstallDetect", false);
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver\Inventory", false);
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "EnableX1FTU");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ConnectivityStatusMessage");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "UpgradeDone");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "VPNInstalled");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "VPNIsFB");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "VPNConnected");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "NetworkConnectivity");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "PrimaryDomain");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "CertRootKey");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "PendingUpdateCheck");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "PendingUpdateCheckFlags");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ToasterDockedHorizontal");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "LastToasterX");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ToasterDockedVertical");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "LastToasterY");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ShowActiveApps");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "HideAddAccountOnRestart");
            }
            // These two deletions run in both branches: the Dazzle SecurityKey subtree, and the
            // %LOCALAPPDATA%\Obrotro\Receiver folder, which is handed to
            // FileUtils.SafeDeleteDirectory unexpanded.
            RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Dazzle\SecurityKey", false);
            FileUtils.SafeDeleteDirectory("%LOCALAPPDATA%\\Obrotro\\Receiver");
        }

        // cleanup the user storage in %LOCALAPPDATA%\\Obrotro\\ConfigManagement\\SharedStore
        public static void CleanConfigManagerUserStorage()
        {
            // The SDK is initialised with an empty string before DeleteSharedConfigFiles runs.
            // Both calls share one try, so a failure in the init skips the delete. Either failure
            // is logged and not rethrown.
            try
            {
                // delete the folder
                ConfigUtils.CWAShareConfigSdkInit("");
                ConfigUtils.DeleteSharedConfigFiles();
            }
            catch (Exception ex)
            {
                Dazzle.Logger.Tracer.CleanUp.Error(ex, "Failed to clean CWA-ShareConfig SDK user storage");
            }
        }
    }
}
