namespace Dazzle.Model {
    /// <summary>
    /// Provider properties
    /// </summary>
    public static class pIProvider {
        /// <summary>
        /// Detials of provider 
        /// </summary>
        public const string Enabled = "Enabled";

        /// <summary>
        /// Details of provider
        /// </summary>
        public const string FriendlyName = "FriendlyName";

        /// <summary>
        /// Details of provider
        /// </summary>
        public const string ConfigURL = "ConfigURL";

        /// <summary>
        /// Details of provider
        /// </summary>
        public const string LastRefreshStatus = "LastRefreshStatus";

        /// <summary>
        /// Details of the provider
        /// </summary>
        public const string Description = "Description";

        /// <summary>
        /// Details of the provider
        /// </summary>
        public const string ServiceRecordID = "ServiceRecordID";

        /// <summary>
        /// Details of the provider
        /// </summary>
        public const string UserName = "UserName";

        /// <summary>
        /// Details of the provider
        /// </summary>
        public const string HasLegacyStore = "HasLegacyStore";

        /// <summary>
        /// Key names match the IProviderSettings members of the same name.
        /// </summary>
        public const string AutoRemoveUnsubscribedApps = "AutoRemoveUnsubscribedApps";

        public const string AutoInstallSubscribedApps = "AutoInstallSubscribedApps";
        
        public const string UnsubscribeOnUninstall = "UnsubscribeOnUninstall";
    }
}
