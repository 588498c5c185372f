namespace Dazzle.Model {
    /// <summary>
    /// Access Status (Login Status) of store eg. success, not attempted, cancelled, Failed
    /// </summary>
    public enum LastRefreshStatus {
        /// <summary>
        /// Login success
        /// </summary>
        Success = 0,

        /// <summary>
        /// no credentials failure
        /// </summary>
        NoCredsFailure = 1,

        /// <summary>
        /// General failure
        /// </summary>
        GeneralFailure = 2,

        /// <summary>
        /// User cancelled login
        /// </summary>
        Cancelled = 3,

        /// <summary>
        /// Login not attempted
        /// </summary>
        NotAttempted = 4
    }
}
