/*
 * Creates a new OIDCCustomSchemeHandler per request, whatever browser, frame or scheme is passed;
 * SchemeName holds the scheme string.
 */
using CefSharp;

namespace AuthmanLite
{
    public class OIDCCustomSchemeHandlerFactory : ISchemeHandlerFactory
    {
        public const string SchemeName = "ctxwinamloauth";
        public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            return new OIDCCustomSchemeHandler();
        }
    }
}
