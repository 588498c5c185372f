// Stand-in for CefSharp, Chromium's embedding library, which isn't served: only the types and
// members that the OIDC scheme handler and its factory use. Nothing here loads or runs Chromium.
namespace CefSharp
{
    public enum CefReturnValue
    {
        Cancel,
        Continue,
        ContinueAsync
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public interface ICallback
    {
    }

    /// <summary>
    /// Answers a request that a scheme handler factory took on.
    /// </summary>
    public interface IResourceHandler
    {
    }

    public interface ISchemeHandlerFactory
    {
        IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request);
    }

    public class ResourceHandler : IResourceHandler
    {
        /// <summary>
        /// Continue lets the request go on; a handler overrides this to answer or cancel it.
        /// </summary>
        public virtual CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            return CefReturnValue.Continue;
        }
    }
}
