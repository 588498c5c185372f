using System;
using System.Windows;
using Dazzle.Browsers.CustomEventHandler;

namespace Dazzle.Browsers
{
    /// <summary>
    /// An embedded browser view of the app's window.
    /// </summary>
    public interface ICtxWebBrowser
    {
        /// <summary>
        /// The view's element, to be placed in the window's grids.
        /// </summary>
        UIElement GetUIElement { get; }

        /// <summary>
        /// While true, the URLs the view navigates to are recorded.
        /// </summary>
        bool RecordNavigationUrls { get; set; }

        event EventHandler<CtxLoadingStateChangedEventArgs> LoadingStateChanged;

        event EventHandler<OidcAuthCompletedEventArgs> OnOIDCAuthCompleteEvent;

        /// <summary>
        /// Exposes an object to the page's script under the given name.
        /// </summary>
        void SetJavaScriptObjectRepository(object bridge, string name, bool isAsync);

        void LoadURL(string url);

        /// <summary>
        /// Runs a script function of the loaded page with the given arguments.
        /// </summary>
        void ExecuteScriptAsync(string functionName, params object[] args);

        void DeleteCookies();

        void CloseBrowser();
    }
}
