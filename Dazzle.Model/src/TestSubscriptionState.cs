/*
 * Named SubscriptionState flag combinations built with bitwise OR, so a state can be compared
 * against one constant instead of testing flags one by one. All are compile-time constants.
 */
namespace Dazzle.Model {
    public static class TestSubscriptionState {
        /// <summary>
        /// Null is 0, so this matches only when no flag is set.
        /// </summary>
        public const SubscriptionState NotSubscribed = SubscriptionState.Null;
        public const SubscriptionState RequestedSubscription = SubscriptionState.Adding;
        public const SubscriptionState Subscribed = SubscriptionState.LogicallyGot;
        /// <summary>
        /// LogicallyGot (1) | RemovedFromProvider (32) = 33.
        /// </summary>
        public const SubscriptionState SubscribedButRemoveFromProvider = SubscriptionState.LogicallyGot | SubscriptionState.RemovedFromProvider;
        public const SubscriptionState SubscribedAndUpdateAvailable = SubscriptionState.LogicallyGot | SubscriptionState.UpdateAvailable;
        /// <summary>
        /// 1 | 64 | 128 = 193, which holds UpdateAvailable as well as UpdateSelected.
        /// </summary>
        public const SubscriptionState SubscribedAndUpdateSelected = SubscriptionState.LogicallyGot | SubscriptionState.UpdateAvailable | SubscriptionState.UpdateSelected;
        /// <summary>
        /// Same value as the next constant (1 | 4 = 5), so these two can't be told apart by value.
        /// </summary>
        public const SubscriptionState SubscribedButExcludeFromThisHost = SubscriptionState.LogicallyGot | SubscriptionState.NoPlugin;
        public const SubscriptionState SubscribedButNotOnThisHost = SubscriptionState.LogicallyGot | SubscriptionState.NoPlugin;
        public const SubscriptionState RequestedUnsubscription = SubscriptionState.LogicallyGot | SubscriptionState.Removing;
        public const SubscriptionState RequestedCancellation = SubscriptionState.RequestCancel;
        public const SubscriptionState SubscribedButDisabled = SubscriptionState.LogicallyGot | SubscriptionState.DisabledProvider;
        public const SubscriptionState Impossible = SubscriptionState.Impossible;
    }
}
