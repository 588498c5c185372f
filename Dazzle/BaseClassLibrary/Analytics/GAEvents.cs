/*
 * Sends the account-migration analytics events through the analytics object passed in. Every event
 * has "AccountMigration" as its first argument and the store's config URL as its third, and the
 * second argument names the step.
 */
using Analytics;

namespace Dazzle.BaseClassLibrary.Analytics
{
    /// <summary>
    /// The account-migration analytics events.
    /// </summary>
    public static class GAEvents
    {
        /// <summary>
        /// Shared first argument of every event here; changing it moves all of them at once.
        /// </summary>
        private const string AccountMigration = "AccountMigration";

        public static void SendAccountMigrationStoreRemovalInfo(ICtxAnalytics analytics, string configUrl)
        {
            analytics.SendEvent(AccountMigration, "StoreRemoved", configUrl);
        }

        /// <summary>
        /// The user's choice on the migration page: continue, or skip.
        /// </summary>
        public static void SendAccountMigrationPageAction(ICtxAnalytics analytics, bool isContinue, string configUrl)
        {
            // isContinue true sends "Continue", false sends "Skip".
            analytics.SendEvent(AccountMigration, isContinue ? "Continue" : "Skip", configUrl);
        }

        public static void SendAccountMigrationStatus(ICtxAnalytics analytics, bool isSuccess, string configUrl)
        {
            analytics.SendEvent(AccountMigration, isSuccess ? "Succeeded" : "Failed", configUrl);
        }

        public static void SendAccountMigrationSwitchStoreInfo(ICtxAnalytics analytics, string configUrl)
        {
            analytics.SendEvent(AccountMigration, "SwitchedBackToStore", configUrl);
        }
    }
}
