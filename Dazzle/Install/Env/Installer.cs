using System;
using Dazzle.Model;
using Microsoft.Win32;

namespace Dazzle.Install.Env
{
    public static class Installer
    {
        /// <summary>
        /// Whether the app registered under this HKCU key was deployed for offline use, read from
        /// its SupportsOfflineUse value.
        /// </summary>
        public static bool GetRadeDeployApp_ByReg(string regKey)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regKey))
                return Convert.ToBoolean(key?.GetValue(pIResource.SupportsOfflineUse) ?? false);
        }
    }
}
