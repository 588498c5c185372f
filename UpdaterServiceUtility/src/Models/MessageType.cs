namespace UpdaterServiceUtility.Models
{
    /// <summary>
    /// Which NamedPipeMessage subclass a message carries.
    /// </summary>
    public enum MessageType
    {
        Update,
        Installation
    }
}
