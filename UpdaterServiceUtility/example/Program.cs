/*
 * Prints a set of updater readings from RegistryValues and UpdaterHelper. It then encodes a
 * notification built from the command-line arguments and decodes it again to show the round trip.
 * Missing arguments fall back to defaults: channel Release and a sample title, message and button
 * text.
 */
using System;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;
using UpdaterServiceUtility.ProcessLaunch;

namespace UpdaterServiceUtilityExample
{
    /// <summary>
    /// Calls the updater utility on this machine and prints what comes back.
    /// Usage: UpdaterServiceUtilityExample.exe [channel] [title] [message] [button text]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Returns the argument or its fallback. With args {"Beta"}, Arg(0, "Release") gives
            // "Beta" and Arg(1, "Update ready") gives "Update ready".
            string Arg(int i, string fallback) => args.Length > i ? args[i] : fallback;
            var registry = new RegistryValues();
            var helper = new UpdaterHelper();

            Console.WriteLine($"Update check interval (ms): {registry.GetPeriodicUpdateCheckIntervalInMS(Arg(0, "Release"))}");
            Console.WriteLine($"Update install complete: {registry.IsUpdateInstallComplete()}");
            Console.WriteLine($"Update in progress: {registry.IsUpdateInProgress()}");
            Console.WriteLine($"Machine-wide install: {helper.IsPreviousAdminInstall()}");
            Console.WriteLine($"Install path: '{registry.GetIcaClientInstallationPath()}'");
            Console.WriteLine($"Receiver folder: '{registry.GetReceiverFolderPath()}'");
            Console.WriteLine($"Update binaries folder: '{registry.GetUpdateBinariesFolderPath()}'");
            Console.WriteLine($"User is admin: {helper.IsUserAdmin()}");
            // Zero is passed as the policy-info pointer argument.
            Console.WriteLine($"Auto-update state: {helper.GetAutoUpdateState(IntPtr.Zero)}");
            Console.WriteLine($"Show policy pop-up: {helper.IsShowSFPolicyPopUp()}");

            // The button is set to ButtonAction.Reboot, so the decoded line should show Reboot
            // when the round trip works.
            string encoded = NotificationDataProcessing.EncodeNotificationData(Arg(1, "Update ready"), Arg(2, "Restart to finish the update."),
                                                                               Arg(3, "Restart"), ButtonAction.Reboot, false, false);
            Console.WriteLine($"Encoded notification: {encoded}");
            // Decoding may return null, which is printed as "none" rather than dereferenced.
            NotificationData decoded = NotificationDataProcessing.DecodeNotificationData(encoded);
            Console.WriteLine(decoded == null
                ? "Decoded notification: none"
                : $"Decoded notification: '{decoded.Title}' / '{decoded.Message}' / '{decoded.ButtonText}' / {decoded.ButtonAction}");
        }
    }
}
