/*
 * Connects the account configuration web page to the native controller in both directions. Calls
 * coming from script land on the bridge's public methods and are forwarded to the controller, or,
 * for fetch and writeTrace, handled on the spot. Calls going to script go through
 * SendtoAccountConfig. That method either invokes the named script function at once or holds the
 * call until the static ready event of AccountConfigController fires. The shared static flag
 * IsAccountConfigReady decides which of the two happens, so outbound calls made before the page
 * reports ready are not lost.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dazzle.Browsers;
using Dazzle.Logger;
using Dazzle.BaseClassLibrary.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AccountConfig
{
    /// <summary>
    /// These represent results of crash reproter callbacks
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ConfigCRStatusParams
    {
        // result = 0 means SUCCESS; any other value means FAILURE
        // This is int since the result is an HRESULT in crash repoter native code
        public int result;

        /// <summary>
        /// Marshaled as a pointer to a null-terminated UTF-16 string, so native code can hand back
        /// the preserved request id along with the HRESULT.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string preservedRequestID;
    }

    /// <summary>
    /// The script function name each outbound method sends is usually the method's own name.
    /// startDiscoveryRefresh sends startRefreshFlow instead, and AddAccountWithoutUI sends
    /// addAccountWithoutUI.
    /// </summary>
    public interface IAccountConfigBridge
    {
        // AccountConfig to AccountConfigPlugin Calls
        void fetch(string id, string inputJSON);

        void writeTrace(string traceInfo);

        void startLegacyStoreFlow(string id, string param);

        void onRefreshComplete(string id, string response);

        void accountConfigReady();

        void onWebUIReadyToLoad(string storeDetails);

        void getAccounts(string id);

        void startCloudStoreFlow(string id, string jsonParams);

        void addSelectedAccount(string requestId, string ctxAccountId);

        void validatePublicCertChain(string requestId, string certificate);

        void setEmailDiscoveredStoreUrls(string storeUrlWithEmail);

        void validateConfigSettings(string reqId, string jsonParams);

        void onAddAccountWithoutUIComplete(string id, string response);

        void continueMigration();

        void skipMigration();

        // AccountConfigPlugin to AccountConfig calls
        void startAddAccountFlow();

        void switchView(string viewName);

        void onGetAccountsComplete(string id, string accountsList);

        void onCloudStoreComplete(string id, string response);

        void AddAccountWithoutUI(string requestId, string addAccountWithoutUIParams);

        void onLegacyStoreComplete(string id, string response);

        void sendAction(string action);

        void performanceMeasure(string jsonParam);

        void showAccounts();

        void doTryAgain();

        void startDiscoveryRefresh(string transactionId, string discoveryUrl);

        void onAddSelectedAccountComplete(string requestId, string payload);

        void onValidatePublicCertChainComplete(string requestId, string payload);

        void closeAddAccountView();

        void onCustomPortalComplete(string id, string response);

        void onValidateConfigSettingsComplete(string reqId, string response);

        void startAccountMigrationFlow(string skipCount);
    }

    public class ConfigSettingsRequestObject
    {
        public string type;
        public List<string> storeUrls;
        public string address;
    }

    /// <summary>
    /// AutoDual with ComVisible gives COM clients a dual class interface over every public method,
    /// so late-bound callers can reach members by name. That includes startCustomPortalFlow, which
    /// IAccountConfigBridge does not declare.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class AccountConfigBridge : IAccountConfigBridge
    {
        /// <summary>
        /// The script host is held as protected and the other two as private. accountDetails is
        /// stored by the constructor but read by no method here.
        /// </summary>
        protected ICallsToJavascript callsToJs;
        private IAccountConfigController parent;
        private IAccountDetails accountDetails;

        public AccountConfigBridge(IAccountConfigController parent, ICallsToJavascript callsToJavascript, IAccountDetails accountDetails)
        {
            this.callsToJs = callsToJavascript;
            this.parent = parent;
            this.accountDetails = accountDetails;
        }

        /// <summary>
        /// Each call made while IsAccountConfigReady is false adds its own handler to the static
        /// AccountConfigReadyEvent. The lambda captures name and args, so the original arguments
        /// are sent when the event is raised.
        /// </summary>
        private void SendtoAccountConfig(string name, params string[] args)
        {
            if (AccountConfigController.IsAccountConfigReady)
            {
                InvokeScriptOnAccountConfig(name, args);
            }
            else
            {
                AccountConfigController.AccountConfigReadyEvent += (sender1, e1) =>
                {
                    InvokeScriptOnAccountConfig(name, args);
                };
            }
        }

        /// <summary>
        /// Exceptions from the script host are traced and swallowed. A failing script call
        /// therefore never propagates into the controller or into ready-event handlers.
        /// </summary>
        private void InvokeScriptOnAccountConfig(string name, params string[] args)
        {
            try
            {
                callsToJs.invokeScriptAsync(name, args);
            }
            catch (Exception ex)
            {
                Tracer.Web.Error(ex, $"Error calling web script Script Name: {name}");
            }
        }

        public void startAddAccountFlow()
        {
            this.SendtoAccountConfig("startAddAccountFlow");
        }

        public void switchView(string viewName)
        {
            this.SendtoAccountConfig("switchView", viewName);
        }

        public void onGetAccountsComplete(string id, string accountDetails)
        {
            this.SendtoAccountConfig("onGetAccountsComplete", id, accountDetails);
        }

        public void onCloudStoreComplete(string id, string response)
        {
            this.SendtoAccountConfig("onCloudStoreComplete", id, response);
        }

        public void onLegacyStoreComplete(string id, string response)
        {
            this.SendtoAccountConfig("onLegacyStoreComplete", id, response);
        }

        /// <summary>
        /// The script side calls this flow startRefreshFlow. The result comes back through
        /// onRefreshComplete with the same transaction id.
        /// </summary>
        public void startDiscoveryRefresh(string transactionId, string discoveryUrl)
        {
            this.SendtoAccountConfig("startRefreshFlow", transactionId, discoveryUrl);
        }

        public void onAddSelectedAccountComplete(string requestId, string payload)
        {
            this.SendtoAccountConfig("onAddSelectedAccountComplete", requestId, payload);
        }

        public void onValidatePublicCertChainComplete(string requestId, string payload)
        {
            this.SendtoAccountConfig("onValidatePublicCertChainComplete", requestId, payload);
        }

        public void AddAccountWithoutUI(string id, string addAccountWithoutUIParams)
        {
            this.SendtoAccountConfig("addAccountWithoutUI", id, addAccountWithoutUIParams);
        }

        public void onCustomPortalComplete(string id, string response)
        {
            this.SendtoAccountConfig("onCustomPortalComplete", id, response);
        }

        public void onValidateConfigSettingsComplete(string reqId, string response) 
        {
            this.SendtoAccountConfig("onValidateConfigSettingsComplete", reqId, response);
        }

        public void startAccountMigrationFlow(string skipCount)
        {
            this.SendtoAccountConfig("startAccountMigrationFlow", skipCount);
        }

        // AccountConfig to AccountConfigPlugin Calls
        public async void fetch(string id, string inputJSON)
        {
            // async void, so the caller resumes at this await and any exception thrown after it is
            // not seen by the caller. The outcome is reported only through the onFetchComplete
            // script call.
            Dictionary<string, object> result = await HTTPFetch.Fetch(inputJSON);
            AccountConfigCallbackResponse resp = new AccountConfigCallbackResponse();

            // Failure is decided only by the presence of an errorCode key, whatever its value. A
            // result of { errorCode: 404 } yields status Failure, while a result without that key
            // yields Success.
            if (result.ContainsKey("errorCode"))
            {
                resp.status = ResponseStatusEnum.Failure;
            }
            else
            {
                resp.status = ResponseStatusEnum.Success;
            }
            // return the whole result since we can parse it in the JS anyway.
            resp.payload = result;
            // The id is echoed back so the script can match this response to its pending fetch
            // request.
            string response = JsonConvert.SerializeObject(resp);
            this.SendtoAccountConfig("onFetchComplete", id, response);
        }

        public void accountConfigReady()
        {
            this.parent.AccountConfigReady();
        }

        public void startLegacyStoreFlow(string id, string jsonParams)
        {
            parent.StartLegacyStoreFlow(id, jsonParams);
        }

        public void onRefreshComplete(string id, string response)
        {
            this.parent.OnDiscoveryRefreshComplete(id, response);
        }

        public void writeTrace(string traceInfo)
        {
            try
            {
                // The expected JSON shape is { Module, Tracelevel, Message }; Module is read but
                // not used. Tracelevel must match a TraceKind member name for Enum.TryParse to
                // succeed.
                AccountConfigTraceModule res = JsonConvert.DeserializeObject<AccountConfigTraceModule>(traceInfo);
                TraceKind traceLevel = TraceKind.Info;
                Enum.TryParse<TraceKind>(res.Tracelevel, out traceLevel);

                Tracer.AccountConfigJS.Trace(traceLevel, res.Message);
            }
            catch (Exception ex)
            {
                // Malformed JSON or a trace failure produces only a trace line containing the
                // exception message; nothing is reported back to script.
                Tracer.AccountConfigJS.Trace("Error writing AccountConfig trace : " + ex.Message);
            }
        }

        public void getAccounts(string id)
        {
            this.parent.GetAccounts(id);
        }

        public void onWebUIReadyToLoad(string storeDetails)
        {
        }

        public void startCloudStoreFlow(string id, string jsonParams)
        {
            this.parent.StartCloudStoreFlow(id, jsonParams);
        }

        /// <summary>
        /// The parameter is named id but is passed through unchanged as the action string.
        /// </summary>
        public void sendAction(string id)
        {
            this.parent.SendAction(id);
        }

        public void performanceMeasure(string jsonParams)
        {
            // The JSON must carry EventName and PerfTimeStamp. Both are passed on as strings, with
            // no parsing of the timestamp here.
            PerformanceMeasureModule perfModule = JsonConvert.DeserializeObject<PerformanceMeasureModule>(jsonParams);
            this.parent.PerformanceMeasure(perfModule.EventName, perfModule.PerfTimeStamp);
        }

        public void showAccounts()
        {
            this.parent.ShowAccounts();
        }

        public void doTryAgain()
        {
            this.parent.DoTryAgain();
        }

        public void closeAddAccountView()
        {
            this.parent.CloseAddAccountView();
        }

        public void addSelectedAccount(string requestId, string ctxAccountId)
        {
            this.parent.AddSelectedAccount(requestId, ctxAccountId);
        }

        public void setEmailDiscoveredStoreUrls(string storeUrlWithEmail)
        {
            this.parent.SetEmailDiscoveredStoreUrls(storeUrlWithEmail);
        }

        public void validateConfigSettings(string reqId, string jsonParams)
        {
            this.parent.ValidateConfigSettings(reqId, jsonParams);
        }

        public void validatePublicCertChain(string reqId, string certificate)
        {
            this.parent.ValidatePublicCertChain(reqId, certificate);
        }

        public void onAddAccountWithoutUIComplete(string id, string response)
        {
            parent.OnAddAccountWithoutUIComplete(id, response);
        }

        public void startCustomPortalFlow(string id, string jsonParams)
        {
            parent.StartCustomPortalFlow(id, jsonParams);
        }

        public void continueMigration()
        {
            // Continuing the migration adds the new account through the controller's
            // AddNewWSAccount.
            Tracer.AccountMigration.Trace("continueMigration called");
            this.parent.AddNewWSAccount();
        }

        public void skipMigration()
        {
            Tracer.AccountMigration.Trace("skipMigration called");
            this.parent.SkipWSMigration();
        }
    }

    /// <summary>
    /// performanceMeasure event name and timestamp parameter.
    /// </summary>
    public class PerformanceMeasureModule
    {
        public string EventName { get; set; }
        
        public string PerfTimeStamp { get; set; }
    }

    /// <summary>
    /// Trace Module name, Trace level and message to be logged in AccountConfig JS.
    /// </summary>
    public class AccountConfigTraceModule
    {
        public string Module { get; set; }
        
        public string Tracelevel { get; set; }
        
        public string Message { get; set; }
    }
}
