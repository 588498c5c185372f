/*
 * Holds the app-wide settings as static, settable properties. Each property starts from a default
 * that is computed once, when the class is first used. Most of the paths sit under a Dazzle data
 * folder in the user's local application data. Any code can overwrite a value, and later reads see
 * the new value.
 */
using System;
using System.IO;

namespace Dazzle
{
    /// <summary>
    /// The app's settings, with their defaults under the user's folders.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Static initializers run in textual order, so these two fields must stay above the
        /// properties that use them. If they were moved below, they would still be null when read,
        /// and Path.Combine would throw during type initialization.
        /// </summary>
        private static readonly string LocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        private static readonly string DazzleData = Path.Combine(LocalAppData, "Obrotro", "Dazzle");

        public static string CacheDirectory { get; set; } = Path.Combine(DazzleData, "Cache");

        public static string RawCacheDir { get; set; } = Path.Combine(DazzleData, "RawCache");

        public static string ImageCacheDir { get; set; } = Path.Combine(DazzleData, "ImageCache");

        public static string TempDirectory { get; set; } = Path.Combine(DazzleData, "Temp");

        /// <summary>
        /// Uses the roaming ApplicationData folder, unlike the paths around it, which use local
        /// application data.
        /// </summary>
        public static string SelfServiceAppDataFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obrotro", "SelfService");

        public static string AnthemStoreDirectory { get; set; } = Path.Combine(DazzleData, "Store");

        public static string CommonStubDirectory { get; set; } = Path.Combine(DazzleData, "Stubs");

        public static string BatchFileDir { get; set; } = Path.Combine(DazzleData, "BatchFiles");

        /// <summary>
        /// Built from LocalAppData directly, not under DazzleData.
        /// </summary>
        public static string AnthemInstallDirectory { get; set; } = Path.Combine(LocalAppData, "Obrotro", "SelfService", "Program Files");

        public static string ObrotroRadePnaDll { get; set; } = Path.Combine(LocalAppData, "Obrotro", "ICA Client", "RadePNA.dll");

        /// <summary>
        /// Booleans without an initializer start false; those set to true here start enabled.
        /// </summary>
        public static bool IsRxWeb { get; set; }

        public static bool ConnectionLeasingEnabled { get; set; } = true;

        public static bool ConfigMgrSupportEnabled { get; set; } = true;

        /// <summary>
        /// Read once from the current UI culture (for example "en-US"), so later culture changes
        /// don't reach it unless it is set again.
        /// </summary>
        public static string Locale { get; set; } = System.Globalization.CultureInfo.CurrentUICulture.Name;

        public static bool IsHttpAllowed { get; set; }

        public static bool DebugMode { get; set; }

        public static bool CustomPortalEnabled { get; set; }

        public static bool AppConfigStagingEnabled { get; set; }

        public static bool GlobalAppConfigEnabled { get; set; } = true;

        public static bool AllowAddStore { get; set; } = true;

        public static bool AccountMigrationEnabled { get; set; } = true;

        public static bool AuthmanLiteSupported { get; set; } = true;

        public static bool StoreAuthenticationTokens { get; set; } = true;

        public static bool ConfigAccountFromSelfService { get; set; } = true;

        /// <summary>
        /// Token lifetimes handed to the sign-in module; empty leaves the module's own.
        /// </summary>
        public static string AMLPrimaryTokenValidity { get; set; } = string.Empty;

        /// <summary>
        /// Empty by default, like the primary validity above.
        /// </summary>
        public static string AMLSecondaryTokenValidity { get; set; } = string.Empty;

        public static bool LongLivedTokenSupport { get; set; }

        public static string Platform { get; set; } = "Windows";

        public static string AuthDialogDescription { get; set; } = string.Empty;

        /// <summary>
        /// A brand name set by the administrator; empty for the default branding.
        /// </summary>
        public static string BrandName { get; set; } = string.Empty;
    }
}
