using System;

namespace UpdaterServiceUtility
{
    public interface IUpdaterHelper
    {
        void WriteUILog(string log);

        /// <summary>
        /// IntPtr here and nint in the implementation name the same type.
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
