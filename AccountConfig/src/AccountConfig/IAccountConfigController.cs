/*
 * Contract for the native controller that the bridge forwards script calls to. The bridge maps
 * several names: continueMigration to AddNewWSAccount, skipMigration to SkipWSMigration, and
 * onRefreshComplete to OnDiscoveryRefreshComplete. Controller results return to the page through
 * the bridge's outbound on…Complete calls, keyed by the same request id.
 */
using System;
using System.Collections.Generic;
using Dazzle.Browsers;

namespace AccountConfig
{
    public interface IAccountConfigController
    {
        ICtxWebBrowser AccountConfigView { get; set; }

        /// <summary>
        /// Request ids kept across the crash reporter round trip, matched against the id handed
        /// back to HandleConfigCRResponse.
        /// </summary>
        List<string> PreservedRequestId { get; set; }

        string SelectedAccount { get; }

        void AccountConfigReady();
        
        void StartAddAccountFlow();

        /// <summary>
        /// Returns a string; callers relying on the defaults get a non-email-discovered flow with
        /// an empty email.
        /// </summary>
        string AddAccountWithoutUI(string configURL, bool isDiscoveredByEmail = false, string email = "");

        void SwitchView(string viewName);

        void GetAccounts(string id);

        /// <summary>
        /// AccountsPopulated and StartCloudStoreFlowCallback take event-handler signatures, so they
        /// can be subscribed directly as callbacks when a flow completes.
        /// </summary>
        void AccountsPopulated(object sender, EventArgs e);

        void StartCloudStoreFlow(string id, string paramsjson);

        void StartCloudStoreFlowCallback(object sender, EventArgs e);

        Dictionary<string, string> GetAccountConfigInitData();

        void SendAction(string action);

        void PerformanceMeasure(string eventName, string perfTimeStamp);

        void ShowAccounts();

        void DoTryAgain();

        void CleanExit();

        /// <summary>
        /// The id ties the response to the request that started it, as with the other id-keyed
        /// methods here.
        /// </summary>
        void SetResponse(string id, string response);

        void CloseAddAccountView();

        // delegate for discovery refresh. This would only
        // be used after the default/push notification discovery refresh have completed.
        string StartDiscoveryRefresh(object sender, EventArgs e);

        // begin refresh flow call back
        void OnDiscoveryRefreshComplete(string id, string response);

        // handles config CR callback results to the preserved request
        void HandleConfigCRResponse(int status, string requestID);

        /// <summary>
        /// Reached from the script's startLegacyStoreFlow. Its completion is expected back through
        /// onLegacyStoreComplete on the bridge.
        /// </summary>
        void StartLegacyStoreFlow(string id, string jsonParams);

        void ProcessAccountInfoFromReceiver(string accList);

        void AddSelectedAccount(string requestId, string ctxAccountId);

        void ValidatePublicCertChain(string requestId, string certificate);

        void SetEmailDiscoveredStoreUrls(string storeUrlWithEmail);

        void OnAddAccountWithoutUIComplete(string id, string response);

        void StartCustomPortalFlow(string id, string jsonParams);

        void StartCustomPortalFlowCallback(object sender, EventArgs e);

        void AddNewWSAccount();

        void SkipWSMigration();

        void StartAccountMigrationFlow(string skipCount);

        AccountMigration.IAccountMigrationController GetAccountMigrationInstance();

        void ValidateConfigSettings(string reqId, string jsonParams);

        void Dispose();
    }
}
