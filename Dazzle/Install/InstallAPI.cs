using Dazzle.Logger;
using Dazzle.ResourceProvider;
using Microsoft.Win32;

namespace Dazzle.Install
{
    public static class InstallAPI
    {
        /// <summary>
        /// Uninstalls a locally installed app: its registration under HKCU (the resource's
        /// LocalRegistryKey) is removed.
        /// </summary>
        public static void Uninstall(LocalResource resource)
        {
            Tracer.CleanUp.Trace("Uninstall {0} from {1}", resource.RID, resource.LocalRegistryKey);
            Registry.CurrentUser.DeleteSubKeyTree(resource.LocalRegistryKey, false);
        }
    }
}
