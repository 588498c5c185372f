/*
 * Defines named-pipe message shapes: a base carrying the message type, plus update-file-path and
 * installation-exit-code variants.
 */
namespace UpdaterServiceUtility.Models
{
    public class NamedPipeMessage
    {
        public MessageType MessageType;
    }

    public class UpdateMessage : NamedPipeMessage
    {
        public string UpdateFilePath;
    }

    public class InstallationMessage : NamedPipeMessage
    {
        public uint ExitCode;
    }
}
