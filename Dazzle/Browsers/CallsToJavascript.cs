namespace Dazzle.Browsers
{
    /// <summary>
    /// Calls into the script of the page loaded in a browser view.
    /// </summary>
    public class CallsToJavascript : ICallsToJavascript
    {
        private readonly ICtxWebBrowser browser;

        public CallsToJavascript(ICtxWebBrowser browser)
        {
            this.browser = browser;
        }

        public void invokeScriptAsync(string functionName, params object[] args)
        {
            browser.ExecuteScriptAsync(functionName, args);
        }
    }
}
