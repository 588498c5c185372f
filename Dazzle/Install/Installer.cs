using Microsoft.Win32;

namespace Dazzle.Install
{
    /// <summary>
    /// Registers and removes the app's file-type associations under HKCU\Software\Classes.
    /// </summary>
    public class Installer
    {
        /// <summary>
        /// Removes from a file type's key the associations whose ProgID starts with the prefix: its
        /// default handler and its OpenWithProgids entries.
        /// </summary>
        public void RemoveFileTypeAssociationByPrefix(string fileType, string prefix)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + fileType, true))
            {
                if (key == null)
                    return;

                if (key.GetValue("") is string progId && progId.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase))
                    key.DeleteValue("", false);

                using (RegistryKey openWith = key.OpenSubKey("OpenWithProgids", true))
                {
                    foreach (string name in openWith?.GetValueNames() ?? new string[0])
                    {
                        if (name.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase))
                            openWith.DeleteValue(name, false);
                    }
                }
            }
        }
    }
}
