/*
 * Constant property-name strings for global state, so name-keyed code shares one spelling.
 */
namespace Dazzle.Model {
    public static class pGlobalState {
        public const string Providers = "Providers";
        public const string Resources = "Resources";
        public const string PlayLists = "PlayLists";
        public const string DownloadPaused = "DownloadPaused";
    }
}
