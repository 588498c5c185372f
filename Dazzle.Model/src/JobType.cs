namespace Dazzle.Model {
    /// <summary>
    /// Type of job for a job entry in the db, can be VersionCheck, Install, Uninstall, Update, Download
    /// </summary>
    public enum JobType {
        /// <summary>
        /// Explicit values step by 10, so new kinds can sit between existing ones without
        /// renumbering stored jobs.
        /// </summary>
        None = 0,
        VersionCheck = 10,
        Install = 20,
        Uninstall = 30,
        Update = 40,
        Download = 50,
    }
}
