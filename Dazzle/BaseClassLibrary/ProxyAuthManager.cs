namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// Sign-in for proxies that ask for credentials.
    /// </summary>
    public static class ProxyAuthManager
    {
        /// <summary>
        /// The text shown in the proxy credentials dialog.
        /// </summary>
        public static string AuthDialogDescription { get; set; }
    }
}
