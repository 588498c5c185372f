/*
 * Declares P/Invoke entry points into the updater's native helper DLL. The DLL is loaded on the
 * first call to any of them, so a missing DLL surfaces as DllNotFoundException at that call, not
 * at startup.
 */
using System;
using System.Runtime.InteropServices;
using UpdaterServiceUtility.Models;

namespace UpdaterServiceUtility
{
    /// <summary>
    /// Calls exported by the updater's native ObrotroReceiverUpdaterHelper.dll.
    /// </summary>
    public static class NativeUpdaterHelper
    {
        private const string HelperDll = "ObrotroReceiverUpdaterHelper.dll";

        /// <summary>
        /// CharSet.Unicode passes the log text as a UTF-16 string.
        /// </summary>
        [DllImport(HelperDll, EntryPoint = "WriteUILog", CharSet = CharSet.Unicode)]
        public static extern void WriteUILog(string log);

        [DllImport(HelperDll, EntryPoint = "GetAutoUpdateState")]
        public static extern AUTOUPDATE_STATE GetAutoUpdateState(IntPtr policyinfo);

        [DllImport(HelperDll, EntryPoint = "SetUpdaterCheckTimeAsCurrentTime")]
        public static extern uint SetUpdaterCheckTimeAsCurrentTime();

        [DllImport(HelperDll, EntryPoint = "UpdaterCleanUp")]
        public static extern uint UpdaterCleanUp();

        /// <summary>
        /// MarshalAs Bool reads the native 4-byte BOOL result, where any nonzero value counts as
        /// true.
        /// </summary>
        [DllImport(HelperDll, EntryPoint = "IsUserAdmin")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsUserAdmin();

        [DllImport(HelperDll, EntryPoint = "IsShowSFPolicyPopUp")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsShowSFPolicyPopUp();

        [DllImport(HelperDll, EntryPoint = "IsPreviousAdminInstall")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsPreviousAdminInstall();
    }
}
