namespace UpdaterServiceUtility.Models
{
    /// <summary>
    /// Auto-update setting as the native updater helper reports it.
    /// </summary>
    public enum AUTOUPDATE_STATE
    {
        AUTO = 0,
        MANUAL = 1,
        DISABLED = 2
    }
}
