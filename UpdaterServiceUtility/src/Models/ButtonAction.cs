namespace UpdaterServiceUtility.Models
{
    /// <summary>
    /// What the notification's button does when clicked.
    /// </summary>
    public enum ButtonAction
    {
        None,
        Reboot,
        OpenSelfService
    }
}
