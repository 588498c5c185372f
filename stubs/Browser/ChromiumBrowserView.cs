// Stand-in for the app's Chromium-based WPF browser control, whose renderer (Chromium) can't be
// had: a plain WPF ContentControl with no page rendering and no script engine. It keeps the
// objects exposed to script and the navigation record, and reports each load as finished at once.
// Compiled into Dazzle.csproj, since the app's browser factory makes it.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Dazzle.Browsers.CustomEventHandler;

namespace Dazzle.Browsers
{
    public class ChromiumBrowserView : ContentControl, ICtxWebBrowser
    {
        private readonly Dictionary<string, object> scriptObjects = new Dictionary<string, object>();

        public ChromiumBrowserView(global::Browsers.IBrowserEnvironment browserEnvironment, string friendlyName)
        {
            Name = friendlyName ?? string.Empty;
        }

        public UIElement GetUIElement => this;

        public bool RecordNavigationUrls { get; set; }

        public List<string> NavigationUrls { get; } = new List<string>();

        public string Address { get; private set; }

        public event EventHandler<CtxLoadingStateChangedEventArgs> LoadingStateChanged;

        public event EventHandler<OidcAuthCompletedEventArgs> OnOIDCAuthCompleteEvent;

        public void SetJavaScriptObjectRepository(object bridge, string name, bool isAsync)
        {
            scriptObjects[name] = bridge;
        }

        public void LoadURL(string url)
        {
            Address = url;
            if (RecordNavigationUrls)
                NavigationUrls.Add(url);
            LoadingStateChanged?.Invoke(this, new CtxLoadingStateChangedEventArgs { IsLoading = true });
            LoadingStateChanged?.Invoke(this, new CtxLoadingStateChangedEventArgs { IsLoading = false });
        }

        /// <summary>
        /// There is no page script to run.
        /// </summary>
        public void ExecuteScriptAsync(string functionName, params object[] args)
        {
        }

        public void DeleteCookies()
        {
        }

        public void CloseBrowser()
        {
            scriptObjects.Clear();
            Address = null;
        }
    }
}
