/*
 * Contract for the controller that the main bridge reports to and that host code uses to drive
 * authentication. It holds readiness as a flag plus an event, the login window and its stored
 * visibility, and the current reference URI. Request methods return IAMLResponse directly or as a
 * Task and take an optional IAMLRequestContext. SetResponse, SetLoggedOnState and
 * SetLoggedOffComplete carry results back under a request id.
 */
using Dazzle.BaseClassLibrary;
using Dazzle.Browsers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AuthmanLite
{
    public interface IAuthmanLiteController
    {
        ICtxWebBrowser AuthmanliteLoginView { get; set; }

        WindowVisibilityState StoredHostWindowVisibilityState { get; set; }

        /// <summary>
        /// The bridge reads this before each outgoing script call; when false, the call waits for
        /// AuthmanLiteReadyEvent.
        /// </summary>
        bool IsAuthmanLiteReady { get; set; }

        event EventHandler AuthmanLiteReadyEvent;

        event EventHandler RefreshFlowTriggeredEvent;

        string referenceUri
        {
            get;
            set;
        }

        bool IsSilentLoginInProgress { get; set; }

        void ClearState(IAMLRequestContext reqContext = null);

        void ClearStateForStore(string referenceUri, IAMLRequestContext reqContext = null);

        void HideLoginWindow(LoginPageAction action = LoginPageAction.Back);

        IAMLResponse SendReceive(string requestParamsString, string body, string headers, IAMLRequestContext context = null);

        Task<IAMLResponse> SendReceiveAsync(string requestParamsString, string body, string headers, IAMLRequestContext context = null);

        IAMLResponse SendReceiveWithToken(string requestParamsString, string body, string headers, IAMLRequestContext context = null);

        void ShowLoginWindow(string url, string refUri, string webViewType);

        void SetResponse(string id, IAMLResponse amlResponse);

        void ExitLoginPage(string stateContext, LoginPageAction action);

        void SetLoggedOffComplete(string id);

        void SetLoggedOnState(string id, string response);

        bool IsLoggedOnToAuthService(string tokenServiceUrl, IAMLRequestContext reqContext = null);

        void CleanExit();

        void HostWindowClosed(string stateContext);

        void AuthmanLiteReady();

        void RefreshTokenFlowTriggered(string referenceUri, string id);

        void SetStoreConfiguration(string accountInfo, IAMLRequestContext reqContext = null);

        Dictionary<string, string> GetAMLInitData();

        void Dispose();

        void InformAMLAboutExit(string stateContext);
    }
}
