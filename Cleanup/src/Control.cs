/*
 * Resets a user's client state by running a fixed sequence of named cleanup steps, each passed
 * through RunBlock. RunBlock checks the command line and a registry value to decide whether to
 * skip a step, and it logs a step's exceptions instead of passing them on. Before any step runs,
 * Cleanup fills FileUtils' shared leave-list, and SafeDeleteDirectory then keeps those folders and
 * their parent folders, so the list must be filled before any deletion. RegUtils chooses between
 * the local machine hive and the current user hive for registry reads and deletes. After the
 * steps, Cleanup may record a cleanup id and restart the client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using Microsoft.Win32;
using Dazzle;
using Dazzle.Logger;

namespace Cleanup
{

    public static class Control
    {

        /// <summary>
        /// Registry path opened under both the local machine hive and the current user hive by
        /// ClearLocalAppRegistrySettings.
        /// </summary>
        public const string ControlPath =
            @"SOFTWARE\Obrotro\ICA Client\Engine\Lockdown Profiles\All Regions\Lockdown\Virtual Channels\Control";

        /// <summary>
        /// incPerMachine only reaches ResetICAConfig, and restart only decides the final RestartSSP
        /// call; the steps run in the listed order, and one step's failure does not stop the ones
        /// after it.
        /// </summary>
        public static void Cleanup(bool incPerMachine, bool restart)
        {
            
            
            // Some dirs require role based permissions (admin rights) so there is no point cleaning them as a normal user
            //
            // So, instead, capture the dirs in their base state (which in addition to the Cleanup now being run 
            // as a user means we will leave these things)
            FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Citrix\AuthManager\Program Files");

            FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Citrix\Obrotro Receiver");
            FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Citrix\ICA Client");
            FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Citrix\Receiver");
            FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Citrix\SelfService\Program Files");

            FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Program Files\Obrotro\Receiver");

            // The dirty kill pass runs only when the clean pass returned true, so it is skipped if
            // the clean pass was suppressed or threw.
            if (RunBlock("process", "KillProcesses_Clean", Actions.KillProcesses_Clean))
                RunBlock("process_dirty", "KillProcesses_Dirty", Actions.KillProcesses_Dirty);

            if (Config.ConnectionLeasingEnabled)
                RunBlock("Connection Leasing", "Clean Cryptography KeyPair", SSPActions.DeleteCKeyPair);

            RunBlock("defaultfta", "SSPActions.CleanDefaultFTA", SSPActions.CleanDefaultFTA);
            RunBlock("apps", "SSPActions.RemoveSSPApps_Clean", SSPActions.RemoveSSPApps_Clean);
            RunBlock("legacy", "RemoveLegacyFiles", SSPActions.RemoveLegacyFiles);
            RunBlock("apps_dirty", "RemoveSSPApps_Dirty", SSPActions.RemoveSSPApps_Dirty);
            RunBlock("fta_dirty", "RemoveFTA_Dirty", SSPActions.RemoveFTA_Dirty);
            RunBlock("cache", "RemoveCachedData", SSPActions.RemoveCachedData);
            RunBlock("sspconfig", "Clean SSP UserConfig", SSPActions.CleanUserConfig);
            RunBlock("config", "Clean Receiver UserConfig", ReceiverCoreActions.CleanUserConfig);
            RunBlock("storage", "Clean Receiver ConfigManagerUserStorage", ReceiverCoreActions.CleanConfigManagerUserStorage);

            // The lambda captures incPerMachine so that the call fits RunBlock's parameterless
            // Action.
            RunBlock("icaconfig", "ResetICAConfig", ()=>ICAActions.ResetICAConfig( incPerMachine ));

            RunBlock("authman", "AuthMan.CleanFolders", AuthManActions.CleanFolders);
            RunBlock("shell", "UpdateShell", SSPActions.UpdateShell);

            // This step opens the local machine key for writing, so it is attempted only when the
            // process holds the Administrators role.
            if (IsRunningAsAdmin)
                RunBlock("vclockdown", "ClearLocalAppRegistrySettings", ClearLocalAppRegistrySettings);
            

            try
            {
                // The argument after -once is stored as ReceiverCleanUpId under
                // HKCU\Software\Obrotro. Any error here is only logged, so the restart below
                // still happens.
                var index = ((IList<string>)Environment.GetCommandLineArgs()).IndexOf("-once");
                if (index != -1)
                {
                    var guid = Environment.GetCommandLineArgs()[index+1];

                    // CreateSubKey opens the key if it exists and creates it otherwise, so the id
                    // can be written on a first run.
                    using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Obrotro"))
                    {
                        if (key != null)
                        {
                            Tracer.CleanUp.Trace("Record cleanup id as '{0}'", guid);
                            key.SetValue("ReceiverCleanUpId", guid, RegistryValueKind.String);
                        }
                    }
                }
                    
            }
            catch (Exception e)
            {
                Tracer.CleanUp.Error(e, "Setting -once value");
            }

            // The restart comes last, after every step and the id write, so the client starts
            // against the cleaned state.
            if (restart)
                Actions.RestartSSP();
        }

        /// <summary>
        /// Returns true only when the action ran and did not throw, and false when it was
        /// suppressed or failed; exceptions thrown while deciding whether to run are rethrown to
        /// the caller.
        /// </summary>
        public static bool RunBlock(string id, string name, Action action)
        {
            // Always emit an event at the start of each cleanup action, regardless of whether they are actually executed
            using (Tracer.CleanUp.Block("Call {0} ({1})", name, id))
            {
                try
                {
                    var extArgs = (IList<string>)Environment.GetCommandLineArgs();
                    var argRun = extArgs.IndexOf("-run");
                    var argNoRun = extArgs.IndexOf("-norun");
                    // Each index is -1 when the token is absent, and element 0 of the argument
                    // list is the program path, so a real option index is at least 1.
                    var argId = extArgs.IndexOf(id);

                    // With both options present, a step is skipped when its id comes after -norun
                    // and either -run came first or the id comes before -run. For example, "-run
                    // apps -norun cache" gives run=1 and norun=3: cache (4) is skipped, apps (2)
                    // runs, and an unlisted id (-1) also runs.
                    if (argRun > -1 && argNoRun > -1)
                    {
                        if (argId > argNoRun && (argRun < argNoRun || argId < argRun))
                        {
                            Tracer.CleanUp.Trace("{0} Suppressed by CLI option -run", id);
                            return false;
                        }
                    }
                    else if (argRun > -1 && argId < argRun)
                    {
                        // With only -run, any id that comes before -run or is not listed (-1) is
                        // skipped, so "-run apps cache" runs just those two steps.
                        Tracer.CleanUp.Trace("{0} Suppressed by CLI option -run", id);
                        return false;
                    }
                    else if (argNoRun > -1 && argId > argNoRun)
                    {
                        // With only -norun, ids listed after it are skipped and unlisted ids run.
                        Tracer.CleanUp.Trace("{0} Suppressed by CLI option -norun", id);
                        return false;
                    }

                    // Labelling by id is optional
                    var off = " " + RegUtils.GetValue(true, @"software\obrotro\dazzle", "CleanupDisable", "") + " ";
                    // The value is a space-separated list read from the local machine hive;
                    // padding it with spaces gives whole-word matching, so "cache config" becomes
                    // " cache config " and matches " config " but not " conf ".
                    if (off.Contains(" " + id + " "))
                    {
                        Tracer.CleanUp.Trace("Suppressed by CleanupDisable registry key");
                        return false;
                    }
                }
                catch (Exception)
                {
                    // for some reason the CultureInfo in debug mode is throwing exceptions, strings used above are loaded from the resources file
                    // failing checks re whether we should run block or not
                    throw;
                }

                try
                {
                    // Failures here are logged and turned into false, which the caller uses to
                    // gate dependent steps such as the dirty kill pass.
                    action();
                }
                catch(Exception e)
                {
                    Tracer.CleanUp.Error(e, "Error in " + name);
                    return false;
                }
            }
            return true;
        }
        

        public static bool HasPerMachineInstallOrSettings()
        {
            // Checks only the local machine hive; the || chain stops at the first key found.
            if (RegUtils.HasRegKey(true, @"Software\Obrotro\Dazzle") 
                || RegUtils.HasRegKey(true, @"Software\Obrotro\Receiever")
                || RegUtils.HasRegKey(true, @"Software\Obrotro\AuthManager")
                || RegUtils.HasRegKey(true, @"Software\Obrotro\ICA Client"))
                return true;
            return false;
        }

        public static bool IsRunningAsAdmin
        {
            get
            {
                var curident = WindowsIdentity.GetCurrent();
                var principal = new WindowsPrincipal(curident);
                // Checks role membership of the current process token through a WindowsPrincipal
                // built from it.
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        // We relaunch as elevated to avoid having to do OSInfo checks (elevation is not needed under all OS's)
        public static bool SwitchToElevated(string args)
        {
            // The entry assembly is relaunched with the "runas" verb, which asks the shell to
            // start it elevated.
            var p = Assembly.GetEntryAssembly().Location;
            var psi = new ProcessStartInfo(p, args);
            psi.Verb = "runas";
            using (var process  = new Process { EnableRaisingEvents = true, StartInfo = psi })
            {
                try
                {
                    process.Start();
                }
                catch (Exception)
                {
                    // A failed start, such as a declined elevation prompt, throws here and is
                    // reported as false.
                    return false;
                }
                // Blocks until the elevated copy exits and returns true whatever that copy's exit
                // code was.
                process.WaitForExit();
                return true;
            }
        }

        /// <summary>
        /// Every existing value under ControlPath is overwritten with "*" in both hives. Value
        /// names are kept and subkeys are not touched, and a missing key is skipped.
        /// </summary>
        public static void ClearLocalAppRegistrySettings()
        {
            // This is a vcclockdown action and the build scripts will ensure that Control will always be in the 2010 location
            using (var key = Registry.LocalMachine.OpenSubKey(ControlPath, true))
            {
                if (key != null)
                {
                    var values = key.GetValueNames();
                    foreach (var valueName in values)
                        key.SetValue(valueName, "*");

                }
            }

            using (var key = Registry.CurrentUser.OpenSubKey(ControlPath, true))
            {
                if (key != null)
                {
                    var values = key.GetValueNames();
                    foreach (var valueName in values)
                        key.SetValue(valueName, "*");
                }
            }
        }
    }


    static class RegUtils
    {

        /// <summary>
        /// hklm picks the hive; the opened key is disposed, and only its existence is returned.
        /// </summary>
        internal static bool HasRegKey(bool hklm, string key)
        {
            if (hklm)
                using (var reg = Registry.LocalMachine.OpenSubKey(key))
                    return reg != null;
            using (var reg = Registry.CurrentUser.OpenSubKey(key))
                return reg != null;
        }


        /// <summary>
        /// The default is returned both when the key is missing and when the value is missing.
        /// </summary>
        internal static object GetValue(bool hklm, string key, string valuename, object defaultValue)
        {
            if (hklm)
                using (var reg = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (reg == null) return defaultValue;
                    return reg.GetValue(valuename, defaultValue);
                }

            using (var reg = Registry.CurrentUser.OpenSubKey(key))
            {
                if (reg == null) return defaultValue;
                return reg.GetValue(valuename, defaultValue);
            }
        }

        internal static void DeleteHKCUValue(string key, string valuename)
        {
            using (var reg = Registry.LocalMachine.OpenSubKey(key))
                if (reg != null)
                {
                    var names = reg.GetValueNames();
                    var hasvalue = names.Contains(valuename);
                }
            // Only the current user copy is removed; passing false to DeleteValue turns an absent
            // value into a no-op.
            using (var reg = Registry.CurrentUser.OpenSubKey(key, true))
            {
                if (reg != null)
                {
                    var names = reg.GetValueNames();
                    var hasvalue = names.Contains(valuename);
                    reg.DeleteValue(valuename, false);
                }
            }
        }

        internal static void DeleteSubKeyTree(RegistryKey registryKey, string subkey, bool throwOnException)
        {
            try
            {
                // Errors are swallowed unless throwOnException is set, which lets callers treat a
                // missing or locked tree as harmless.
                registryKey.DeleteSubKeyTree(subkey);
            }
            catch (Exception)
            {
                if (throwOnException)
                    throw;
            }
        }
    }


    static class FileUtils
    {

        // Sometimes we are hobbled by a Permissions issue in an intermediate folder
        static readonly IList<string> leaveDirectories = new List<string>();


        /// <summary>
        /// Both this path and the leave-list entries are environment-expanded, so the comparisons
        /// below are made on full paths.
        /// </summary>
        internal static void SafeDeleteDirectory(string dir)
        {
            dir = Utils.ExpandEnvironmentVariables(dir);
            if (!Directory.Exists(dir)) return;

            var leaveDir = false;

            using (Tracer.CleanUp.Block("TryScrubDir {0}", dir))
            {
                try
                {
                    // An exact match leaves this folder fully untouched. A leave entry below this
                    // folder only sets leaveDir, so the folder's files and unprotected children
                    // are still removed but the folder itself stays. For example, when scrubbing
                    // ...\Citrix with ...\Citrix\Receiver listed, the files in Citrix are deleted,
                    // the recursion returns at once for Receiver, and Citrix is kept.
                    foreach (var ld in leaveDirectories)
                    {
                        if (ld.Equals(dir, StringComparison.OrdinalIgnoreCase))
                            // Note we do not remove subdirectories of this tree in this instance as
                            // there might be a permissions issue in this directory
                            return;
                        // The trailing separator stops a sibling folder such as "Receiver2" from
                        // matching "Receiver".
                        if (ld.StartsWith(dir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                        {
                            Tracer.CleanUp.Trace("Leave sub directory {0}", ld);
                            leaveDir = true;
                            break;
                        }
                    }

                    if (!leaveDir)
                    {
                        // Fast path: one recursive delete when nothing under this folder is
                        // protected. If it throws, the fallback below cleans what remains piece by
                        // piece.
                        Directory.Delete(dir, true);
                        return;
                    }
                    else
                        Tracer.CleanUp.Trace("Leave directory child - care");
                }
                catch (Exception e)
                {
                    Tracer.CleanUp.Error(e, "Fast Scrub failed- do slow ");
                }

                // "In some instances they cannot be removed and setting these attributes and trying again is more
                // forceful. Not sure why but you see this behaviour with the Receiver folder when removing
                // Files returned by Directory.GetFiles use a convenient implementing of IEnumerable
                try
                {
                    // Files are deleted one at a time so that one locked file does not stop the
                    // rest.
                    foreach (var file in Directory.GetFiles(dir))
                    {
                        try
                        {
                            // File.Delete fails on read-only files, so the flag is cleared first.
                            File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
                            File.Delete(file);
                        }
                        catch (Exception e)
                        {
                            Tracer.CleanUp.Error(e, "Failed to delete {0}", file);
                        }
                    }
                }
                catch (Exception e)
                {
                    Tracer.CleanUp.Error(e, "Error scrubbing files in {0} (ignore)", dir);
                }

                // Call ourselves recursively for child directories
                try
                {
                    // Each child goes through the same leave-list check, so protected folders
                    // deeper in the tree survive.
                    foreach (var childdir in Directory.GetDirectories(dir))
                        SafeDeleteDirectory(childdir);
                }
                catch (Exception e)
                {
                    Tracer.CleanUp.Error(e, "Scrub5");
                }

                // The folder itself is removed only when nothing below it is on the leave-list.
                if (!leaveDir)
                {
                    try
                    {
                        File.SetAttributes(dir, File.GetAttributes(dir) & ~FileAttributes.ReadOnly);
                    }
                    catch (Exception e)
                    {
                        Tracer.CleanUp.Error(e, "Error setting directory attributes");
                    }

                    try
                    {
                        // This can still fail if locked children remain; the failure is only
                        // logged.
                        Directory.Delete(dir, true);
                    }
                    catch (Exception e)
                    {
                        Tracer.CleanUp.Error(e, "Error deleting directory");
                    }
                }

                Tracer.CleanUp.Trace("Scrub done");
            }
        }

        /// <summary>
        /// A missing file is a no-op, and any error is logged instead of thrown.
        /// </summary>
        internal static void SafeDeleteFile(string file)
        {
            try
            {
                file = Utils.ExpandEnvironmentVariables(file);
                if (File.Exists(file))
                {
                    File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                Tracer.CleanUp.Error(e, "Error deleting file (ignore)");
            }
        }


        /// <summary>
        /// Entries are stored expanded and are never removed, and duplicates are allowed; they
        /// affect only deletions that run after this call.
        /// </summary>
        internal static void NoteDirectoryToLeave(string dir)
        {
            dir = Utils.ExpandEnvironmentVariables(dir);
            leaveDirectories.Add(dir);
        }

    }

    public static class AuthManActions
    {
        /// <summary>
        /// The three folders are deleted independently, and any folder that does not exist is
        /// skipped by SafeDeleteDirectory.
        /// </summary>
        public static void CleanFolders()
        {
        FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Citrix\AuthManager\Data");
        FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Citrix\AuthManager\Logs");
        FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Citrix\AuthManager\Tracing");
        }
    }


}
