namespace Dazzle.Model {
    /// <summary>
    /// A store the user has added; the members the account migration flow reads and writes.
    /// </summary>
    public interface IProvider {
        string ConfigURL { get; }

        string ServiceRecordId { get; }

        StoreType StoreType { get; }

        WSMigrationState WSMigrationStatus { get; set; }

        string WSMigrationUrl { get; set; }

        uint MigrationSkipCount { get; set; }

        bool IsCloudAccount();
    }
}
