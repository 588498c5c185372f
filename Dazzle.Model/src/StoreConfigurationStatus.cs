namespace Dazzle.Model {
    /// <summary>
    /// For multi store this will be the default store
    /// </summary>
    public enum StoreConfigurationStatus {
        /// <summary>
        /// Store setup progress; configDone is the default zero value.
        /// </summary>
        configDone,
        configPending,
        configInitiated
    }

}
