/*
 * Each request for the custom scheme ends the login page as LoggedIn with the request URL, and the
 * request is then cancelled.
 */
using CefSharp;
using Dazzle.BaseClassLibrary;
using Dazzle.Logger;

namespace AuthmanLite
{
    public class OIDCCustomSchemeHandler : ResourceHandler
    {
        public override CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            AuthmanLiteController.GetInstance()?.ExitLoginPage(request.Url, LoginPageAction.LoggedIn);
            return CefReturnValue.Cancel;
        }
    }
}
