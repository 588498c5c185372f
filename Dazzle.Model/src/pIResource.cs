namespace Dazzle.Model {
    /// <summary>
    /// Resource properties 
    /// </summary>
    public static class pIResource {
        /// <summary>
        /// The ID of the Resource inside a provider's farm index -- our RID is Provider.Guid + "_" + IdRID property of Resource - 
        /// changing this name won't affect the db schema
        /// </summary>
        public const string IdWithinFarm = "IdWithinFarm";

        /// <summary>
        /// Resource ID
        /// </summary>
        public const string RID = "RID";

        /// <summary>
        /// Provider
        /// </summary>
        public const string Provider = "Provider";

        /// <summary>
        /// Resource Friendly Name
        /// </summary>
        public const string FriendlyName = "FriendlyName";

        /// <summary>
        /// Description
        /// </summary>
        public const string Description = "Description";

        /// <summary>
        /// DisplayOrder
        /// </summary>
        public const string DisplayOrder = "DisplayOrder";

        /// <summary>
        /// Order as indicated by the server
        /// </summary>
        public const string ServerSideDisplayOrder = "ServerSideDisplayOrder";

        /// <summary>
        /// Indicates we have downloaded/installed and Synced the package used by this resource
        /// (in which case we expect local launch will succeed)
        /// </summary>
        public const string SupportsOfflineUse = "SupportsOfflineUse";

        /// <summary>
        /// Name matches IResource.SupportsFallbackFromOffline: try remote launch if local fails.
        /// </summary>
        public const string SupportsFallbackFromOffline = "SupportsFallbackFromOffline";

        /// <summary>
        /// Image Icon
        /// </summary>
        public const string ImageFile16 = "ImageFile16";

        /// <summary>
        /// Image Icon
        /// </summary>
        public const string ImageFile32 = "ImageFile32";

        /// <summary>
        /// Image Icon
        /// </summary>
        public const string ImageFile48 = "ImageFile48";

        /// <summary>
        /// Image Icon
        /// </summary>
        public const string ImageFile256 = "ImageFile256";

        /// <summary>
        /// Progress indicator
        /// </summary>
        public const string Progress = "Progress";

        /// <summary>
        /// Playlist/categoris which the resource belongs to
        /// </summary>
        public const string PublishedCategories = "PublishedCategories";

        /// <summary>
        /// Playlists
        /// </summary>
        public const string Playlists = "Playlists";
        
        /// <summary>
        /// Recommended
        /// </summary>
        public const string Recommended = "Recommended";

        /// <summary>
        /// State
        /// </summary>
        public const string State = "State";

        /// <summary>
        /// Whether the server payload indicates that we're subscribed or not
        /// </summary>
        public const string ServerState = "ServerState";

        /// <summary>
        /// Whether the server payload indicates that we're subscribed or not
        /// </summary>
        public const string SubscriptionWorkflowURL = "SubscriptionWorkflowURL";

        /// <summary>
        /// Indicates whether the user can subscribe - used to hide the subscribe button
        /// </summary>
        public const string CanSubscribe = "CanSubscribe";

        /// <summary>
        /// Indicates whether the user can unsubscribe - used to hide the unsubscribe button
        /// </summary>
        public const string CanUnSubscribe = "CanUnSubscribe";

        /// <summary>
        /// Show border for resource using which UI can add required style
        /// </summary>
        public const string ShowBorder = "ShowBorder";

        /// <summary>
        /// Methods or properties being used to give visual indication
        /// </summary>
        public const string IsLaunching = "IsLaunching";

        /// <summary>
        /// Resource Marker
        /// </summary>
        public const string Marker = "Marker";

        /// <summary>
        /// Subscription response reason
        /// </summary>
        public const string SubscriptionResponseReason = "SubscriptionResponseReason";
        
        /// <summary>
        /// Registry key for the resource
        /// </summary>
        public const string LocalRegistryKey = "LocalRegistryKey";

        /// <summary>
        /// The tooltip has been on the Resource until now, but we want to special handle based on
        /// how the resource was published
        /// </summary>
        public const string StoreToolTip = "StoreToolTip";

        /// <summary>
        /// The tooltip has been on the Resource until now, but we want to special handle based on
        /// how the resource was published
        /// </summary>
        public const string MyAppToolTip = "MyAppToolTip";

        /// <summary>
        /// A comma seperated list of keywords to tag this resource with
        /// </summary>
        public const string Keywords = "Keywords";
        
        /// <summary>
        /// Resource type
        /// </summary>
        public const string ResourceType = "ResourceType";

        /// <summary>
        /// Thumbprint of the local resource
        /// </summary>
        public const string LocalThumbprint = "LocalThumbprint";

        /// <summary>
        /// Keys below match IResource member names so change notifications reach bound views.
        /// </summary>
        public const string ShowOnDesktop = "ShowOnDesktop";

        public const string ShowOnStartmenu = "ShowOnStartmenu";

        public const string StartmenuFolder = "StartmenuFolder";

        /// <summary>
        /// Differs from the IResource member name IsPreLaunchResource, so bindings must use this
        /// key as it stands.
        /// </summary>
        public const string PreLaunchSuccess = "PreLaunchSuccess";

        public const string VPrefer = "VPrefer";

        public const string AppLimit = "AppLimit";

        public const string Path = "Path";

        public const string CommandLineArgument = "CommandLineArgument";

        public const string WorkingDirectory = "WorkingDirectory";

        /// <summary>
        /// if already local launched once successfully then no need of offline folder - simply use local patharg
        /// </summary>
        public const string IsLocalLaunchSuccessfull = "IsLocalLaunchSuccessfull";

        /// <summary>
        /// This is to maintain whitelisted URL's
        /// </summary>
        public const string WhiteListURL = "WhiteListURL";
    }
}
