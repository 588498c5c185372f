/*
 * Defines the updater operations callers depend on; UpdaterHelper implements each one by
 * forwarding to the static NativeUpdaterHelper.
 */
using System;

namespace UpdaterServiceUtility
{
    public interface IUpdaterHelper
    {
        void WriteUILog(string log);

        /// <summary>
        /// UpdaterHelper passes policyinfo to NativeUpdaterHelper unchanged.
        /// </summary>
        UpdaterServiceUtility.Models.AUTOUPDATE_STATE GetAutoUpdateState(IntPtr policyinfo);

        uint SetUpdaterCheckTimeAsCurrentTime();

        /// <summary>
        /// Must follow every AutoUpdateInitialize call.
        /// </summary>
        uint UpdaterCleanUp();

        bool IsUserAdmin();

        bool IsShowSFPolicyPopUp();

        bool IsPreviousAdminInstall();
    }
}
