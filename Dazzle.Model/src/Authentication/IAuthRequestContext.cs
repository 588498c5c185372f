namespace Dazzle.Model.Authentication {
    using System;
    using System.Collections.Generic;

    using Obrotro;
    using Obrotro.DeliveryServices.Clients.AuthManager;

    /// <summary>
    /// One context per request; AuthManager keeps no per-request state, so callers must drive the
    /// order of calls.
    /// </summary>
    public interface IAuthRequestContext : IDisposable{
        /*if ReturnCode.INTERACTIVEAUTHINPROGRESS or
        ReturnsCode.INTERACTIVEAUTHPASS returned from Authprepare:
        Usage:
        Call AuthGetHeaders
        where AuthGetHeaders --> this will just return the failure or success code
        since Prepare is invoked, so it will pass Success or failure based
        repeat above till interacutive is in progress
         call,
        if INTERACTIVEAUTHPASS or failure then
        call = AuthReportHttpResponse
        where = This tells credential manager that all the checks are done for this URL
        if you ReportHttpResponse, then only will we cache the creds entered by the user - if you don't report, then we won't keep 
        the creds that the user entered

        AuthPrepare --> to processs the creds
        Once interactive is in process,
        call AuthReportHttpResponse
        which will just cache the creds - don't bother looking at the result, it will definitely come out fine - it will return depnding upon our prexisting responses, but will not prompt the user
        User has to Call this for the login/failed or successful login, so that authmanager can cache the credentials, if we don't call it, we will get "Interactive in process"
        */
        string[] GetHeaders();

        /// <summary>
        /// The URL to send the request to after authentication is applied.
        /// </summary>
        string GetTranslatedUrl();

        /// <summary>
        /// This should be call right before you call Prepare (well, not nec. right before);  programmer must ensure it is being called for every request object, since the authmanager does not keep any internal track of this
        /// </summary>
        void SetReferenceUrl(string referenceurl);

        /// <summary>
        /// Call after SetReferenceUrl; an interactive result means GetHeaders must be polled until
        /// sign-in ends.
        /// </summary>
        AuthenticationResult Prepare();

        /// <summary>
        /// Must be called after the response, or entered credentials are not cached and later calls
        /// keep reporting interactive sign-in in progress.
        /// </summary>
        void ReportHttpResponse(uint responseStatus, IEnumerable<string> headers);

        /// <summary>
        /// Reports a transport failure when no HTTP status was received.
        /// </summary>
        void ReportHttpFailure(HttpFailureReason failReason);
    }
}
