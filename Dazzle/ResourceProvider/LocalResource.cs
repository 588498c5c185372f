/*
 * Holds a resource's id and the HKCU subkey it is registered under; InstallAPI.Uninstall traces
 * the id and deletes that subkey tree.
 */
using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// A resource known from its local registration.
    /// </summary>
    public class LocalResource
    {
        public LocalResource(IProvider provider, string rid, SubscriptionState state, string friendlyName, string description,
                             string imageFile, string launchCommandLine, string localRegistryKey, string startmenuFolder,
                             bool showOnDesktop, bool showOnStartmenu, string path, string commandLineArgument, string workingDirectory,
                             bool vPrefer, string appLimit, double leaseVersion)
        {
            RID = rid;
            LocalRegistryKey = localRegistryKey;
        }

        public string RID { get; }

        /// <summary>
        /// Path relative to HKCU; Uninstall deletes the whole tree under it, so it must name the
        /// app's own key.
        /// </summary>
        public string LocalRegistryKey { get; }
    }
}
