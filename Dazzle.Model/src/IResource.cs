using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Dazzle.Logger;

namespace Dazzle.Model {
    /// <summary>
    /// Abstract base object for all objects managed by Dazzle
    /// All resources are published resources as far as Dazzle is concerned, so we don't need to specify that in the properties
    /// Desktops (Full, Seamless or in browser) have icon and name
    /// Applications (Application, Macro)
    /// Offline apps
    /// Streaming apps are basically published apps
    /// Documents/Content are published content
    /// Content redirection renders as published apps - no content except link to the original URL
    /// </summary>
    public interface IResource : INotifyPropertyChanged, IResourceViewModel, IDbDump {

        /// <summary>
        /// The ID of this resource - prepend with provider guid, which can then be used to look up the provider in Providers dictionary
        /// </summary>
        string RID {
            // Code that looks up an AuthManager item by RID cannot assume the two names are equal
            // for published applications.
            get; // this should match the AM item name, but (as we found) may not for published applications
        }

        /// <summary>
        /// The provider that this resource is supposedly from
        /// </summary>
        IProvider Provider {
            get;
        }

        /// <summary>
        /// Friendly name - just what we call this thing
        /// </summary>
        string FriendlyName {
            get;
        }

        /// <summary>
        /// Description - Optional, unused
        /// </summary>
        string Description {
            get;
        }

        /// <summary>
        /// Indicates we have downloaded/installed and Synced the package used by this resource
        /// (in which case we expect local launch will succeed)
        /// </summary>
        bool SupportsOfflineUse {
            // Writable so a resource can be switched to local launch once its package is installed
            // and synced.
            get;
            set;
        }

        /// <summary>
        /// Indicates that we should attempt a remote launch if local launch fails
        /// </summary>
        bool SupportsFallbackFromOffline {
            get;
        }

        /// <summary>
        /// true if we have a suitable launch client for this resource
        /// </summary>
        bool HaveSuitableClient {
            get;
        }

        /// <summary>
        /// The client extension types that are identified optionally in the CR File
        /// </summary>
        string ExtensionClientTypes {
            get;
        }

        /// <summary>
        /// The image icon to use for it
        /// </summary>
        string ImageFile16 {
            get;
        }

        /// <summary>
        /// The four image sizes are separate paths, so a caller must pick the one for its target
        /// size.
        /// </summary>
        string ImageFile32 {
            get;
        }

        string ImageFile48 {
            get;
        }

        string ImageFile256 {
            get;
        }

        /// <summary>
        /// The regkey identifying the local copy of this resource, if we have a local copy
        /// </summary>
        string LocalRegistryKey {
            get;
            set;
        }

        /// <summary>
        /// get the thumbprint of the local resource
        /// </summary>
        string GetThumbprint();

        /// <summary>
        /// The Thumbprint computed for the local resource
        /// </summary>
        string LocalThumbprint {
            get;
            set;
        }

        /// <summary>
        /// Where in the order of store selection screen do we want this thing
        /// A group and then an order within that group
        /// </summary>
        IComparable DisplayOrder {
            // IComparable, so sorting works only when all resources in a list use the same
            // comparable type.
            get;
            set;
        }

        /// <summary>
        /// The Launch Command line that needs to be used to launch this thing
        /// </summary>
        string LaunchCommandLine {
            get;
            set;
        }

        /// <summary>
        /// If specified, the resource's folder name
        /// </summary>
        string StartmenuFolder {
            get;
        }

        /// <summary>
        /// Read-only flag marking a resource launched ahead of user request.
        /// </summary>
        bool IsPreLaunchResource {
            get;
        }

        /// <summary>
        /// The Resource Type - not a bitmask
        /// None | Application | Desktop | Document
        /// </summary>
        ResourceType ResourceType {
            get;
        }

        bool ShowOnDesktop {
            get;
        }

        bool ShowOnStartmenu {
            get;
        }

        bool VPrefer {
            get;
            set;
        }

        string AppLimit {
            get;
            set;
        }

        string Path {
            get;
            set;
        }

        string CommandLineArgument {
            get;
            set;
        }

        string WorkingDirectory {
            get;
            set;
        }

        /// <summary>
        /// Once true, launch can use Path, CommandLineArgument and WorkingDirectory directly
        /// instead of the offline folder.
        /// </summary>
        bool IsLocalLaunchSuccessfull {
            get;
            set;
        }

        /// <summary>
        /// Comma separated list of playlists (PublishedContent) that this resource belongs to
        /// </summary>
        ObservableCollection<string> PublishedCategories {
            // Observable so bound views update as categories are added or removed.
            get; // Stick categories in TAG (XML) - parse into a list
        }

