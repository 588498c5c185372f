namespace Dazzle.Install
{
    /// <summary>
    /// A shell shortcut (.lnk) file as read from disk.
    /// </summary>
    public interface IShortcut
    {
        /// <summary>
        /// Path of the .lnk file itself.
        /// </summary>
        string Location { get; }

        string TargetPath { get; }

        string Arguments { get; }

        string IconLocation { get; }
    }
}
