using System;

namespace Dazzle.Browsers.CustomEventHandler
{
    /// <summary>
    /// Raised when the view reaches the OIDC redirect; Url is the full redirect URL.
    /// </summary>
    public class OidcAuthCompletedEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