        RecommendedMode Recommended {
            get; // Add to ExtendedProperties or TAG; serialize into Recommended with a setter parser
        }

        /// <summary>
        /// Flags indicating whether, and to what degree, we think this is installed
        /// </summary>
        SubscriptionState State {
            // Flags value; combine and test bits rather than compare against a single member,
            // since several bits can be set at once.
            get;
            set;
        }

        /// <summary>
        /// Whether the server payload indicates that we're subscribed or not
        /// </summary>
        ServerSubscriptionState ServerState {
            // Kept apart from State: the server's view of the subscription and the local install
            // state can disagree.
            get;
            set;
        }

        /// <summary>
        /// The reason the server gave for rejecting a subscription request
        /// </summary>
        string SubscriptionResponseReason {
            get;
        }

        /// <summary>
        /// Indicates whether the user can subscribe - used to hide the subscribe button
        /// </summary>
        bool CanSubscribe {
            get;
        }

        /// <summary>
        /// Indicates whether the user can unsubscribe - used to hide the unsubscribe button
        /// </summary>
        bool CanUnSubscribe {
            get;
        }

        // Required for templates - don't call explicitly
        /// <summary>
        /// Order as indicated by the server
        /// </summary>
        IComparable ServerSideDisplayOrder {
            // Stays unset until SetServerDisplayOrder is called.
            get;
            set;
        }

        /// <summary>
        /// Progress indicator
        /// </summary>
        IProgressInfo Progress {
            get;
            set;
        }

        /// <summary>
        /// Server side subscribable - maintained as an extended property
        /// </summary>
        bool SupportsServerSideSubscription { get; }

        /// <summary>
        /// Provide the file extensions for the left panel
        /// </summary>
        IEnumerable<string> FileExtensions {
            get;
        }

        /// <summary>
        /// Import any user-settings fields from the older version
        /// I don't think we want to import the State - we want to recalc that
        /// </summary>
        void MergeFromNewerVersion(IResource newVersion);

        /// <summary>
        /// Idempotent - will do nothing if already installed
        /// Used to use an async delegate for background download, but no more
        /// </summary>
        ISubscriptionData Subscribe(ISubscriptionData subscriptionData, bool allowCredUi);

        /// <summary>
        /// Idempotent - will do nothing if not already installed
        /// Used to use an async delegate for background download, but no more
        /// </summary>
        void Unsubscribe(bool allowCredUi);

        /// <summary>
        /// Must be called to set the ServerSideDisplayOrder
        /// </summary>
        void SetServerDisplayOrder(bool allowCredUi);

        // Used to be Download(), but we cant' split it into two steps while handling sync actions
        // so we kept it all in one API, which now returns a Job because we expect the caller to take
        // care of notification
        /// <summary>
        /// Install (blocking)
        /// </summary>
        /// <param name="isInitialSubscribe">Are we running the very first time. If so, then the service was installed as part of our pkg, otherwise we need to install the service</param>
        InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI);

        /// <summary>
        /// Nullable, so null means no prompt mode was given for this resource.
        /// </summary>
        ObrotroOnlinePromptMode? ObrotroOnlinePromptMode {
            get;
        }

        /// <summary>
        /// Whether the resource is currently being launched via Launch() API
        /// </summary>
        bool IsLaunching { get; set; }

        /// <summary>
        /// The tooltip has been on the Resource until now, but we want to special handle based on
        /// how the resource was published
        /// </summary>
        string StoreToolTip {
            get;
        }

        /// <summary>
        /// The tooltip has been on the Resource until now, but we want to special handle based on
        /// how the resource was published
        /// </summary>
        string MyAppToolTip {
            get;
        }

        /// <summary>
        /// A comma seperated list of keywords to tag this resource with
        /// </summary>
        string Keywords {
            get;
        }

        /// <summary>
        /// Lets callers decide whether the local copy must be installed again.
        /// </summary>
        bool RequiresReinstall();

        /// <summary>
        /// Gets or Sets WhiteListURLS
        /// </summary>
        List<string> WhiteListURL { get; set; }

        /// <summary>
        /// Read-only key identifying this resource.
        /// </summary>
        string ResourceKey { get; }

        string LaunchPreference { get; }

        bool LeaseSupported { get; }

        string LeaseType { get; }

        /// <summary>
        /// A double, so compare lease versions numerically, not as text.
        /// </summary>
        double LeaseVersion { get; }

        /// <summary>
        /// Is this resource coming from web cache || or to be exact, does this resource have a resourceID
        /// </summary>
        bool IsFromWebCache { get; }

    }
}
