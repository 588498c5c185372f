/*
 * Declares the registry-backed contract for update-install status flags, install and update folder
 * paths, and the periodic update-check interval in milliseconds.
 */
namespace UpdaterServiceUtility
{
    public interface IRegistryValues
    {
        bool IsUpdateInstallComplete();

        bool SetUpdateInstallCompleteStatus(bool isUpdateInstallComplete);

        bool DeleteUpdateInstallCompleteStatus();

        string GetIcaClientInstallationPath();

        string GetUpdateBinariesFolderPath();

        string GetReceiverFolderPath();

        bool IsUpdateInProgress();

        double GetPeriodicUpdateCheckIntervalInMS(string ChannelName);
    }
}
