namespace Dazzle.Browsers
{
    public interface ICTXBrowserFactory
    {
        /// <summary>
        /// A new browser view for the environment, named for logs by friendlyName.
        /// </summary>
        ICtxWebBrowser GetBrowser(global::Browsers.IBrowserEnvironment browserEnvironment, string friendlyName);
    }

    /// <summary>
    /// Makes the app's Chromium-based browser views.
    /// </summary>
    public class CTXBrowserFactory : ICTXBrowserFactory
    {
        public ICtxWebBrowser GetBrowser(global::Browsers.IBrowserEnvironment browserEnvironment, string friendlyName)
        {
            return new ChromiumBrowserView(browserEnvironment, friendlyName);
        }
    }
}
