namespace Dazzle.Model {
    /// <summary>
    /// Synchronization action to inform client or P2P server to add/ remove a resource
    /// </summary>
    public enum SyncAction {

        /// <summary>
        /// Nothing to be done
        /// </summary>
        NoChange = 0,

        /// <summary>
        /// Add to client (check for uninstall, if none then install)
        /// </summary>
        AddToHost = 1,

        /// <summary>
        /// Add to server
        /// If the subscription resulted in a subscriptionworkflow url, then we are technically subscribed to the app without knowing it
        /// in evel v1 server there's no way to know if a user is subscribed to an app or not
        /// </summary>
        AddToServer = 2,

        /// <summary>
        /// Remove from client (check for uninstall, if none then install)
        /// </summary>
        RemoveFromHost = 3,

        /// <summary>
        /// Remove from server 
        /// </summary>
        RemoveFromServer = 4
    }
}
