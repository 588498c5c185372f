// Stand-in for the app's config-management SDK, which reads the admin settings that a config
// service sends: here the settings are read from a local JSON file, keyed by the store's service
// record id: { "<id>": { "wsMigrationUrl": "https://...", "sfValidToDate": "2027-01-31" } }.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;

namespace CWAConfigManager
{
    public interface ICtxAccountMigrationSetting
    {
        /// <summary>
        /// The workspace URL the store moves to, or an empty string.
        /// </summary>
        string GetWSMigrationURL(string serviceRecordId);

        /// <summary>
        /// False when no valid-to date is set for the store.
        /// </summary>
        bool GetSFValidToDate(string serviceRecordId, out DateTime validToDate);
    }

    public interface ICtxFTUProcessorStub
    {
    }

    public class CtxAccountMigrationSetting : ICtxAccountMigrationSetting
    {
        private readonly string settingsFile;

        public CtxAccountMigrationSetting(string settingsFile)
        {
            this.settingsFile = settingsFile;
        }

        private JToken Setting(string serviceRecordId, string name)
        {
            if (serviceRecordId == null || !File.Exists(settingsFile))
                return null;
            return JObject.Parse(File.ReadAllText(settingsFile))[serviceRecordId]?[name];
        }

        public string GetWSMigrationURL(string serviceRecordId)
        {
            return (string)Setting(serviceRecordId, "wsMigrationUrl") ?? string.Empty;
        }

        public bool GetSFValidToDate(string serviceRecordId, out DateTime validToDate)
        {
            validToDate = DateTime.MinValue;
            string date = (string)Setting(serviceRecordId, "sfValidToDate");
            return date != null && DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out validToDate);
        }
    }
}

namespace Settings
{
    public interface ICtxSettingsStub
    {
    }
}
