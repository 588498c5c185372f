using System;
using System.Runtime.InteropServices;

namespace UtilityDotNet
{
    /// <summary>
    /// Helpers for code that runs outside the signed-in user's context.
    /// </summary>
    public class CWAHelper
    {
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr phToken);

        /// <summary>
        /// The token of the user signed in at the console session, or IntPtr.Zero when there is none.
        /// </summary>
        public IntPtr GetTokenOfLoggedOnUserUtil()
        {
            return WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out IntPtr token) ? token : IntPtr.Zero;
        }
    }
}
