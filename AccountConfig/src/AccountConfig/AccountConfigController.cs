/*
 * Connects the web add-account page to the native host. Page script calls the bridge registered as
 * accountConfigNative, the methods here act on the host window, the Receiver wrapper or the
 * registered handlers, and results go back to the page through accConfigBridge's on...Complete
 * calls under the same request id. Longer steps run on the thread pool via Task.Run and, when the
 * taskCompletionSources dictionary exists, complete the entry for their key with a fixed result
 * string or with the caught exception. Almost all state is static and reached through _instance,
 * so the constructor must run before the static entry points, and Dispose resets that state.
 * StartDiscoveryRefresh blocks its caller until SetResponse or CleanExit answers its id, and
 * ConfigureNewAccountWithoutUI waits for AccountConfigReady.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Dazzle;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.AppReceiverWrapper;
using Dazzle.BaseClassLibrary.Win32;
using Dazzle.Browsers;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AccountMigration;
using System.IO.Compression;
using SentryCrashReportingHelper;
using static Dazzle.Config;

namespace AccountConfig
{
    /// <summary>
    /// Exposed to COM with an automatically generated dual class interface, so COM clients bind to
    /// the public members in their declared order, and reordering or removing members changes that
    /// interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    public class AccountConfigController : IAccountConfigController
    {
        /// <summary>
        /// Status codes from the legacy configure step and failure codes placed in callback
        /// payloads. HandleConfigCRResponse compares a raw int against (int) casts and names it
        /// with ToString, so the values follow declaration order from 0 (SHOWCERTWARNING is 14,
        /// PUBLICCERTIFICATECHAINERROR is 43). Inserting a member renumbers every member after it,
        /// and an int with no matching member prints as its number.
        /// </summary>
        public enum ErrorStatus
        {
            SUCCESS = 0,
            INVALIDSCHEMA,
            ACCOUNTEXISTS,
            AUTHCANCELLEDBYUSER,
            EMAILDISCOVERYFAILURE,
            NOACCOUNTAVAILABLE,
            REQUESTEDACCOUNTNOTAVAILABLE,
            UNKNOWNERROR,
            CERTIFICATIONFAILURE,
            URLISNOTREACHABLE,
            STOREALREADYEXISTS,
            /// <summary>
            /// Value 11: the step succeeded but the account is already present, so the reply
            /// carries an empty account list.
            /// </summary>
            STOREURLSUCCESS,
            REQUESTEDACCOUNTALREADYEXISTS,
            URLINVALID,
            SHOWCERTWARNING,
            PROTOCOLERROR,
            UNEXPECTEDERROR,
            NOTIMPLEMENTED,
            UNSUPPORTEDCALLSEQUENCE,
            GATEWAYNOTSUPPORTED,
            CERTIFICATEFREEFAILED,
            ALREADYPROCESSING,
            SYSTEMERROR,
            NETWORKERROR,
            CERTIFICATEERROR,
            INTERACTIONNOTALLOWED,
            LOGONNOTALLOWED,
            NOSUITABLELOGONPROTOCOL,
            DISALLOWEDBYSECURITYPOLICY,
            AUTHSERVERERROR,
            REPORTEDRESPONSEUNRECOGNIZED,
            VPNNOTPOSSIBLE,
            OUTOFLICENSES,
            SECUREBROWSENOTSUPPORTED,
            INVALIDPNATOKENCOUNT,
            SERVERCERTIFICATENOTTRUSTED,
            GETUSERPASSFROMSSON,
            HTTPREQUESTFAILED,
            HTTPCANNOTCONNECT,
            HTTPNAMENOTRESOLVED,
            MISSINGSERVERCERTIFICATE,
            /// <summary>
            /// Value 41, sent by ValidateConfigSettings when validation reports false.
            /// </summary>
            MULTIPLECONFIGSTORESFOUND,
            CONFIGURATIONREQUESTMISSING,
            PUBLICCERTIFICATECHAINERROR
        };

        /// <summary>
        /// Keys into taskCompletionSources. Each background method completes only the entry for its
        /// own key, and the legacy steps (StartLegacyStoreFlow, HandleConfigCRResponse and
        /// AddSelectedAccount) all share LEGACYFLOW, so a waiter tells them apart by the result
        /// string.
        /// </summary>
        public enum TaskCompletionSourceKeys
        {
            CLOUDFLOW = 0,
            LEGACYFLOW = 1,
            VALIDATESETTINGS = 2,
            GETACCOUNTS = 3,
            CUSTOMPORTAL = 4,
            VALIDATEPUBLICCERT = 5,
        }

        public ICtxWebBrowser AccountConfigView
        {
            get; set;
        }

        /// <summary>
        /// The ?? in the constructor keeps an existing bridge, so one injected by SetTestPremise
        /// survives construction. Dispose sets it to null, so the next constructor builds a new
        /// one, and every bridge call in between needs it set.
        /// </summary>
        private static IAccountConfigBridge accConfigBridge;
        public static ICTXBrowserFactory browserFactory;
        /// <summary>
        /// Host window controls used for every view change and window restore. The field is per
        /// instance, so the static entry points reach it only through _instance.
        /// </summary>
        private IHostIndexControls hostIndexControl;
        /// <summary>
        /// Set only by SetTestPremise. When it is true, the constructor skips building the real
        /// dependencies and keeps the injected ones.
        /// </summary>
        public static bool isTestInstance = false;
        /// <summary>
        /// Set at the end of the constructor and cleared by Dispose. ConfigureNewAccountWithoutUI
        /// calls through it, so it must be set when that call runs or when the queued handler
        /// fires.
        /// </summary>
        private static IAccountConfigController _instance = null;
        private static AccountMigration.IAccountMigrationController accountMigrationController = null;
        /// <summary>
        /// errorDescription in the failure payload that StartDiscoveryRefresh returns once
        /// CleanExit has set IsShuttingDown.
        /// </summary>
        public const string ACCOUNTCONFIG_REQUEST_ABORTED = "Aborting refresh flow since cleanexit is called";

        /// <summary>
        /// These three are static and are replaced by each construction outside test mode, or by
        /// SetTestPremise.
        /// </summary>
        private static Dazzle.BaseClassLibrary.AppReceiverWrapper.IAppReceiverWrapper Receiver;
        private static Dazzle.BaseClassLibrary.Win32.INativeMethodsWrapper NativeMethodsWrapper;
        private static Analytics.ICtxAnalytics ctxAnalytics;

        /// <summary>
        /// Holds adds queued by ConfigureNewAccountWithoutUI before readiness. Each
        /// AccountConfigReady call raises it, and a queued handler stays subscribed until Dispose
        /// or CleanExit sets the event to null.
        /// </summary>
        public static event EventHandler AccountConfigReadyEvent;
        /// <summary>
        /// Set by AccountConfigReady and cleared by Dispose. ConfigureNewAccountWithoutUI reads it
        /// to decide between adding now and queueing.
        /// </summary>
        public static bool IsAccountConfigReady { get; set; } = false;
        /// <summary>
        /// Account id chosen in the last account info from the Receiver. When it is blank,
        /// PickAndAddAccountFromAccountsList returns the discovered list so the user can pick.
        /// </summary>
        public string SelectedAccount { get; private set; }
        /// <summary>
        /// The host or SetTestPremise sets these handlers to carry requests out of this module.
        /// Every invoke uses ?., so an unset handler turns the call into a no-op, and no completion
        /// is reported for it.
        /// </summary>
        public static EventHandler GetAccountsHandler { get; set; }
        public static Action<string, string> CreateDummyProviderHandler { get; set; }
        public static EventHandler<AddAccountWithoutUIErrorEventArgs> OnAddAccountWithoutUIError { get; set; }
        public static EventHandler AddNewCloudProviderHandler { get; set; }
        public static EventHandler AddNewCustomPortalProviderHandler { get; set; }
        public static Action<string, string> SwitchProviderHandler { get; set; }
        public static Action AccountsProviderHandler { get; set; }
        public static Action TryAgainProviderHandler { get; set; }
        public static IDispatcher Dispatcher { get; set; }
        /// <summary>
        /// Set by CleanExit and reset by nothing shown here. Once it is true, StartDiscoveryRefresh
        /// answers at once with an error payload and does not wait.
        /// </summary>
        public static bool IsShuttingDown = false;

        /// <summary>
        /// Replaced by each constructor, filled by ProcessAccountInfoFromReceiver, and read by
        /// PickAndAddAccountFromAccountsList when a legacy request succeeds.
        /// </summary>
        public static AccountInfo accountInfo = null;
        /// <summary>
        /// Pending discovery refreshes keyed by request id. StartDiscoveryRefresh adds an entry and
        /// blocks on it, and SetResponse removes the entry and releases the waiter.
        /// </summary>
        private static ConcurrentDictionary<string, IAccountConfigRequestContext> requestMap = null;
        /// <summary>
        /// Only SetTestPremise creates this dictionary here. When it is null, the ?. lookups make
        /// every completion a no-op. Once it exists, a key must be added before a handler for that
        /// key runs, because the indexer throws for a missing key.
        /// </summary>
        public static IDictionary<AccountConfigController.TaskCompletionSourceKeys, TaskCompletionSource<string>> taskCompletionSources;

        /// <summary>
        /// Sent as the third argument of the failure payload in the SHOWCERTWARNING case, then
        /// reset to empty so a later response does not carry it again.
        /// </summary>
        public static string certCommonName = string.Empty;
        /// <summary>
        /// Ids of legacy requests handed to Receiver.ConfigureCR that have not yet been answered.
        /// StartLegacyStoreFlow adds each id and HandleConfigCRResponse removes it.
        /// </summary>
        public List<string> PreservedRequestId 
        {          
            get
            {
                return _preservedRequestID;
            }
            set
            {
                _preservedRequestID = value;
            }
        }
        private List<string> _preservedRequestID = new List<string>();
        /// <summary>
        /// Static entry for adding an account by config URL. If the module is ready, it adds
        /// through _instance at once; otherwise it subscribes a closure that captures the three
        /// arguments and adds when AccountConfigReady fires.
        /// </summary>
        public static void ConfigureNewAccountWithoutUI(string configUrl, bool isDiscoveredByEmail = false, string email = "")
        {
            Tracer.AccountConfig.Trace("Adding the account using the config Url " + configUrl);
            if (AccountConfigController.IsAccountConfigReady)
            {
                _instance.AddAccountWithoutUI(configUrl, isDiscoveredByEmail, email);
            }
            else
            {
                // The closure is never unsubscribed after it runs. CleanExit and Dispose null the
                // event, which drops any add still waiting.
                AccountConfigController.AccountConfigReadyEvent += (s, e) =>
                {
                    _instance.AddAccountWithoutUI(configUrl, isDiscoveredByEmail, email);
                };
            }
        }

        /// <summary>
        /// Set by OnMainWindowLoaded. Until then it is IntPtr.Zero, which StartLegacyStoreFlow
        /// passes to ConfigureCR as 0.
        /// </summary>
        public static IntPtr WpfWindowHandle { get; private set; }

        /// <summary>
        /// Outside test mode, builds the real dependencies. In every mode, it resets accountInfo,
        /// stores the host and view, registers the bridge for page script and finally publishes
        /// itself as _instance.
        /// </summary>
        public AccountConfigController(IHostIndexControls wpfRoot, ICtxWebBrowser mainView, ICallsToJavascript mainView_comms)
        {
            Tracer.AccountConfig.Trace("Initializing accountConfig module...");
            if (!isTestInstance)
            {
                browserFactory = new CTXBrowserFactory();
                requestMap = new ConcurrentDictionary<string, IAccountConfigRequestContext>();
                Receiver = new AppReceiverWrapper();
                Dispatcher = CurrentDispatcherWrapper.Instance;
                NativeMethodsWrapper = new NativeMethodsWrapper();
                ctxAnalytics = Analytics.CtxAnalytics.GetAnalytics();
                accountMigrationController = new AccountMigrationController(this, wpfRoot, ConfigUtils.GetAccountMigrationSettingStub(), ctxAnalytics);
                // Initialised with an empty string argument, once per construction outside test
                // mode.
                ConfigUtils.CWAShareConfigSdkInit("");
            }

            accountInfo = new AccountInfo();
            hostIndexControl = wpfRoot;
            AccountConfigView = mainView;
            AccountDetails accountDetails = new AccountDetails();
            accConfigBridge = accConfigBridge ?? new AccountConfigBridge(this, mainView_comms, accountDetails);
            // Page script reaches the bridge under the name accountConfigNative, so renaming it
            // breaks every call the page makes.
            AccountConfigView.SetJavaScriptObjectRepository(accConfigBridge, "accountConfigNative", true);         
            // Set last, so GetInstance and queued adds see the instance only after its view and
            // bridge are ready.
            _instance = this;
        }

        /// <summary>
        /// Injects fakes into the static state and marks test mode, so it must run before the
        /// constructor for the constructor to keep them. Most handlers are added with +=, so
        /// repeated calls stack them, while SwitchProviderHandler is replaced with =.
        /// </summary>
        public static void SetTestPremise(ICTXBrowserFactory factory, IDispatcher dispatcher, IAccountConfigBridge accountConfigBridge, EventHandler getAllProviders, EventHandler addNewCloudProviderHandler, EventHandler addNewCustomPortalProviderHandler,
            Action<string, string> switchProvider, Action<string, string> createDummyProviderHandler, Action switchToUIForCloud, Action showManageStoresDialogCallback, ConcurrentDictionary<string, IAccountConfigRequestContext> map,
            IAppReceiverWrapper receiver, INativeMethodsWrapper nmw, IAccountMigrationController migrationController, Analytics.ICtxAnalytics analytics)
        {
            isTestInstance = true;
            browserFactory = factory;
            accConfigBridge = accountConfigBridge;
            GetAccountsHandler += getAllProviders;
            AddNewCloudProviderHandler += addNewCloudProviderHandler;
            AddNewCustomPortalProviderHandler += addNewCustomPortalProviderHandler;
            SwitchProviderHandler = switchProvider;
            CreateDummyProviderHandler += createDummyProviderHandler;
            AccountsProviderHandler += showManageStoresDialogCallback;
            TryAgainProviderHandler += switchToUIForCloud;
            requestMap = map;
            Receiver = receiver;
            Dispatcher = dispatcher;
            NativeMethodsWrapper = nmw;
            // A new empty dictionary on each call, so sources added before it are lost and must be
            // added again before the handlers that complete them run.
            taskCompletionSources = new Dictionary<AccountConfigController.TaskCompletionSourceKeys, TaskCompletionSource<string>>();
            accountMigrationController = migrationController;
            ctxAnalytics = analytics;
        }

        //This call simulates a call to Storebrowse sdk to switch provider. 
        private void InvokeSwitchProvider(string switchUsingStoreId = null, string switchUsingConfigUrl = null)
        {
            SwitchProviderHandler?.Invoke(switchUsingStoreId, switchUsingConfigUrl);
        }

        public static IAccountConfigController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Marks the module ready before raising the event, so a ConfigureNewAccountWithoutUI call
        /// made from a handler adds at once instead of queueing again.
        /// </summary>
        public void AccountConfigReady()
        {
            Tracer.AccountConfig.Trace("Account Config is initialized with storage");
            SentryCrashReporting.AddBreadCrumb("Account Config is initialized with storage");
            IsAccountConfigReady = true;
            AccountConfigReadyEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a new GUID request id, serializes the URL and email flags, hands them to the page
        /// through the bridge and shows the Index view. The result arrives later in
        /// OnAddAccountWithoutUIComplete under the same id, which the migration controller matches
        /// against the returned id.
        /// </summary>
        public string AddAccountWithoutUI(string configURL, bool isDiscoveredByEmail = false, string email = "")
        {
            Tracer.AccountConfig.Trace(configURL + " added without UI");
            string requestId = Guid.NewGuid().ToString();
            AddAccountWithoutUIParams addAccountWithoutUIParams = new AddAccountWithoutUIParams { storeUrl = configURL , isDiscoveredByEmail = isDiscoveredByEmail, email = email};
            SentryCrashReporting.AddBreadCrumb("AddaccountwithoutUI invoked for " + configURL);
            accConfigBridge.AddAccountWithoutUI(requestId, JsonConvert.SerializeObject(addAccountWithoutUIParams));
            hostIndexControl.CurrentView = View.Index;
            return requestId;
        }

        /// <summary>
        /// Clears the static state so a later constructor starts fresh. GetAccountsHandler,
        /// SwitchProviderHandler, the add-provider handlers, requestMap and taskCompletionSources
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
            Dispatcher = null;
            accConfigBridge = null;
            IsAccountConfigReady = false;
            accountMigrationController = null;
            CreateDummyProviderHandler = null;
            AccountsProviderHandler = null;
            TryAgainProviderHandler = null;
            AccountConfigReadyEvent = null;
            _instance = null;
        }
      
        /// <summary>
        /// Parses the page's reply. Status "0" means success; any other status carries a payload
        /// with errorCode and errorDescription, whose own payload holds storeURL. Every field is
        /// read without a null check, so a reply missing one throws here.
        /// </summary>
        public void OnAddAccountWithoutUIComplete(string id, string response)
        {
            JObject jResponse = JObject.Parse(response);
            bool isSuccess = false;

            // ToObject<string> also turns a numeric 0 token into "0", so both {"status":"0"} and
            // {"status":0} count as success.
            if (jResponse["status"].ToObject<string>() == "0")
            {
                isSuccess = true;
                Tracer.AccountConfig.Trace("AddAccountWithoutUI was successful");
                hostIndexControl.CurrentView = View.Index;
            }
            else
            {
                // Each payload is parsed again from its text, so it can arrive as a nested object
                // or as a JSON string.
                JObject jResponsePayload = JObject.Parse(jResponse["payload"].ToString());
                JObject jErrorPayload = JObject.Parse(jResponsePayload["payload"].ToString());
                Tracer.AccountConfig.Trace("AddAccountWithoutUI was unsuccessful");
                string storeUrl = jErrorPayload["storeURL"].ToObject<string>();
                
                Tracer.AccountConfig.Error("Error code:" + jResponsePayload["errorCode"].ToObject<string>() +
                    "Error Message: " + jResponsePayload["errorDescription"].ToObject<string>() + "store url:" + storeUrl);

                // Raised with a null sender, and only the store URL is passed out of the failure.
                OnAddAccountWithoutUIError?.Invoke(null, new AddAccountWithoutUIErrorEventArgs
                                                                {
                                                                    StoreUrl = storeUrl,
                                                                });
                hostIndexControl.CurrentView = View.Error;
            }
            // The migration controller matches the id against its own pending request, so both
            // success and failure are reported to it.
            if (Config.AccountMigrationEnabled)
            {
                AccountMigrationController.onAddAccountWithoutUiComplete?.Invoke(this, new AccountMigration.AddAccountStatus { requestId = id, isSuccess = isSuccess });
            }
        }

        /// <summary>
        /// Settings sent to the page at start-up, all as strings. Boolean values go through
        /// ToString and arrive capitalised, for example "True" or "False".
        /// </summary>
        public Dictionary<string, string> GetAccountConfigInitData()
        {
            return new Dictionary<string, string>
            {
                {"locale", Config.Locale},
                {"isHttpAllowed", Config.IsHttpAllowed.ToString() },
                {"debugMode", Config.DebugMode.ToString() },
                {"allowCustomPortalConfig", Config.CustomPortalEnabled.ToString() },
                {"allowAppConfigStaging", Config.AppConfigStagingEnabled.ToString() },
                {"brandingName", ConfigUtils.GetBrandName().ToString() },
                {"brandingType", ConfigUtils.GetBrandingType().ToString()},
                {"appConfigEnabled", Config.GlobalAppConfigEnabled.ToString() }
            };
        }

        /// <summary>
        /// Saves the current view before switching to AddAccount, so CloseAddAccountView can return
        /// to it.
        /// </summary>
        public void StartAddAccountFlow()
        {
            SentryCrashReporting.AddBreadCrumb(string.Format("Rendering New Add Account View with AllowAddStore={0} and CustomPortalEnabled= {1}", Config.AllowAddStore, Config.CustomPortalEnabled));
            Tracer.AccountConfig.Trace("Start Addaccount flow inside account config");
            hostIndexControl.PreserveViewBeforeAddAccount();
            accConfigBridge.startAddAccountFlow();
            hostIndexControl.CurrentView = View.AddAccount;
        }

        /// <summary>
        /// Only the exact, case-sensitive name "webui" switches the host view; any other name is
        /// passed back to the page.
        /// </summary>
        public void SwitchView(string viewName)
        {
            Tracer.AccountConfig.Trace("SwitchView called on webmodules to " + viewName);

            if (viewName == "webui")
            {
                // Switching views via JS is a very special stuff. The whole app needs to
                // be switched to that view in this case.
                // Why? It is found that if the new site injects its own controller into
                // WPF side, switching back to Index WPF view does not reset the DialogStore
                // in WPF side, leading to possible redirection back to new site with the
                // newly injected controller. This causes sandbox to reset _hasLaunched, 
                // which leads to another injection from dialog_host.html. Finally added
                // store is never saved.
                Tracer.AccountConfig.Trace("Switching the view to WebUI");
                hostIndexControl.CurrentView = View.WebUI;
            }
            else
            {
                accConfigBridge.switchView(viewName);
            }
        }

        /// <summary>
        /// Returns at once. The handler runs on the thread pool and is expected to call
        /// AccountsPopulated with the same event args, as the test handler in this code does; only
        /// that call sends the accounts to the page.
        /// </summary>
        public void GetAccounts(string id)
        {
            Task.Run(() =>
           {
               try
               {
                   //Trigger GetAccountsHandler which will get all accounts from sandbox
                   Tracer.AccountConfig.Trace("GetAccounts called with id " + id);
                   GetAccountsHandler?.Invoke(this, new GetAccountsEventArgs { Id = id });
               }
               catch (Exception e)
               {
                   Tracer.AccountConfig.Error("Exception occured in GetAccounts: " + e.ToString() + " ");
                   SentryCrashReporting.AddBreadCrumb("Exception occured in GetAccounts " + e.Message);
                   // Reports a handler exception to a waiter on GETACCOUNTS. In production the
                   // dictionary is null and the error is only logged.
                   taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.GETACCOUNTS]?.TrySetException(e);
               }
           });
        }

        /// <summary>
        /// Sends the serialized account list to the page under the request id, then completes
        /// GETACCOUNTS with "AccountsPopulated". An e of another type throws on the cast and is
        /// reported through the catch.
        /// </summary>
        public void AccountsPopulated(object sender, EventArgs e)
        {
            try
            {
                string id = ((GetAccountsEventArgs)e).Id;
                string responseJson = JsonConvert.SerializeObject(((GetAccountsEventArgs)e).AccountsString);
                Tracer.AccountConfig.Trace("onGetAccountsComplete being invoked for id " + id + ", response " + responseJson);
                //Trigger onGetAccountsComplete which will trigger a pub event. This response will be consumed by cachemanager
                accConfigBridge.onGetAccountsComplete(id, responseJson);
                taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.GETACCOUNTS]?.TrySetResult("AccountsPopulated");
            }
            catch (Exception ex)
            {
                Tracer.AccountConfig.Error("Exception occured in AccountsPopulated  " + ex.ToString() + " ");
                SentryCrashReporting.AddBreadCrumb("Exception occured in AccountsPopulated");
                taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.GETACCOUNTS]?.TrySetException(ex);
            }
        }

        /// <summary>
        /// Brings the window back on the caller's thread, then parses the parameters on the thread
        /// pool and hands them to AddNewCloudProviderHandler. The result returns separately through
        /// StartCloudStoreFlowCallback.
        /// </summary>
        public void StartCloudStoreFlow(string id, string paramsJson)
        {
            hostIndexControl.RestoreWindowToAppropriateState(restoreWithoutForegrounding: false);
            Task.Run(() =>
            {
                try
                {
                    JObject jParams = JObject.Parse(paramsJson);
                    Tracer.AccountConfig.Trace("StartCloudStoreFlow called with id " + id + " and params " + paramsJson);
                    {
                        // endpointsInfo and parsedAccountsXML must be string-to-string maps,
                        // rawAccountsXML is kept as text and idpClientConfig as a raw token. A
                        // missing key becomes null through ?. instead of throwing.
                        AddNewCloudProviderHandler?.Invoke(this, new AddNewCloudProviderEventArgs {
                            Id = id,
                            DiscoveryEndpointsJson = jParams["endpointsInfo"]?.ToObject<IDictionary<string,string>>(),
                            RoamingAccountsEndpointsJson = jParams["parsedAccountsXML"]?.ToObject<IDictionary<string, string>>(),
                            RawRoamingAccountsResponse = jParams["rawAccountsXML"]?.ToString(),
                            IdpClientConfig = jParams["idpClientConfig"]
                        });
                        // Completed after the handler returns, which may be after the handler has
                        // already sent the callback.
                        taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.CLOUDFLOW]?.TrySetResult("StartCloudStoreFlow");
                    }
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error("Exception occured in StartCloudStoreFlow: " + ex.ToString() + " ");
                    SentryCrashReporting.AddBreadCrumb("Exception occured in StartCloudStoreFlow " + ex.Message);
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.CLOUDFLOW]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Maps the type to a ConfigType case-insensitively ("url",
        /// "StoreURLWithoutCertValidation", "email"); any other text becomes UNKNOWN. It then
        /// records the id and asks the Receiver to configure the URL. A missing url or type key
        /// throws on ToObject and is reported through the catch.
        /// </summary>
        public void StartLegacyStoreFlow(string id, string paramsJson)
        {
            Task.Run(() =>
            {
                try
                {
                    Tracer.AccountConfig.Trace("StartLegacyStoreFlow[" + id + "] invoked with params : " + paramsJson);

                    JObject jParams = JObject.Parse(paramsJson);
                    string url = jParams["url"].ToObject<string>();
                    string type = jParams["type"].ToObject<string>();
                    ConfigType configType = ConfigType.UNKNOWN;
                    if (string.Equals(type, "url", StringComparison.OrdinalIgnoreCase))
                    {
                        configType = ConfigType.URL;
                    }
                    else if (string.Equals(type, "StoreURLWithoutCertValidation", StringComparison.OrdinalIgnoreCase))
                    {
                        configType = ConfigType.STORE_URL_WITHOUTCERTVALIDATION;
                    }
                    else if (string.Equals(type, "email", StringComparison.OrdinalIgnoreCase))
                    {
                        configType = ConfigType.EMAIL;
                    }
                    
                    SentryCrashReporting.AddBreadCrumb(string.Format("Starting Legacy store flow for {0} with ConfigType {1}", url, configType));
                    Tracer.AccountConfig.Trace("StartLegacyStoreFlow called with id : " + id + " for account: " + url);

                    {
                        // Recorded before ConfigureCR, so the id is already present when
                        // HandleConfigCRResponse removes it.
                        PreservedRequestId.Add(id);
                        // Allows the first process named Receiver to bring its own window to the
                        // foreground during configuration; when none is running, the step is
                        // skipped.
                        Process[] processes = Process.GetProcessesByName("Receiver");
                        if (processes != null && processes.Length > 0)
                        {
                            Receiver.AllowSetForegroundWindow(processes[0].Id);
                        }
                        // The config type is ORed into the flags argument, and the window handle
                        // and request id are passed so the reply can be matched to this request.
                        Receiver.ConfigureCR(url, 8192 | (int)configType, WpfWindowHandle.ToInt32(), id);
                        taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetResult("StartLegacyFlow");
                    } 
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error("Exception occured in StartLegacyStoreFlow: " + ex.ToString() + " ");
                    SentryCrashReporting.AddBreadCrumb("Exception occured in StartLegacyStoreFlow " + ex.Message);
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetException(ex);
                }
            });
        }

        public void StartCustomPortalFlow(string id, string jsonParams)
        {
            Task.Run(() =>
            {
                try
                {
                    JObject jParams = JObject.Parse(jsonParams);
                    Tracer.AccountConfig.Trace("StartCustomPortalFlow called with id " + id + " and params " + jsonParams);
                    {
                        AddNewCustomPortalProviderHandler?.Invoke(this, new AddNewCustomPortalProviderEventArgs
                        {
                            Id = id,
                            Url = jParams["storeUrl"]?.ToString(),
                        });

                        //This will tell sandbox to add the notFinalInstall store after getting it from nonedit settings
                        SentryCrashReporting.AddBreadCrumb(string.Format("Adding Custom Portal store for {0}", jParams["storeUrl"]));
                        taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.CUSTOMPORTAL]?.TrySetResult("StartCustomPortalFlow");
                    }
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error("Exception occured in StartCustomPortalFlow: " + ex.ToString() + " ");
                    SentryCrashReporting.AddBreadCrumb("Exception occured in StartCustomPortalFlow " + ex.Message);
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.CUSTOMPORTAL]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// Receiver's reply to a legacy configure request. A blank id only completes LEGACYFLOW
        /// with "requestIdMissing" and sends nothing to the page. Otherwise the status selects the
        /// payload: 0 picks an account, 11 answers success with no accounts, 14 fails with the
        /// certificate common name, and anything else fails with its enum name.
        /// </summary>
        public void HandleConfigCRResponse(int errorStatus, string requestID)
        {
            Task.Run(() =>
            {
                try
                {
                    Tracer.AccountConfig.Trace(string.Format("HandleConfigCRResponse called by Receiver errorStatus : {0}", errorStatus));
                    SentryCrashReporting.AddBreadCrumb(string.Format("HandleConfigCRResponse called by Receiver errorStatus : {0}", errorStatus));
                    AccountConfigCallbackResponse payload = null;
                    var id = requestID;

                    // The id is removed before the blank check because Remove is not called for a
                    // blank id and the blank case returns early.
                    if (!string.IsNullOrWhiteSpace(id))
                    {
                        PreservedRequestId.Remove(id);
                    }

                    if (string.IsNullOrWhiteSpace(id))
                    {
                        Tracer.AccountConfig.Error("No preserved requestID found for status from Receiver : " + errorStatus);
                        taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetResult("requestIdMissing");
                        return; // Do not call callback for this requring entry      
                    }
                    else if (errorStatus == (int)ErrorStatus.SUCCESS)
                    {
                        // Relies on ProcessAccountInfoFromReceiver having run first for this
                        // request, since it reads accountInfo and SelectedAccount.
                        payload = PickAndAddAccountFromAccountsList();
                    }
                    else if (errorStatus == (int)ErrorStatus.STOREURLSUCCESS)
                    {
                        // Success but account already exists in CWA. Hence only idpInfo in response and Accounts info list is empty
                        payload = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new LegacyStoreCallbackPayload
                        { accounts = new List<Account>() });
                        // Clients are notified and the window restored only in this branch; the
                        // other branches leave both to later steps.
                        Receiver.SendNotificationToClients();
                        hostIndexControl.RestoreWindowToAppropriateState(false);
                    }
                    else if (errorStatus == (int)ErrorStatus.SHOWCERTWARNING)
                    {
                        Tracer.AccountConfig.Trace("Common Name of Certificate is : {0}", certCommonName);
                        payload = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(errorStatus, "AppReceiver returned error " + ((ErrorStatus)errorStatus).ToString(), certCommonName);
                        certCommonName = string.Empty; //AL-1338- Setting common name empty after it has been passed to onLegacyStoreComplete
                    }
                    else
                    {
                        // For example, status 9 produces the message "AppReceiver returned error
                        // URLISNOTREACHABLE".
                        payload = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(errorStatus, "AppReceiver returned error " + ((ErrorStatus)errorStatus).ToString(), "");
                    }

                    string response = JsonConvert.SerializeObject(payload);
                    Tracer.AccountConfig.Trace("onLegacyStoreComplete being invoked for id " + id + ", response " + response);
                    //Trigger onLegacyStoreComplete which will trigger a pub event and continue Add Account process
                    accConfigBridge.onLegacyStoreComplete(id, response);
                    // Completed only after the page has been told, so a waiter that sees
                    // "LegacyFlowComplete" knows the reply was delivered.
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetResult("LegacyFlowComplete");
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error("Exception occured in HandleConfigCRResponse: " + ex.ToString() + " ");
                    SentryCrashReporting.AddBreadCrumb("Exception occured in HandleConfigCRResponse " + ex.Message);
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetException(ex);
                }
            });
        }

        //Called from LegacyStoreSDK.SAccountInfo - processAccountInfoFromReceiver method
        public void ProcessAccountInfoFromReceiver(string accInfo)
        {
            Tracer.AccountConfig.Trace("ProcessAccountInfoFromReceiver " + accInfo);
            // Clears before loading, so accounts from an earlier request cannot mix into this one.
            // SelectedAccount is then taken from the new data and may be blank.
            accountInfo.ClearAccountInfo();
            accountInfo.HandleAccountInfo(accInfo);
            this.SelectedAccount = accountInfo.GetSelectedAccountId();
        }

        /// <summary>
        /// Finishes a legacy add after the user picks. A blank id clears credentials and cancels
        /// configuration; any other id is trusted. Both paths then report success to the page and
        /// restore the window.
        /// </summary>
        public void AddSelectedAccount(string requestId, string ctxAccountId)
        {
            Task.Run(() =>
            {
                Tracer.AccountConfig.Trace("AddSelectedAccount[" + requestId + "] invoked with param ctxAccountId : " + ctxAccountId);
                try
                {
                    if (string.IsNullOrWhiteSpace(ctxAccountId))
                    {
                        InformReceiverToClearCreds();
                    }
                    else
                    {
                        Receiver.TrustAccount(ctxAccountId, true);
                    }

                    //Trigger onAddSelectedAccountComplete which will pub the store to cachemanager and sandbox.
                    accConfigBridge.onAddSelectedAccountComplete(requestId, JsonConvert.SerializeObject(AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(null)));
                    // Runs after the page callback, so the page already has the result when the
                    // window comes forward.
                    this.hostIndexControl.RestoreWindowToAppropriateState(restoreWithoutForegrounding: false);
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetResult("AddSelectedAccount");
                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Error("Exception occured in AddSelectedAccount: " + ex.ToString() + " ");
                    SentryCrashReporting.AddBreadCrumb("Exception occured in AddSelectedAccount " + ex.Message);
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW]?.TrySetException(ex);
                }
            });
        }


        /// <summary>
        /// Decides the reply to a successful legacy request from accountInfo. With no discovered
        /// accounts it fails with NO_TRUSTABLE_ACCOUNT. With a preselected account it trusts that
        /// account and returns an empty list. Otherwise it returns the whole discovered list for
        /// the user to choose from.
        /// </summary>
        private AccountConfigCallbackResponse PickAndAddAccountFromAccountsList()
        {           
            AccountConfigCallbackResponse payload;

            if (accountInfo.GetDiscoveredAccountList().Count == 0)
            {
                Tracer.AccountConfig.Trace("PickAndAddAccountFromAccountsList::DiscoveredList was empty, no account found");
                payload = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(FailureCodes.NO_TRUSTABLE_ACCOUNT, "No account found which can be trusted", "");
            }
            else if (!string.IsNullOrWhiteSpace(this.SelectedAccount))
            {
                Tracer.AccountConfig.Trace("PickAndAddAccountFromAccountsList::SelectedAccount " + this.SelectedAccount + " will be trusted");
                SentryCrashReporting.AddBreadCrumb("PickAndAddAccountFromAccountsList::SelectedAccount " + this.SelectedAccount + " will be trusted");
                // Trusted here, so the page receives an empty list and shows no picker.
                Receiver.TrustAccount(this.SelectedAccount, true);
                payload = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new LegacyStoreCallbackPayload
                { accounts = new List<Account>() });
                this.hostIndexControl.RestoreWindowToAppropriateState(restoreWithoutForegrounding: false);
            }
            else
            {
                Tracer.AccountConfig.Trace("PickAndAddAccountFromAccountsList::DiscoveredList has many entries. User has to pick one");
                SentryCrashReporting.AddBreadCrumb("PickAndAddAccountFromAccountsList::DiscoveredList has many entries. User has to pick one");
                payload = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new LegacyStoreCallbackPayload
                { accounts = accountInfo.GetDiscoveredAccountList() });
            }

            return payload;
        }

        /// <summary>
        /// Carries the cloud handler's result back to the page on the caller's thread; the view
        /// switches to WebUI only on success. The cast throws if e is not
        /// AddNewCloudProviderEventArgs.
        /// </summary>
        public void StartCloudStoreFlowCallback(object sender, EventArgs e)
        {
            string id = ((AddNewCloudProviderEventArgs)e).Id;
            AccountConfigCallbackResponse callbackResponse = ((AddNewCloudProviderEventArgs)e).CallbackResponse;

            if (callbackResponse.status == ResponseStatusEnum.Success)
            {                
                this.hostIndexControl.CurrentView = View.WebUI;
            }

            string response = JsonConvert.SerializeObject(callbackResponse);
            Tracer.AccountConfig.Trace("onCloudStoreComplete being invoked for id " + id + ", response " + response);
            //Trigger onCloudStoreComplete which will trigger a pub event and continue Cloud Add Account process
            accConfigBridge.onCloudStoreComplete(id, response);
        }

        /// <summary>
        /// Same pattern as the cloud callback, with the CustomPortal view on success.
        /// </summary>
        public void StartCustomPortalFlowCallback(object sender, EventArgs e)
        {
            string id = ((AddNewCustomPortalProviderEventArgs)e).Id;
            AccountConfigCallbackResponse callbackResponse = ((AddNewCustomPortalProviderEventArgs)e).CallbackResponse;

            if (callbackResponse.status == ResponseStatusEnum.Success)
            {
                this.hostIndexControl.CurrentView = View.CustomPortal;
            }

            string response = JsonConvert.SerializeObject(callbackResponse);
            Tracer.AccountConfig.Trace("onCustomPortalComplete being invoked for id " + id + ", response " + response);
            // The client notification runs on the thread pool and is not awaited, so the page
            // callback does not wait for it.
            Task.Run(() => {
                Receiver.SendNotificationToClients();
            });
            accConfigBridge.onCustomPortalComplete(id, response);
        }

        /// <summary>
        /// The id is passed as the store id; the config URL argument stays null.
        /// </summary>
        public void SendAction(string id)
        {
            Tracer.AccountConfig.Trace("SendAction called with id "+id);
            InvokeSwitchProvider(id);
        }

        /// <summary>
        /// PerfTimeStamp is Unix milliseconds as text and is converted to local time, so for
        /// example "0" becomes the epoch in local time. Text that is not a number throws from
        /// long.Parse, which is not caught here.
        /// </summary>
        public void PerformanceMeasure(string eventName, string PerfTimeStamp)
        {
            Tracer.AccountConfig.Trace("PerformanceMeasure called with eventName " + eventName + " " + PerfTimeStamp + " ");
            DateTime timestamp = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(PerfTimeStamp)).UtcDateTime.ToLocalTime();
            // Only the two names below map to events; any other name is logged and ignored.
            switch (eventName)
            {
                case "AddAccountForm_Rendered":
                    Shared.EventManager.SendEvent("AddAccountWindowDisplayed", this, new Shared.AddAccountWindowDisplayedEventArgs(timestamp));
                    Tracer.AccountConfig.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": AddAccountWindowDisplayed event fired");
                    break;
                case "AddAccountFlow_Started":
                    Shared.EventManager.SendEvent("AddAccountFlowStarted", this, new Shared.AddAccountFlowStartedEventArgs(timestamp));
                    Tracer.AccountConfig.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": AddAccountFlowStarted event fired");
                    break;
                default:
                    Tracer.AccountConfig.Trace("Event Name " + eventName + " is not part of constants defined in EventManager");
                    break;
            }
        }

        /// <summary>
        /// No-op when no AccountsProviderHandler is set.
        /// </summary>
        public void ShowAccounts()
        {
            Tracer.AccountConfig.Trace("ShowAccounts called ");
            AccountsProviderHandler?.Invoke();
        }

        /// <summary>
        /// No-op when no TryAgainProviderHandler is set.
        /// </summary>
        public void DoTryAgain()
        {
            Tracer.AccountConfig.Trace("DoTryAgain called ");
            TryAgainProviderHandler?.Invoke();
        }

        public void CloseAddAccountView()
        {
            Tracer.AccountConfig.Trace("CloseAddAccountView called");
            this.hostIndexControl.HandleCloseOnAddAccount();
        }

        /// <summary>
        /// Blocks the calling thread until SetResponse answers this id, then returns the response
        /// text. After CleanExit it returns at once with {"status":1,"payload":"..."}, where
        /// payload is the error object serialized a second time.
        /// </summary>
        public string StartDiscoveryRefresh(object sender, EventArgs e)
        {
            if (IsShuttingDown)
                {
                var errorPayload = new Dictionary<string, object> 
                { 
                    { "errorCode", FailureCodes.REFRESH_FLOW_ERROR },
                    { "errorDescription", ACCOUNTCONFIG_REQUEST_ABORTED }
                };

                   var payload = new Dictionary<string, object>
                   {
                       { "status", 1 },
                       { "payload", JsonConvert.SerializeObject(errorPayload) }
                   };                

                return JsonConvert.SerializeObject(payload);
            }

            // A context supplied by the caller is used as given; otherwise a new one is created.
            IAccountConfigRequestContext requestContext = ((GetRefereshDiscoveryDocEventArgs)e).ReqContext ?? new AccountConfigRequestContext(true);
            // Ids must be unique among pending requests, because TryAdd keeps an existing entry
            // and SetResponse only releases the context that is stored in the map.
            requestMap.TryAdd(((GetRefereshDiscoveryDocEventArgs)e).Id, requestContext);
            string id = ((GetRefereshDiscoveryDocEventArgs)e).Id;
            string discoveryUrl = ((GetRefereshDiscoveryDocEventArgs)e).DiscoveryUrl;
            Tracer.AccountConfig.Trace("StartDiscoveryRefresh being invoked for id " + id + ", discoveryUrl " + discoveryUrl);
            //Trigger StartDiscoveryRefresh which will trigger a pub event
            accConfigBridge.startDiscoveryRefresh(id, discoveryUrl);
            // Released by GotResponse in SetResponse; the response text must be set before that
            // call.
            requestContext.WaitForResponse();
            return requestContext.Response;
        }

        //This response is consumed by CloudStoreProvider
        public void OnDiscoveryRefreshComplete(string id, string response)
        {
            Tracer.AccountConfig.Trace("Referesh discovery doc response received for the  Id : " + id);
            SetResponse(id, response);
        }

        /// <summary>
        /// TryRemove makes sure each context is answered once. An unknown or already answered id is
        /// ignored.
        /// </summary>
        public void SetResponse(string id, string response)
        {
            Tracer.AccountConfig.Trace("SetResponse called for the id: " + id);
            IAccountConfigRequestContext ctx;
            if (requestMap.TryRemove(id, out ctx))
            {
                // The response is set before the waiter is released, so StartDiscoveryRefresh
                // reads the new value.
                ctx.Response = response;
                ctx.GotResponse();
            }
        }

        /// <summary>
        /// Parses the store list found by email discovery, creates a provider for each URL with the
        /// email, then switches to the selected URL.
        /// </summary>
        public void SetEmailDiscoveredStoreUrls(string storeUrlWithEmail)
        {
            //Bug fix 1381. Controller pub's a CreateDummyProviderEvt which is consumed by CloudProvider. 
            //This triggers method which will clear the discovery doc definition cache so that we can do a discovery for EDS url.
            Tracer.AccountConfig.Trace("CreateDummyProvider called ");
            DiscoveredStoreWithEmail discoveredStoreObject = JsonConvert.DeserializeObject<DiscoveredStoreWithEmail>(storeUrlWithEmail);
            var urlList = discoveredStoreObject.storeUrls;
            SentryCrashReporting.AddBreadCrumb(string.Format("{0} Email Discovery store added", urlList?.Count));
            // The first entry marked isSelected is used, or entry 0 if none is marked; with three
            // URLs and the second selected, the index is 1. An empty list throws at the index
            // below.
            int selectedStoreUrl = urlList.FindIndex(x => x.isSelected == true);
            if(selectedStoreUrl == -1)
            {
                selectedStoreUrl = 0;
            }
            string selectedProviderUrl = urlList[selectedStoreUrl].storeUrl;
            for (int i = 0; i < urlList.Count; i++)
            {
                CreateDummyProviderHandler?.Invoke(urlList[i].storeUrl, discoveredStoreObject.email);
            }
            // Switches by config URL only, after every provider has been created.
            InvokeSwitchProvider(switchUsingConfigUrl: selectedProviderUrl);
        }

        /// <summary>
        /// Asks the Receiver to drop all credentials by posting a registered message to its message
        /// window, then cancels configuration whether or not the window was found.
        /// </summary>
        private void InformReceiverToClearCreds()
        {
            // A registered message gets the same id in every process that registers the same name,
            // so the receiving window can recognise it.
            int clearAllCredentialsMessage = (int)NativeMethodsWrapper.RegisterWindowMessage("ClearAllCredentials");
            IntPtr hWnd = NativeMethodsWrapper.FindWindow("ReceiverMessageClass", "ReceiverMessageWindow");
            if (hWnd != IntPtr.Zero)
            {
                NativeMethodsWrapper.PostMessage(hWnd, clearAllCredentialsMessage, IntPtr.Zero, IntPtr.Zero);
            }
            Receiver.CancelConfigureCR();
        }

        /// <summary>
        /// Stops new refreshes through IsShuttingDown, drops queued adds, and releases every
        /// blocked StartDiscoveryRefresh caller with a fixed text in place of a real response.
        /// </summary>
        public void CleanExit()
        {
            AccountConfigController.AccountConfigReadyEvent = null;
            IsShuttingDown = true;      // Ensure subsequent requests are returned with a proper chaos error since CleanExit is called.
            Tracer.AccountConfig.Trace("CleanExit was called - aborting all pending requests!!");
            string response = "Clearing the requestMap as CleanExit was called";       

            // Keys of a ConcurrentDictionary are read as a snapshot, so removing entries during
            // the loop does not break it.
            foreach (string id in requestMap.Keys)
            {
                SetResponse(id, response); // SetResponse will remove the call from requestMap
            }
        }

        /// <summary>
        /// accountMigrationController is set by the constructor or by SetTestPremise and is set to
        /// null by Dispose.
        /// </summary>
        public void AddNewWSAccount()
        {
            accountMigrationController.AddNewWSAccount();
        }

        public void SkipWSMigration()
        {
            accountMigrationController.SkipWSMigration();
        }

        public void StartAccountMigrationFlow(string skipCount)
        {
            accConfigBridge.startAccountMigrationFlow(skipCount);
        }

        public IAccountMigrationController GetAccountMigrationInstance()
        {
            return accountMigrationController;
        }

        /// <summary>
        /// On the thread pool, deserializes the request, validates it through the private overload,
        /// and returns either the chosen store URL or MULTIPLECONFIGSTORESFOUND. An exception is
        /// traced with the request id and reported only to VALIDATESETTINGS; the page receives no
        /// callback for it.
        /// </summary>
        public void ValidateConfigSettings(string reqId, string jsonParams)
        {
            Task.Run(() =>
            {
                try
                {
                    ConfigSettingsRequestObject requestObj = JsonConvert.DeserializeObject<ConfigSettingsRequestObject>(jsonParams);
                    var validationResponse = ValidateConfigSettings(requestObj.type, requestObj.address, requestObj.storeUrls);
                    var isValidated = validationResponse.Item1;
                    var validatedStoreUrl = validationResponse.Item2;
                    AccountConfigCallbackResponse payload;
                    // Item1 is the validation flag and Item2 the selected store URL, which is sent
                    // only on success.
                    if (isValidated)
                    {
                        ValidateConfigSettingsCallbackPayload validateSettingsOutputPayload = new ValidateConfigSettingsCallbackPayload();
                        validateSettingsOutputPayload.selectedStoreUrl = validatedStoreUrl;
                        payload = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(
                            validateSettingsOutputPayload);
                    }
                    else
                    {
                        payload = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(
                        (int)AccountConfigController.ErrorStatus.MULTIPLECONFIGSTORESFOUND, "Multiple Config Stores Found", "");
                    }

                    accConfigBridge.onValidateConfigSettingsComplete(reqId, JsonConvert.SerializeObject(payload));
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.VALIDATESETTINGS]?.TrySetResult("ValidateConfigSettings");

                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Trace("Exception validating configsettings for reqId " + reqId);
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.VALIDATESETTINGS]?.TrySetException(ex);
                }

            });
        }

        /// <summary>
        /// On the thread pool, checks the certificate chain and returns success with no payload or
        /// PUBLICCERTIFICATECHAINERROR. As with config validation, an exception sends nothing to
        /// the page.
        /// </summary>
        public void ValidatePublicCertChain(string reqId, string certificate)
        {
            Task.Run(() =>
            {
                try
                {
                    Tracer.AccountConfig.Trace("ValidatePublicCertChain " + certificate);
                    AccountConfigCallbackResponse payload;
                    if (ConfigUtils.VerifyCertificateChain(certificate) == PubCertValidationResultType.SUCCESSFUL)
                    {
                        payload = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(
                            null);
                    }
                    else
                    {
                        payload = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(
                        (int)AccountConfigController.ErrorStatus.PUBLICCERTIFICATECHAINERROR, "Public Certificate Chain Validation Failed", "");
                    }

                    accConfigBridge.onValidatePublicCertChainComplete(reqId, JsonConvert.SerializeObject(payload));
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.VALIDATEPUBLICCERT]?.TrySetResult("ValidatePublicCertChain");

                }
                catch (Exception ex)
                {
                    Tracer.AccountConfig.Trace("Exception validating public certificate chain for reqId " + reqId);
                    taskCompletionSources?[AccountConfigController.TaskCompletionSourceKeys.VALIDATEPUBLICCERT]?.TrySetException(ex);
                }
            });
        }

        /// <summary>
        /// A type of "url", in any case, selects the URL scheme and anything else does not; a null
        /// type throws. The tuple comes straight from ConfigUtils.FetchAppConfigSettings.
        /// </summary>
        private (bool, string) ValidateConfigSettings(string type, string address, List<string> urls)
        {
            var isUrlScheme = type.Equals("url", StringComparison.OrdinalIgnoreCase);
            Tracer.AccountConfig.Trace("ValidateConfigSettings " + type + " : " + address);
            return ConfigUtils.FetchAppConfigSettings(address, urls, isUrlScheme);
        }

        /// <summary>
        /// Stores the main window's handle for ConfigureCR calls. The sender must be a
        /// DependencyObject hosted in a Window.
        /// </summary>
        public static void OnMainWindowLoaded(object sender, EventArgs args)
        {
            var windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(System.Windows.Window.GetWindow((DependencyObject)sender));
            AccountConfigController.WpfWindowHandle = windowInteropHelper.Handle;
        }
    }
}
