namespace Dazzle.Model.Authentication {
    using System;

    using Obrotro;
    using Obrotro.DeliveryServices.Clients.AuthManager;

    /// <summary>
    /// Owns the AuthManager session; dispose when finished to release it.
    /// </summary>
    public interface IAuthManagerConnection : IDisposable {
        void ClearAllCredentials();

        /// <summary>
        /// Context is the keeper of creds for resource
        /// </summary>
        IAuthRequestContext CreateRequestContext(string url, string displayName, AuthenticationFlags authenticationFlags);

        /// <summary>
        /// Ends the session for all services; LogOffAuthService ends just one token service.
        /// </summary>
        void LogOff();

        void LogOffAuthService(string authTokenServiceUrl);

        void CancelAllCalls();

        IAMHttpRequest CreateAMHttpRequest();

        bool IsLoggedOnToAuthService(string authTokenServiceUrl);

        /// <summary>
        /// This will be invoked on STA thread, so caret can be displayed
        /// </summary>
        event UIStatusChangeDelegate StatusChanged;

        /// <summary>
        /// Returns the result code, and the URL through the ref argument; read the URL only after
        /// checking the result.
        /// </summary>
        AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags authenticationFlags, string optionalReferenceUrl, ref string outTrampolineUrl);

        void SetClientWindow(IntPtr windowHandle);
    }
}
