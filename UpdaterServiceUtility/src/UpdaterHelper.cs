namespace UpdaterServiceUtility
{
    /// <summary>
    /// Thin instance wrapper over the static NativeUpdaterHelper so callers can depend on
    /// IUpdaterHelper instead of the static class.
    /// </summary>
    public class UpdaterHelper : IUpdaterHelper
    {
        /// <summary>
        /// This function is exposed to allow Plugin framework to communicate with Native updater
        /// and log required details in UIActivity.log file.
        /// </summary>
        /// <param name="log"></param>
        public void WriteUILog(string log)
        {
            // Forwards unchanged; any validation of the text is left to NativeUpdaterHelper.
            NativeUpdaterHelper.WriteUILog(log);
        }

        /// <summary>
        /// This function is used to Get Auto Update State.
        /// </summary>
        /// <returns></returns>
        public UpdaterServiceUtility.Models.AUTOUPDATE_STATE GetAutoUpdateState(System.IntPtr policyinfo)
        {
            return NativeUpdaterHelper.GetAutoUpdateState(policyinfo);
        }

        /// <summary>
        /// This function is used to set update check time to current time.
        /// </summary>
        public uint SetUpdaterCheckTimeAsCurrentTime()
        {
            // The returned uint is passed through as-is, so callers must read it by
            // NativeUpdaterHelper's convention.
            return NativeUpdaterHelper.SetUpdaterCheckTimeAsCurrentTime();
        }


        /// <summary>
        /// This function is used to clear all resources of updater.
        /// Every call to function AutoUpdateInitialize MUST be followed by a
        /// corresponding call to this function.
        /// </summary>
        public uint UpdaterCleanUp()
        {
            // Pairs with AutoUpdateInitialize as the summary states; calling it without that
            // initialization is not guarded here.
            return NativeUpdaterHelper.UpdaterCleanUp();
        }

        /// <summary>
        /// This function is used to check if the user is administrator or not.
        /// </summary>
        public bool IsUserAdmin()
        {
            return NativeUpdaterHelper.IsUserAdmin();
        }

        /// <summary>
        /// This function is used to get if Security update policy pop-up needs to be shown to user.
        /// </summary>
        public bool IsShowSFPolicyPopUp()
        {
            return NativeUpdaterHelper.IsShowSFPolicyPopUp();
        }

        /// <summary>
        /// This function is used to check if Admin version of ICA Client is installed on this computer.
        /// </summary>
        public bool IsPreviousAdminInstall()
        {
            return NativeUpdaterHelper.IsPreviousAdminInstall();
        }
    }
}
