using System;

namespace Dazzle.Model {
    /// <summary>
    /// Flags representing state of a resource
    /// </summary>
    [Flags]
    public enum SubscriptionState {
        /// <summary>
        /// Not subscribed and not in process
        /// </summary>
        Null = 0,

        /// <summary>
        /// Icon exists in local fs, explicitly referenced in user's db
        /// </summary>
        LogicallyGot = 1,

        /// <summary>
        /// No plugin processed yet, or none installed
        /// </summary>
        NoPlugin = 4,

        /// <summary>
        /// App level disabled (but plugin processed)
        /// </summary>
        DisabledApp = 8,

        /// <summary>
        /// We have disabled access to the provider stores
        /// </summary>
        DisabledProvider = 16,

        /// <summary>
        /// Removed From Store (but not unsubscribed, or we'd know by now)
        /// </summary>
        RemovedFromProvider = 32,

        /// <summary>
        /// Update Available
        /// </summary>
        UpdateAvailable = 64,

        /// <summary>
        /// Update selected, will be downloaded on next refresh
        /// </summary>
        UpdateSelected = 128,

        /// <summary>
        /// Subscription request canceled (at least, in radset)
        /// </summary>
        RequestCancel = 256,

        /// <summary>
        /// Not possible on this host
        /// </summary>
        Impossible = 512,

        /// <summary>
        /// Subscribe clicked, in progress
        /// </summary>
        Adding = 2,

        /// <summary>
        /// Currently being unsubscribed
        /// </summary>
        Removing = 1024,

    }
}
