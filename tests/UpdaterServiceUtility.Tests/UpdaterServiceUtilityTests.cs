/*
 * Tests the updater utility's registry values, install-path lookup, folder deletion, notification
 * encoding, native helper calls and token access mask. The static constructor points HOME and
 * MONO_REGISTRY_PATH at a per-run temporary root, so machine-wide registry writes and helper files
 * land there. xUnit builds a new instance for each test, so every test records what existed
 * beforehand, and Dispose removes only what that test added. Parallel runs are disabled because
 * all tests share the same static root, environment variables and registry keys.
 */
using System;
using System.IO;
using Microsoft.Win32;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;
using UpdaterServiceUtility.ProcessLaunch;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpdaterServiceUtility.Tests
{
    /// <summary>
    /// Runs for a made-up user and machine: HOME (where the native helper keeps its files) and
    /// HKLM (MONO_REGISTRY_PATH) lie under a temporary folder, set before anything reads them. The
    /// HKCU keys made here are removed at the end.
    /// </summary>
    public class UpdaterServiceUtilityTests : IDisposable
    {
        private const string MakerKey = @"SOFTWARE\Obrotro";
        private const string InstallKey = @"SOFTWARE\Obrotro\Install\ICA Client";
        /// <summary>
        /// The Guid makes a new root for each test run, and every test in the run shares it.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid());
        /// <summary>
        /// Static field initializers run before the static constructor body, so Home is read before
        /// HOME is redirected and still names the real profile. BinariesRoot therefore lies outside
        /// Root, which is why hadBinariesRoot guards its cleanup.
        /// </summary>
        private static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        /// <summary>
        /// This is built from Root directly, so it matches the redirected HOME that the native
        /// helper sees.
        /// </summary>
        private static readonly string HelperFolder = Path.Combine(Root, "home", ".ObrotroReceiverUpdaterHelper");
        private static readonly string BinariesRoot = Path.Combine(Home, "Obrotro");

        static UpdaterServiceUtilityTests()
        {
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "hklm"));
        }

        /// <summary>
        /// These are read when each test's instance is created, before the test touches anything,
        /// so Dispose can tell pre-existing user state from state the test made.
        /// </summary>
        private readonly bool hadUserKey = Registry.CurrentUser.OpenSubKey(MakerKey) != null;
        private readonly bool hadBinariesRoot = Directory.Exists(BinariesRoot);
        private readonly string temp = Path.Combine(Root, "folders");
        private readonly RegistryValues registry = new RegistryValues();

        public UpdaterServiceUtilityTests()
        {
            // The redirected HOME must exist before the helper writes under it. CreateDirectory
            // does nothing if the folder is already there.
            Directory.CreateDirectory(Path.Combine(Root, "home"));
        }

        public void Dispose()
        {
            // The false argument keeps this from throwing when a test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(MakerKey, false);
            if (!hadUserKey)
            {
                Registry.CurrentUser.DeleteSubKeyTree(MakerKey, false);
                // A test's CreateSubKey may have created SOFTWARE in HKCU, so it is removed when
                // empty. If SOFTWARE is missing, ?. yields null, null == 0 is false, and nothing
                // is deleted.
                if (Registry.CurrentUser.OpenSubKey("SOFTWARE")?.SubKeyCount == 0) Registry.CurrentUser.DeleteSubKey("SOFTWARE", false);
            }
            // The profile folder is removed only if this test created it.
            if (!hadBinariesRoot && Directory.Exists(BinariesRoot)) Directory.Delete(BinariesRoot, true);
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        private string MakeInstallFolder(RegistryKey hive, string name)
        {
            // This creates temp/name/Receiver and returns its parent, so the install folder
            // already holds Receiver. For example, "user" gives Root/folders/user.
            string folder = Directory.CreateDirectory(Path.Combine(temp, name, "Receiver")).Parent.FullName;
            using (var key = hive.CreateSubKey(InstallKey)) key.SetValue("InstallFolder", folder);
            return folder;
        }

        [Fact]
        public void UpdateInstallStateFollowsTheStoredValue()
        {
            // Deleting a missing value still reports success, and a missing value reads as
            // complete and not in progress.
            Assert.True(registry.DeleteUpdateInstallCompleteStatus());
            Assert.True(registry.IsUpdateInstallComplete());
            Assert.False(registry.IsUpdateInProgress());

            // In each of the three states checked, IsUpdateInProgress is the inverse of
            // IsUpdateInstallComplete.
            Assert.True(registry.SetUpdateInstallCompleteStatus(false));
            Assert.False(registry.IsUpdateInstallComplete());
            Assert.True(registry.IsUpdateInProgress());

            Assert.True(registry.SetUpdateInstallCompleteStatus(true));
            Assert.True(registry.IsUpdateInstallComplete());
            Assert.False(registry.IsUpdateInProgress());

            Assert.True(registry.DeleteUpdateInstallCompleteStatus());
            // The value is gone, but InstallKey must still exist, or OpenSubKey returns null and
            // GetValue throws.
            Assert.Null(Registry.LocalMachine.OpenSubKey(InstallKey).GetValue("UpdateInstallComplete"));
        }

        [Fact]
        public void CheckIntervalIsDailyHourlyForCanaryAndOverriddenInSeconds()
        {
            // Release and null both get 86,400,000 ms. Canary gets 3,600,000 ms whatever its
            // letter case.
            Assert.Equal(24 * 60 * 60 * 1000, registry.GetPeriodicUpdateCheckIntervalInMS("Release"));
            Assert.Equal(24 * 60 * 60 * 1000, registry.GetPeriodicUpdateCheckIntervalInMS(null));
            Assert.Equal(60 * 60 * 1000, registry.GetPeriodicUpdateCheckIntervalInMS("canary"));

            // A stored seconds value overrides every channel: "7200" becomes 7,200,000 ms.
            using (var key = Registry.LocalMachine.CreateSubKey(MakerKey)) key.SetValue("PeriodicUpdateCheckIntervalInSeconds", "7200");
            Assert.Equal(7200000, registry.GetPeriodicUpdateCheckIntervalInMS("Canary"));
            Assert.Equal(7200000, registry.GetPeriodicUpdateCheckIntervalInMS("Release"));

            // A value that isn't a number is ignored, so Canary falls back to its 3,600,000 ms
            // default.
            using (var key = Registry.LocalMachine.CreateSubKey(MakerKey)) key.SetValue("PeriodicUpdateCheckIntervalInSeconds", "soon");
            Assert.Equal(60 * 60 * 1000, registry.GetPeriodicUpdateCheckIntervalInMS("Canary"));
        }

        [Fact]
        public void InstallPathsComeFromTheUserOrTheMachineInstall()
        {
            Assert.Equal(string.Empty, registry.GetIcaClientInstallationPath());
            Assert.Equal(string.Empty, registry.GetReceiverFolderPath());

            string perUser = MakeInstallFolder(Registry.CurrentUser, "user");
            // An install recorded only in HKCU doesn't count as a previous admin install.
            Assert.False(new UpdaterHelper().IsPreviousAdminInstall());
            Assert.Equal(perUser, registry.GetIcaClientInstallationPath());
            Assert.Equal(Path.Combine(perUser, "Receiver"), registry.GetReceiverFolderPath());

            // When both hives record InstallFolder, the machine-wide entry wins.
            string machineWide = MakeInstallFolder(Registry.LocalMachine, "machine");
            Assert.True(new UpdaterHelper().IsPreviousAdminInstall());
            Assert.Equal(machineWide, registry.GetIcaClientInstallationPath());
            Assert.Equal(Path.Combine(machineWide, "Receiver"), registry.GetReceiverFolderPath());

            Directory.Delete(machineWide, true);
            // Once the machine folder is gone, the result is empty instead of the still-existing
            // per-user folder.
            Assert.Equal(string.Empty, registry.GetIcaClientInstallationPath());
        }

        [Fact]
        public void UpdateBinariesFolderIsNewEachCallUnderTheProfile()
        {
            // Each call returns a distinct path under the real profile.
            string first = registry.GetUpdateBinariesFolderPath();
            Assert.StartsWith(Home, first);
            Assert.NotEqual(first, registry.GetUpdateBinariesFolderPath());
        }

        [Fact]
        public void DeletingFoldersRemovesTheWholeTree()
        {
            var utility = new Utility();
            string tree = Directory.CreateDirectory(Path.Combine(temp, "a", "b")).Parent.FullName;
            File.WriteAllText(Path.Combine(tree, "b", "f.txt"), "x");
            Assert.True(utility.DeleteDirectory(tree));
            Assert.False(Directory.Exists(tree));
            // Deleting a folder that is already gone still reports true.
            Assert.True(utility.DeleteDirectory(tree));

            // The shared download folder sits beside the per-call folders, under the parent of
            // GetUpdateBinariesFolderPath's result.
            string common = Path.Combine(Path.GetDirectoryName(registry.GetUpdateBinariesFolderPath()), Constants.DownloadedBinariesFolder);
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(common).FullName, "setup.exe"), "x");
            utility.CleanCommonDownloadedBinariesFolder();
            Assert.False(Directory.Exists(common));
        }

        [Fact]
        public void NotificationDataRoundTripsAndRejectsBadInput()
        {
            string encoded = NotificationDataProcessing.EncodeNotificationData("Title", "Body", "Restart", ButtonAction.Reboot, true, false);
            NotificationData data = NotificationDataProcessing.DecodeNotificationData(encoded);
            Assert.Equal(("Title", "Body", "Restart", ButtonAction.Reboot, true, false),
                         (data.Title, data.Message, data.ButtonText, data.ButtonAction, data.IsUpdateInstallInProgress, data.AnyUpdateFailed));

            // A message of only whitespace makes encoding return an empty string.
            Assert.Equal(string.Empty, NotificationDataProcessing.EncodeNotificationData("Title", " ", "Restart", ButtonAction.None, false, false));
            Assert.Null(NotificationDataProcessing.DecodeNotificationData(""));
            Assert.Null(NotificationDataProcessing.DecodeNotificationData("not base64!"));
            // Empty text, text that isn't base64, and valid base64 that isn't a proper payload all
            // decode to null.
            Assert.Null(NotificationDataProcessing.DecodeNotificationData(Convert.ToBase64String(new byte[] { 0x7b, 0x7b })));
        }

        [Fact]
        public void UpdaterHelperCallsAreAnsweredByTheNativeHelper()
        {
            var helper = new UpdaterHelper();
            string state = Path.Combine(HelperFolder, "state");
            // Before any state file exists, the helper reports AUTO and no popup.
            Assert.Equal(AUTOUPDATE_STATE.AUTO, helper.GetAutoUpdateState(IntPtr.Zero));
            Assert.False(helper.IsShowSFPolicyPopUp());

            // This call returns 0 and writes LastUpdateCheckTime into the state file. The lines
            // appended next are then read back as overrides: AutoUpdateState=2 maps to DISABLED.
            Assert.Equal(0u, helper.SetUpdaterCheckTimeAsCurrentTime());
            File.AppendAllText(state, "AutoUpdateState=2\nShowSFPolicyPopUp=1\n");
            Assert.Contains("LastUpdateCheckTime=", File.ReadAllText(state));
            Assert.Equal(AUTOUPDATE_STATE.DISABLED, helper.GetAutoUpdateState(IntPtr.Zero));
            Assert.True(helper.IsShowSFPolicyPopUp());
            // IsUserAdmin is expected to be true only when the user name is root.
            Assert.Equal(Environment.UserName == "root", helper.IsUserAdmin());
            Assert.Equal(0u, helper.UpdaterCleanUp());

            // The non-ASCII characters check that text keeps its encoding in UIActivity.log.
            helper.WriteUILog("checked ünïcode");
            Assert.Contains("checked ünïcode", File.ReadAllText(Path.Combine(HelperFolder, "UIActivity.log")));
        }

        [Fact]
        public void AllTokenAccessHoldsEveryTokenRightAndTheStandardRights()
        {
            // The combined mask is fixed to this exact constant.
            Assert.Equal(0xF01FFu, TokenAccess.GetAllTokenAccess());
        }
    }
}
