using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Dazzle.Install.Env
{
    public static class InstallUtils
    {
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const int SHCNF_IDLIST = 0;

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// The file types under HKCU\Software\Classes that the app made default for, marked by
        /// their DazzleFTAChoice value.
        /// </summary>
        public static IEnumerable<string> ScanRegistryForDefaultFTAs()
        {
            using (RegistryKey classes = Registry.CurrentUser.OpenSubKey(@"Software\Classes"))
            {
                if (classes == null)
                    return new string[0];
                return classes.GetSubKeyNames().Where(name =>
                {
                    using (RegistryKey key = classes.OpenSubKey(name))
                        return key?.GetValue("DazzleFTAChoice") != null;
                }).ToList();
            }
        }

        /// <summary>
        /// Tells the shell that file associations changed, so it refreshes icons and handlers.
        /// </summary>
        public static void NotifyShellOfUpdate()
        {
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
