using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CWAConfigManager;

namespace Dazzle
{
    /// <summary>
    /// How a store is added: by its URL, by its URL without checking its certificate, or by an
    /// email address. The value goes into the low bits of the configure request's flags.
    /// </summary>
    public enum ConfigType
    {
        UNKNOWN = 0,
        URL = 1,
        EMAIL = 2,
        STORE_URL_WITHOUTCERTVALIDATION = 3
    }

    public enum PubCertValidationResultType
    {
        SUCCESSFUL,
        INVALID_CERTIFICATE,
        CHAIN_NOT_TRUSTED
    }

    public enum BrandingType
    {
        Default,
        Custom
    }

    public static class ConfigUtils
    {
        private const string DefaultSharedStore = @"%LOCALAPPDATA%\Obrotro\ConfigManagement\SharedStore";

        private const string AdminSettingsFile = "AdminSettings.json";

        private static string sharedStoreFolder = Utils.ExpandEnvironmentVariables(DefaultSharedStore);

        /// <summary>
        /// Points the shared config store at a folder; an empty path picks the user's default store.
        /// </summary>
        public static void CWAShareConfigSdkInit(string storeFolder)
        {
            sharedStoreFolder = Utils.ExpandEnvironmentVariables(string.IsNullOrEmpty(storeFolder) ? DefaultSharedStore : storeFolder);
        }

        /// <summary>
        /// Deletes the shared config store's folder with its files.
        /// </summary>
        public static void DeleteSharedConfigFiles()
        {
            if (Directory.Exists(sharedStoreFolder))
                Directory.Delete(sharedStoreFolder, true);
        }

        /// <summary>
        /// The account-migration settings that the config service sent, as kept in the shared
        /// config store.
        /// </summary>
        public static ICtxAccountMigrationSetting GetAccountMigrationSettingStub()
        {
            return new CtxAccountMigrationSetting(Path.Combine(sharedStoreFolder, AdminSettingsFile));
        }

        public static string GetBrandName() => Config.BrandName;

        public static BrandingType GetBrandingType() => string.IsNullOrEmpty(Config.BrandName) ? BrandingType.Default : BrandingType.Custom;

        /// <summary>
        /// Checks that a certificate (Base64 DER, or PEM) chains to a root this machine trusts.
        /// </summary>
        public static PubCertValidationResultType VerifyCertificateChain(string certificate)
        {
            try
            {
                string base64 = string.Concat(certificate.Split('\n').Select(l => l.Trim()).Where(l => !l.StartsWith("-----")));
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    // Mono reads an empty certificate without complaint; Build then throws.
                    return chain.Build(new X509Certificate2(Convert.FromBase64String(base64))) ? PubCertValidationResultType.SUCCESSFUL : PubCertValidationResultType.CHAIN_NOT_TRUSTED;
                }
            }
            catch (Exception)
            {
                return PubCertValidationResultType.INVALID_CERTIFICATE;
            }
        }

        /// <summary>
        /// Picks the config store for an address among the discovered store URLs: for a URL, the
        /// store on the same host (the URL itself when none was discovered); for an email, any of
        /// them. Valid only when exactly one store is left.
        /// </summary>
        public static (bool, string) FetchAppConfigSettings(string address, List<string> urls, bool isUrlScheme)
        {
            var stores = (urls ?? new List<string>())
                .Where(url => !isUrlScheme || SameHost(url, address))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (isUrlScheme && stores.Count == 0)
                stores.Add(address);
            return stores.Count == 1 ? (true, stores[0]) : (false, string.Empty);
        }

        private static bool SameHost(string url, string address)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri a) && Uri.TryCreate(address, UriKind.Absolute, out Uri b)
                && string.Equals(a.Host, b.Host, StringComparison.OrdinalIgnoreCase);
        }
    }
}
