/*
 * Holds the constants shared across the updater utility: named-pipe settings, executable and
 * process names, command-line arguments, registry paths, polling intervals, Win32 window
 * identifiers and the list of auto-update binaries. There is no logic here. Const members are
 * copied into the code that uses them when that code is compiled. The static lists and the
 * dictionary are single shared objects, created once when the class is first used, and any caller
 * can change their contents.
 */
using System.Collections.Generic;

namespace UpdaterServiceUtility.Models {
    public class Constants {
        /// <summary>
        /// In .NET named-pipe APIs the server name "." means the local machine.
        /// </summary>
        public const string NamedPipeServerName = ".";
        public const string UpdaterServicePipeName = "UpdaterServicePipe-800fad42-1d0f-4f66-8e18-8a0938cdc721";
        public const int NamedPipeBufferSize = 1024;
        public const int UpdaterToServiceTimeoutPeriod = 5000;
        public const string ReceiverExe = "Receiver.exe";
        public const string PrefPanelExe = "PrefPanel.exe";
        public const string UpdaterExe = "ObrotroReceiverUpdater.exe";
        public const string CmdLineArgsFromSystray = " fromsystray";
        /// <summary>
        /// Both this value and the one above begin with a space, so appending either one straight
        /// onto another string keeps the two parts separated.
        /// </summary>
        public const string CmdLineArgsPeriodicUpdateCheck = " fromappreceiver";
        public const string CmdLineArgsForRTMEUpdateInstall = "/quiet";
        public const string MsiExec = "msiexec.exe";
        public const string ExplorerProcessName = "explorer";
        public const string ObrotroReceiverUpdaterName = "ObrotroReceiverUpdater";
        public const string SilentUpdateStatusWindowName = "SilentUpdateStatus";
        public const string TrolleyExpressName = "TrolleyExpress";
        /// <summary>
        /// 0xFFFFFFFF is uint.MaxValue, the largest value a uint can hold.
        /// </summary>
        public const uint InfiniteTimeout = 0xFFFFFFFF;
        public const string SSLSDKDLL = "sslsdk_b.dll";
        /// <summary>
        /// 12 * 60 * 60 * 1000 = 43,200,000 milliseconds, which fits easily within int's limit of
        /// about 2.1 billion.
        /// </summary>
        public const int DefaultPollPeriod = 12 * 60 * 60 * 1000; //12 hours
        /// <summary>
        /// 6 * 60 * 60 * 1000 = 21,600,000 milliseconds, half the default period.
        /// </summary>
        public const int DefaultPollPeriodForCanary = 6 * 60 * 60 * 1000; //6 hours
        public const string ObrotroRegistryPath = "SOFTWARE\\Obrotro";
        /// <summary>
        /// Unlike ObrotroRegistryPath, this path does not start with a root such as SOFTWARE.
        /// </summary>
        public const string AutoUpdateRegistryPath = "ICA Client\\AutoUpdate";
        public const string IntervalInSecForUpdateInstall = "IntervalInSecForSilentUpdate";
        public const string PollingTimeElapsed = "PollingTimeElapsed";
        public const string SelfServiceProcessName = "SelfService";
        /// <summary>
        /// 300,000 milliseconds equals 5 * 60 * 1000, that is, five minutes.
        /// </summary>
        public const int PollIntervalToNotifySilentAU = 300000; //5 minutes
        public const string CWAProductName = "Obrotro Workspace";
        public const string ObrotroBaseFolderName = "Obrotro";
        public const string ActionKey = "action";
        public const string ShutdownCmd = "shutdown";
        public const string RebootArguments = "/r /t 0";
        public const string SelfServicePath = "SelfServicePlugin\\SelfService.exe";
        public const string SelfServiceArguments = "-showAppPicker";
        public const string ObrotroWorkspaceNotificationExe = "ObrotroWorkspaceNotification.exe";
        public const string ObrotroWorkspaceNotificationLogFileName = "ObrotroWorkspaceNotification.log";
        public const string UpdaterServiceLogFileName = "UpdaterService.log";
        public const string ToastActivatedArgument = "-ToastActivated";
        public const string LogsFolderName = "Logs";

        //Win32 window constants
        public const int REGISTER_OBSERVER = 100;
        public const int UPDATEFROMSYSTRAY = 0;
        public const int SENDMESSAGE_TIMEOUT = 1000;

        //RECEIVER WINDOW INFO
        public const string RECEIVER_WINDOW_CLASS = "ReceiverMessageClass";
        public const string RECEIVER_WINDOW_MESSAGE = "ReceiverMessageWindow";
        public const string LASTDOWNLOADTIMEINMIN = "LastDownloadTimeInMin";

        /// <summary>
        /// The values are set explicitly to 1 and 2, so they stay the same if the members are
        /// reordered.
        /// </summary>
        public enum windowMessageType {UPDATER_DATATYPE = 1, RECEIVER_ACTIVEAPPS = 2};
        /// <summary>
        /// Entries are relative paths, and the localized UI resources sit in per-culture
        /// subfolders. The field is neither const nor readonly, so both the list and the reference
        /// to it can change at run time.
        /// </summary>
        public static List<string> AutoUpdateBinaries = new List<string>
        {
            "ObrotroReceiverUpdater.exe",
            "ObrotroReceiverUpdaterHelper.dll",
            "ObrotroReceiverUpdater_UI.dll",
            "UpdaterServiceUtility.dll",
            "ObrotroReceiverUpdater.exe.config",
            "de\\ObrotroReceiverUpdater_UI.resources.dll",
            "es\\ObrotroReceiverUpdater_UI.resources.dll",
            "fr\\ObrotroReceiverUpdater_UI.resources.dll",
            "it\\ObrotroReceiverUpdater_UI.resources.dll",
            "ja\\ObrotroReceiverUpdater_UI.resources.dll",
            "ko\\ObrotroReceiverUpdater_UI.resources.dll",
            "ru\\ObrotroReceiverUpdater_UI.resources.dll",
            "pt-BR\\ObrotroReceiverUpdater_UI.resources.dll",
            "zh-CN\\ObrotroReceiverUpdater_UI.resources.dll",
            "zh-TW\\ObrotroReceiverUpdater_UI.resources.dll",
            "nl\\ObrotroReceiverUpdater_UI.resources.dll",
            "ObrotroBrandingHelper.dll",
            "UtilityDotNet.dll",
            "System.IO.Abstractions.dll",
            "Microsoft.Toolkit.Uwp.Notifications.dll",
            "ObrotroWorkspaceNotification.exe",
            "ObrotroWorkspaceNotificationLog.config",
            "log4net.dll",
            "Newtonsoft.Json.dll",
            "SettingsInterface.dll",
            "cpprest143_2_10.dll"
        };
        public static string DownloadedBinariesFolder = "ObrotroReceiver";
        /// <summary>
        /// The field is readonly, so only the reference is fixed and the list's contents can still
        /// change. The first entry reuses SelfServiceProcessName, so that name only has to be
        /// changed in one place.
        /// </summary>
        public static readonly List<string> CWAProcessList = new List<string> {SelfServiceProcessName, "SelfServicePlugin", "WebHelper", "concentr", "PrefPanel", "wfica32" };
        /// <summary>
        /// Maps a window class name to a window name, with the single receiver window as its only
        /// entry.
        /// </summary>
        public static Dictionary<string,string> defaultWin32Window = new Dictionary<string,string> {
            [RECEIVER_WINDOW_CLASS] = RECEIVER_WINDOW_MESSAGE,
        };
    }
}
