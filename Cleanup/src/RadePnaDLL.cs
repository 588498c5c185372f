/*
 * Loads RadePNA.dll from the configured, expanded path in the static constructor, which runs
 * before the first call into the class. The DllImport by bare name then binds to that already
 * loaded module. Load failures are only logged.
 */
using System;
using System.Runtime.InteropServices;
using Dazzle;
using Dazzle.Logger;

namespace Cleanup
{
    internal static class RadePnaDLL
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("RadePNA.dll")]
        internal static extern uint RadePNA_OfflineAppDelete([MarshalAs(UnmanagedType.LPWStr)] string appName);

        static RadePnaDLL()
        {
            try
            {
                if (LoadLibrary(Utils.ExpandEnvironmentVariables(Config.ObrotroRadePnaDll)) == IntPtr.Zero)
                {
                    Tracer.CleanUp.Error("!Failed to load RadePNA.dll");
                }
            }
            catch (Exception)
            {
                Tracer.CleanUp.Error("!Failed to load RadePNA.dll");
            }
        }
    }
}
