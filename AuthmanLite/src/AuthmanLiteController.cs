/*
 * Drives an authentication layer hosted in two embedded browsers: a main view whose page script
 * reaches a bridge object, and a login view placed in the host's login grid. Each native request
 * gets a fresh GUID id and is stored with an AMLRequestContext in a static map. It is then
 * forwarded through the main bridge, and it completes when a callback such as SetResponse removes
 * the id and signals the context. A login runs ShowLoginWindow, then OnLoadingStateChanged when
 * loading finishes, then ExitLoginPage or HostWindowClosed, with IsAMLWindowOpen blocking
 * overlapping logins. Most state is static and tied to the last constructed instance; CleanExit
 * aborts pending requests and Dispose clears the statics.
 */
using Dazzle;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Browsers;
using Dazzle.Browsers.CustomEventHandler;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SentryCrashReportingHelper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Shared;

namespace AuthmanLite
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AuthmanLiteController : IAuthmanLiteController
    {
        /// <summary>
        /// Static, and built only when null, so it outlives an instance until Dispose clears it;
        /// SetTestPremise can preset it.
        /// </summary>
        private static IAuthmanliteMainBridge amlMainBridge;
        private static AuthmanliteLoginBridge amlLoginBridge;
        public static ICTXBrowserFactory browserFactory;
        private IHostIndexControls hostIndexControl;
        public static bool isTestInstance = false;
        /// <summary>
        /// Set at the end of the constructor and cleared by Dispose; GetInstance and
        /// IsAMLWindowOpen read it.
        /// </summary>
        private static IAuthmanLiteController _instance = null;
        public static ICryptography cryptography;
        public static bool isCurrentProviderAllAccounts = false;
        private static bool isAMLWindowOpen = false;
        private readonly string _friendlyName;
        /// <summary>
        /// Pending requests keyed by GUID string. An entry is added before the bridge call and
        /// removed by the callback that completes it, so each id completes at most once.
        /// </summary>
        private static ConcurrentDictionary<string, IAMLRequestContext> requestMap;
        private string webViewType;
        /// <summary>
        /// Set only by CleanExit and reset nowhere here. Once set, request methods return an abort
        /// code or false at once, and the clear methods do nothing.
        /// </summary>
        public static bool IsShuttingDown;


        public ICtxWebBrowser AuthmanliteMainView { get; set; }

        public ICtxWebBrowser AuthmanliteLoginView { get; set; }

        /// <summary>
        /// Host visibility captured when the login page opens and restored when it closes.
        /// </summary>
        public WindowVisibilityState StoredHostWindowVisibilityState { get; set; }

        public Grids StoredGridBeforeLogin = Grids.Home;

        public string referenceUri { get; set; }

        public static IDispatcher Dispatcher { get; set; }

        /// <summary>
        /// Reads false when no instance exists or config does not support AuthmanLite, even if the
        /// backing flag is still true; the setter writes only the flag.
        /// </summary>
        public static bool IsAMLWindowOpen
        {
            get 
            {
                return (_instance != null) && (Config.AuthmanLiteSupported) && isAMLWindowOpen;
            }
            private set 
            {
                isAMLWindowOpen = value;
            }
        }

        public bool IsAuthmanLiteReady { set; get; }
        public event EventHandler AuthmanLiteReadyEvent;
        public event EventHandler RefreshFlowTriggeredEvent;

        public bool IsSilentLoginInProgress {  get; set; }

        /// <summary>
        /// Call before the constructor: isTestInstance makes the constructor keep these injected
        /// objects instead of building real ones.
        /// </summary>
        public static void SetTestPremise(ICTXBrowserFactory factory, IDispatcher dispatcher, ConcurrentDictionary<string, IAMLRequestContext> map
            , IAuthmanliteMainBridge authmanliteMainBridge, ICryptography cryptography)
        {
            isTestInstance = true;
            browserFactory = factory;
            requestMap = map;
            Dispatcher = dispatcher;
            amlMainBridge = authmanliteMainBridge;
            AuthmanLiteController.cryptography = cryptography;
        }

        /// <summary>
        /// In test mode _friendlyName stays null, and the injected factory, map, dispatcher and
        /// cryptography are used as they are.
        /// </summary>
        public AuthmanLiteController(IHostIndexControls wpfRoot, ICtxWebBrowser mainView, ICallsToJavascript mainView_comms, Browsers.IBrowserEnvironment browserEnvironment)
        {
            if (!isTestInstance)
            {
                browserFactory = new CTXBrowserFactory();
                requestMap = new ConcurrentDictionary<string, IAMLRequestContext>();
                Dispatcher = CurrentDispatcherWrapper.Instance;
                AuthmanLiteController.cryptography = new Cryptography(Config.StoreAuthenticationTokens ? Dazzle.BaseClassLibrary.ProtectionMode.Enabled : Dazzle.BaseClassLibrary.ProtectionMode.Disabled);
                this._friendlyName = "AuthmanliteLoginView";

                Tracer.AML.Trace("Initializing authmanLite module...");
            }

            this.AuthmanliteLoginView = browserFactory.GetBrowser(browserEnvironment, _friendlyName);
            this.AuthmanliteMainView = mainView;
            this.hostIndexControl = wpfRoot;

            // Reuses an existing bridge, such as one preset by SetTestPremise or one left by an
            // earlier instance that was never disposed.
            amlMainBridge = amlMainBridge ?? new AuthmanliteMainBridge(this, mainView_comms, cryptography);

            // Page script in the main view reaches this bridge as ctxsNative; the login bridge is
            // exposed as external below.
            this.AuthmanliteMainView.SetJavaScriptObjectRepository(amlMainBridge, "ctxsNative", true);

            var loginPageCommunication = new CallsToJavascript(AuthmanliteLoginView);

            amlLoginBridge = amlLoginBridge ?? new AuthmanliteLoginBridge(this, loginPageCommunication, new DeviceIdHelper());

            this.AuthmanliteLoginView.SetJavaScriptObjectRepository(amlLoginBridge, "external", false);

            // The login view is added to the LoginPage grid now and shown later by setting
            // CurrentView.
            this.hostIndexControl.InitialiseViewProperties(this.AuthmanliteLoginView.GetUIElement, System.Windows.Visibility.Visible);
            this.hostIndexControl.AddElementToGrid(this.AuthmanliteLoginView.GetUIElement, Grids.LoginPage);

            _instance = this;

            // No loading handler is attached yet, so this blank load does not mark the login
            // window open.
            this.AuthmanliteLoginView.LoadURL("about:blank");
        }

        /// <summary>
        /// Response is stored before signalling, so a released caller always sees it. Unknown ids,
        /// such as ones already completed or aborted by CleanExit, are ignored.
        /// </summary>
        public void SetResponse(string id, IAMLResponse amlResponse)
        {
            Tracer.AML.Trace(TraceKind.Info, "SetResponse called for id : " + id);
            IAMLRequestContext context;
            if (requestMap.TryRemove(id, out context))
            {
                context.Response = amlResponse;
                context.GotResponse();
            }
        }

        /// <summary>
        /// Releases the waiter without touching Response.
        /// </summary>
        public void SetLoggedOffComplete(string id)
        {
            IAMLRequestContext context;
            if (requestMap.TryRemove(id, out context))
            {
                context.GotResponse();
            }
        }

        public void SetLoggedOnState(string id, string response)
        {
            Tracer.AML.Trace(TraceKind.Info, "SetLoggedOnState called for id : " + id);
            IAMLRequestContext context;
            if (requestMap.TryRemove(id, out context))
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case, turns null into
                // false and throws FormatException on other text.
                context.LoggedOnState = Convert.ToBoolean(response);
                context.GotResponse();
            }
        }

        /// <summary>
        /// Returns the most recently constructed controller, or null before construction and after
        /// Dispose.
        /// </summary>
        public static IAuthmanLiteController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Blocks the calling thread until SetResponse or CleanExit completes the new id.
        /// </summary>
        public IAMLResponse SendReceive(string requestParamsString, string body, string headers, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                // Enum ToString gives the name "AML_REQUEST_ABORTED", not -1.
                return new AMLResponse() { ErrorCode = AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED.ToString() };
            }
            var amlRequestContext = reqContext ?? new AMLRequestContext(true);
            var id = GenerateRequestId();
            // Registered before the bridge call, so a reply that arrives immediately still finds
            // its context.
            requestMap.TryAdd(id, amlRequestContext);
            Tracer.AML.Trace(TraceKind.Info, "SendReceive id : " + id);
            amlMainBridge.SendReceive(requestParamsString, body, headers, id);
            amlRequestContext.WaitForResponse();

            return amlRequestContext.Response;
        }

        public async Task<IAMLResponse> SendReceiveAsync(string requestParamsString, string body, string headers, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return new AMLResponse() { ErrorCode = AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED.ToString() };
            }
            // A non-blocking context lets the caller await a task that GotResponse completes
            // instead of blocking a thread.
            var amlRequestContext = reqContext ?? new AMLRequestContext(false);
            var id = GenerateRequestId();
            requestMap.TryAdd(id, amlRequestContext);
            Tracer.AML.Trace(TraceKind.Info, "SendReceiveAsync id : " + id);
            amlMainBridge.SendReceive(requestParamsString, body, headers, id);
            return await amlRequestContext.WaitForResponseCompletion();
        }

        /// <summary>
        /// Same flow as SendReceive, but forwarded through the bridge's SendReceiveWithToken.
        /// </summary>
        public IAMLResponse SendReceiveWithToken(string requestParamsString, string body, string headers, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return new AMLResponse() { ErrorCode = AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED.ToString() };
            }
            var amlRequestContext = reqContext ?? new AMLRequestContext(true);
            var id = GenerateRequestId();
            requestMap.TryAdd(id, amlRequestContext);
            Tracer.AML.Trace(TraceKind.Info, "SendReceiveWithToken id : " + id);
            amlMainBridge.SendReceiveWithToken(requestParamsString, body, headers, id);
            amlRequestContext.WaitForResponse();

            return amlRequestContext.Response;
        }

        /// <summary>
        /// A new GUID string per request keeps concurrent requests apart in requestMap.
        /// </summary>
        private String GenerateRequestId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Runs for every finished load while the handler is attached. The work goes through the
        /// dispatcher because it changes host UI state.
        /// </summary>
        public void OnLoadingStateChanged(object sender, CtxLoadingStateChangedEventArgs args)
        {
            if (args.IsLoading == false)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    this.hostIndexControl.WindowVisibilityState = new WindowVisibilityState() { IsOnScreen = true };
                    this.hostIndexControl.CurrentView = View.LoginPage;

                    EventManager.SendEvent("AddAccountFlowFinished", this, new AddAccountFlowFinishedEventArgs(DateTime.Now));
                    EventManager.SendEvent("LoginPageLoaded", this, new LoginPageLoadedEventArgs(DateTime.Now));
                    Tracer.AML.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: LoginPageLoaded, AddAccountFlowFinished events fired");

                    // Already true from ShowLoginWindow; set again once the page is visible.
                    IsAMLWindowOpen = true;
                    hostIndexControl.StartTryOfflineBannerTimer();
                }
                ));
            }
        }
        
        public void ShowLoginWindow(string url, string refUri, string webViewType)
        {
            // A second call while a login is open loads nothing.
            if (IsAMLWindowOpen)
            {
                return;
            }
            referenceUri = refUri;
            // Marked open at once, so a request made while the login page still loads is ignored too.
            IsAMLWindowOpen = true;
            // These handlers are detached by ClearFlagAndEventHandler, and the open-window guard
            // keeps them from being attached twice.
            this.AuthmanliteLoginView.LoadingStateChanged += OnLoadingStateChanged;
            this.AuthmanliteLoginView.OnOIDCAuthCompleteEvent += OnOIDCAuthCompletedEventArgs;
            this.webViewType = webViewType;
            // Saved so HideLoginWindow can put the host window back as it was.
            StoredHostWindowVisibilityState = hostIndexControl.WindowVisibilityState;
            Tracer.AML.Trace(TraceKind.Info, $"Call to show login window, url : {UrlHandler.GetUrlForLogs(url)}, hostvisibility before login : {StoredHostWindowVisibilityState.IsOnScreen}");
            EventManager.SendEvent("LoginStarted", this, new LoginStartedEventArgs(DateTime.Now, refUri));
            Tracer.AML.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: LoginStarted event fired");
            this.AuthmanliteLoginView.RecordNavigationUrls = true;
            this.AuthmanliteLoginView.LoadURL(url);
            hostIndexControl.UpdateStoreNameAndUrl(refUri);
            SentryCrashReporting.AddBreadCrumb("Login page rendered for url " + UrlHandler.GetUrlForLogs(url), "SelfService",SentryCrashReporting.BreadcrumbLevel.Info);
        }

        /// <summary>
        /// Treats completion of the OIDC flow as a successful login and passes the completion URL
        /// as the state context.
        /// </summary>
        private void OnOIDCAuthCompletedEventArgs(object sender, OidcAuthCompletedEventArgs e)
        {
            this.ExitLoginPage(e.Url, LoginPageAction.LoggedIn);
        }

        /// <summary>
        /// Acts only while a login is open. Unlike HideLoginWindow, it informs the bridge and
        /// clears state without changing the view or visibility and without firing login events.
        /// </summary>
        public void HostWindowClosed(String stateContext)
        {
            if (!IsAMLWindowOpen)
                return;
            amlMainBridge.InformAMLAboutExit(stateContext, referenceUri, webViewType);
            ClearFlagAndEventHandler();
        }

        /// <summary>
        /// Detaches the login view handlers so later loads, such as HideLoginWindow's blank page,
        /// do not reopen the window. It then clears the flag and the stored URI.
        /// </summary>
        private void ClearFlagAndEventHandler()
        {
            this.AuthmanliteLoginView.LoadingStateChanged -= OnLoadingStateChanged;
            this.AuthmanliteLoginView.OnOIDCAuthCompleteEvent -= OnOIDCAuthCompletedEventArgs;
            IsAMLWindowOpen = false;
            referenceUri = null;
        }

        public void HideLoginWindow(LoginPageAction action)
        {
            ClearFlagAndEventHandler();
            // Example: LoggedOut, with isCurrentProviderAllAccounts false and
            // ConfigAccountFromSelfService true, gives AddAccount; LoggedIn, or any of those
            // conditions failing, gives Store.
            hostIndexControl.CurrentView = (action == LoginPageAction.LoggedOut) && !isCurrentProviderAllAccounts && Config.ConfigAccountFromSelfService ? View.AddAccount : View.Store;
            // Handlers are already detached, so this blank load does not trigger
            // OnLoadingStateChanged.
            this.AuthmanliteLoginView.LoadURL("about:blank");
            hostIndexControl.WindowVisibilityState = StoredHostWindowVisibilityState;
            Tracer.AML.Trace(TraceKind.Info, $"Call to hide login window, hostvisibility after login : {StoredHostWindowVisibilityState.IsOnScreen}");
            // Any action other than LoggedIn is reported as LoginFailed.
            if (action == LoginPageAction.LoggedIn)
            {
                EventManager.SendEvent("LoginFinished", this, new LoginFinishedEventArgs(DateTime.Now));
                EventManager.SendEvent("WorkspaceLoadStarted", this, new WorkspaceLoadStartedEventArgs(DateTime.Now));
                Tracer.AML.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: LoginFinished, WorkspaceLoadStarted events fired");
            }
            else
            {
                EventManager.SendEvent("LoginFailed", this, new LoginFailedEventArgs(DateTime.Now));
                Tracer.AML.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: LoginFailed event fired");
            }
            this.AuthmanliteLoginView.RecordNavigationUrls = false;
            SentryCrashReporting.AddBreadCrumb(String.Format("Login page closed with status {0}", action), "SelfService", SentryCrashReporting.BreadcrumbLevel.Info);
        }

        /// <summary>
        /// Inform first: HideLoginWindow clears referenceUri, which InformAMLAboutExit sends to the
        /// bridge.
        /// </summary>
        public void ExitLoginPage(String stateContext, LoginPageAction action)
        {
            Tracer.AML.Trace(TraceKind.Info, "Call to exit login page");
            InformAMLAboutExit(stateContext);
            HideLoginWindow(action);
        }
        public void InformAMLAboutExit(String stateContext)
        {
            amlMainBridge.InformAMLAboutExit(stateContext, referenceUri, webViewType);
        }

        /// <summary>
        /// Waits until the bridge confirms that storage was cleared, then deletes the login view
        /// cookies. An exception is logged and swallowed, and one thrown before DeleteCookies
        /// leaves the cookies in place.
        /// </summary>
        public void ClearState(IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return;
            }
            try
            {
                Tracer.AML.Trace(TraceKind.Info, "Invoking clearStorage AML");
                var id = GenerateRequestId();
                var amlRequestContext = reqContext ?? new AMLRequestContext(true);
                requestMap.TryAdd(id, amlRequestContext);
                amlMainBridge.ClearStorage(id);
                amlRequestContext.WaitForResponse();
                DeleteCookies();
            }
            catch (Exception e)
            {
                Tracer.AML.Trace("Error while clearing state for AML", e);
            }
        }

        /// <summary>
        /// Same pattern as ClearState, but asks the bridge to log off one store; the parameter
        /// hides the referenceUri property.
        /// </summary>
        public void ClearStateForStore(String referenceUri, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return;
            }
            try
            {
                Tracer.AML.Trace(TraceKind.Info, "Invoking clearStorage for particular store AML");
                var id = GenerateRequestId();
                var amlRequestContext = reqContext ?? new AMLRequestContext(true);
                requestMap.TryAdd(id, amlRequestContext);
                amlMainBridge.LogOff(id, referenceUri);
                amlRequestContext.WaitForResponse();
                DeleteCookies();
            }
            catch (Exception)
            {
                Tracer.AML.Trace("Error while clearing state for AML");
            }
        }

        /// <summary>
        /// Sets IsShuttingDown first so later requests return at once, then releases every pending
        /// waiter with one shared abort response.
        /// </summary>
        public void CleanExit()
        {
            AuthmanLiteReadyEvent = null;
            IsShuttingDown = true;
            Tracer.AML.Trace("CleanExit was called - aborting all pending requests ...");
            IAMLResponse response = new AMLResponse() { ErrorCode = AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED.ToString() };
            // ConcurrentDictionary allows enumerating Keys while SetResponse removes entries.
            foreach (var id in requestMap.Keys)
            {
                SetResponse(id, response);
            }
        }
        /// <summary>
        /// Returns false during shutdown. If CleanExit releases the wait, a fresh context's
        /// LoggedOnState stays false, because SetResponse sets only Response.
        /// </summary>
        public bool IsLoggedOnToAuthService(String tokenServiceUrl, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return false;
            }
            var amlRequestContext = reqContext ?? new AMLRequestContext(true);
            var id = GenerateRequestId();
            requestMap.TryAdd(id, amlRequestContext);
            amlMainBridge.IsLoggedOnToAuthService(tokenServiceUrl, id);
            amlRequestContext.WaitForResponse();
            Tracer.AML.Trace(TraceKind.Info, $"IsLoggedOnToAuthService id : {id}, logged on to store: {tokenServiceUrl} with status: {amlRequestContext.LoggedOnState}");
            return amlRequestContext.LoggedOnState;
        }
        /// <summary>
        /// The flag is set before the event is raised, so code that subscribes late can check
        /// IsAuthmanLiteReady instead.
        /// </summary>
        public void AuthmanLiteReady()
        {
            Tracer.AML.Trace("Authmanlite SDK is initialized with storage");
            SentryCrashReporting.AddBreadCrumb("Authmanlite SDK is initialized with storage", "SelfService", SentryCrashReporting.BreadcrumbLevel.Info);
            IsAuthmanLiteReady = true;
            AuthmanLiteReadyEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Fires the refresh-finished and workspace-load events, then hands the store URI and id to
        /// RefreshFlowTriggeredEvent subscribers.
        /// </summary>
        public void RefreshTokenFlowTriggered(string referenceUri, string id)
        {
            Tracer.AML.Trace(TraceKind.Info, "Refresh Token Flow Triggered with id : " + id + ", for store : " + referenceUri);
            EventManager.SendEvent("RefreshTokenFlowFinished", this, new RefreshTokenFlowFinishedEventArgs(referenceUri, DateTime.Now));
            EventManager.SendEvent("WorkspaceLoadStarted", this, new WorkspaceLoadStartedEventArgs(DateTime.Now));
            Tracer.AML.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: RefreshTokenFlowFinished, WorkspaceLoadStarted events fired");
            RefreshFlowTriggeredEvent?.Invoke(this, new RefreshFlowTriggeredEventArgs(referenceUri, id));
        }

        /// <summary>
        /// Forwards accountInfo to the bridge without registering or waiting on a request.
        /// </summary>
        public void SetStoreConfiguration(string accountInfo, IAMLRequestContext reqContext = null)
        {
            amlMainBridge.SetStoreConfiguration(accountInfo);
        }

        private void DeleteCookies()
        {
            this.AuthmanliteLoginView.DeleteCookies();
        }

        /// <summary>
        /// Boolean config values become "True" or "False" through ToString.
        /// </summary>
        public Dictionary<string, string> GetAMLInitData()
        {
            return new Dictionary<string, string>
            {
                { "primaryTokenLifeTime", Config.AMLPrimaryTokenValidity },
                { "secondaryTokenLifeTime", Config.AMLSecondaryTokenValidity },
                { "longLivedTokenSupport", Config.LongLivedTokenSupport.ToString() },
                { "platform", Config.Platform },
                { "saveTokens", Config.StoreAuthenticationTokens.ToString() },
            };
        }

        /// <summary>
        /// Nulls the static state, including both bridges, so the next constructor builds fresh
        /// ones bound to the new instance.
        /// </summary>
        public void Dispose()
        {
            this.hostIndexControl.RemoveElementFromGrid(Grids.LoginPage);
            browserFactory = null;
            requestMap = null;
            Dispatcher = null;
            cryptography = null;
            AuthmanliteLoginView.CloseBrowser();
            amlMainBridge = null;
            amlLoginBridge = null;
            AuthmanLiteReadyEvent = null;
            _instance = null;
        }
    }
}
