/*
 * Server-reported subscription status; values 0 to 9 are explicit, so reordering members changes
 * no number.
 */
namespace Dazzle.Model {
    public enum ServerSubscriptionState {
        NotSpecified = 0, 
        NotSubscribed = 1,
        RequiresApproval = 2,
        Pending = 3,
        Approved = 4,
        Denied = 5,
        Subscribed = 6,
        Revoked = 7,
        SubscribedPendingUnsubscribe = 8,
        PendingUnsubscribe = 9
    }
}
