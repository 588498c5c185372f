/*
 * Removes the self-service plugin's per-user footprint: cached folders, HKCU settings, a key pair,
 * default-handler registry entries, installed apps, shortcuts and leftover directories. The _Clean
 * method runs the rade package step and then uninstalls each app through InstallAPI. The _Dirty
 * methods directly delete shortcuts, uninstall keys, directories and any Software\Classes entry
 * mentioning dazzle. RemoveSSPApps_Dirty fills one list of shortcut paths from
 * ListAllShortcutsForPotentialRemoval and CleanupStartupGroup, deletes the matching uninstall
 * keys, then deletes the listed files and prunes empty parent folders. Most steps catch and log
 * their own errors, so one failure does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using Dazzle;
using Dazzle.Install;
using Dazzle.Logger;
using System.Security.Principal;

namespace Cleanup
{
    public static class SSPActions
    {
        /// <summary>
        /// The five folders are deleted one after another, each by its own SafeDeleteDirectory
        /// call: cache, raw cache, image cache, temp, then app data.
        /// </summary>
        public static void RemoveCachedData()
        {
            FileUtils.SafeDeleteDirectory(Config.CacheDirectory);

            FileUtils.SafeDeleteDirectory(Config.RawCacheDir);

            // image cache directory.
            FileUtils.SafeDeleteDirectory(Config.ImageCacheDir);

            // temp directory
            FileUtils.SafeDeleteDirectory(Config.TempDirectory);

            // ssp appdata
            FileUtils.SafeDeleteDirectory(Config.SelfServiceAppDataFolder);
        }

        public static void CleanUserConfig()
        {
            // When the HKCU Dazzle key has no InstallDir value, or an empty one, the whole key is
            // removed. Otherwise only the Sites subtree and the FirstRunInstallDate and
            // FTAShortcut values are deleted, and the rest, including InstallDir, stays.
            if (string.IsNullOrEmpty((string)RegUtils.GetValue(false, @"Software\Obrotro\Dazzle", "InstallDir", null)))
            {
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Dazzle", false);
            }
            else
            {
                // Delete per user sites info
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Dazzle\Sites", false);
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Dazzle", "FirstRunInstallDate");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Dazzle", "FTAShortcut");
            }
        }

        public static void DeleteCKeyPair()
        {
            Tracer.ConnectionLeasing.Trace("Deleting the Private/Public Key");
            // Success or failure of the native delete is only traced on the ConnectionLeasing
            // tracer. A false result does not throw.
            if (Dazzle.BaseClassLibrary.CryptoNativeMethods.DeleteCKeyPair())
            {
                Tracer.ConnectionLeasing.Trace("Successfully Deleted Private/Public Key");
            }
            else
            {
                Tracer.ConnectionLeasing.Error("Failed to delete Private/Public Key");
            }
        }

        public static void CleanDefaultFTA()
        {
            // The prefix DazzleDefaultFTA is used by both passes of CleanFTAByPrefix.
            CleanFTAByPrefix("DazzleDefaultFTA");
        }

        /// <summary>
        /// Works in two passes. First, for every progId that ScanRegistryForDefaultFTAs reports, it
        /// deletes the DazzleFTAChoice value under HKCU Software\Classes\&lt;progId&gt; and asks
        /// the installer to remove associations with the prefix, with one try per progId. Second,
        /// it deletes every HKCU Software\Classes subkey whose name starts with the prefix,
        /// ignoring case. With prefix Dazzle., a key named dazzle.pdf is deleted but MyDazzle.pdf
        /// is not.
        /// </summary>
        private static void CleanFTAByPrefix(string prefix)
        {
            var installer = new Installer();

            foreach (string progId in Dazzle.Install.Env.InstallUtils.ScanRegistryForDefaultFTAs())
            {
                try
                {
                    RegUtils.DeleteHKCUValue(@"Software\Classes\" + progId, "DazzleFTAChoice");
                    installer.RemoveFileTypeAssociationByPrefix(progId, prefix);
                }
                catch (Exception ex)
                {
                    Tracer.CleanUp.Error(ex, "failed to remove default fta for : {0}", progId);
                }
            }

            // scan Classes root for FTA with our prefix.
            using (Tracer.CleanUp.Block("Scan Registry for Default FTA handler progid"))
            {
                try
                {
                    // Any failure opening or enumerating Software\Classes falls to the outer
                    // catch, which logs it and ends the second pass.
                    using (RegistryKey classesRoot = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true))
                    {
                        foreach (string key in classesRoot.GetSubKeyNames())
                        {
                            if (key.StartsWith(prefix,StringComparison.OrdinalIgnoreCase))
                            {
                                try
                                {
                                    // GetSubKeyNames returned an array, so deleting a subtree here
                                    // does not disturb the loop. A failed delete is logged and the
                                    // next name is tried.
                                    classesRoot.DeleteSubKeyTree(key);
                                }
                                catch (Exception ex3)
                                {
                                    Tracer.CleanUp.Error(ex3, "Error - ignore");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex4)
                {
                    Tracer.CleanUp.Error(ex4, "Error - ignore");
                }
            }
        }

        // Remove Self Service Plugin apps.
        public static void RemoveSSPApps_Clean()
        {
            // Uninstalls every app whose registry entry carries a ObrotroID value, from the HKCU
            // Uninstall key and from the Dazzle Native key. Any error is logged and never
            // rethrown.
            try
            {
                using (Tracer.CleanUp.Block("CleanPrograms"))
                {
                    // The two lists run in parallel, index for index: allprogsrid gets the full
                    // key name, and allprogsreg gets the same path relative to HKCU. For example,
                    // HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\App1
                    // loses the 17-character root name plus its backslash. That leaves
                    // Software\Microsoft\Windows\CurrentVersion\Uninstall\App1.
                    IList<string> allprogsrid = new List<string>();
                    IList<string> allprogsreg = new List<string>();
                    using (RegistryKey uninstall = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true))
                    {
                        if (uninstall != null)
                        {
                            foreach (string key in uninstall.GetSubKeyNames())
                            {
                                using (RegistryKey keyInfo = uninstall.OpenSubKey(key))
                                {
                                    if (keyInfo == null)
                                    {
                                        Tracer.CleanUp.Trace("Failed to open key {0}, ignore", key);
                                        continue;
                                    }

                                    // GetValue returns null when the value is absent, so those
                                    // keys are skipped.
                                    string obrotroID = (string)keyInfo.GetValue("ObrotroID");
                                    if (obrotroID != null)
                                    {
                                        Tracer.CleanUp.Trace("Found app {0}", obrotroID);
                                        Tracer.CleanUp.Trace(" add to cleanup list");
                                        allprogsrid.Add(keyInfo.Name);
                                        allprogsreg.Add(keyInfo.Name.Substring(Registry.CurrentUser.Name.Length + 1));
                                    }
                                }
                            }
                        }
                    }
                    // The Dazzle Native key is scanned the same way, and its matches are appended
                    // to the same two lists after the Uninstall entries.
                    using (RegistryKey native = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Native", true))
                    {
                        if (native != null)
                        {
                            foreach (string key in native.GetSubKeyNames())
                            {
                                using (RegistryKey keyInfo = native.OpenSubKey(key))
                                {
                                    if (keyInfo == null)
                                    {
                                        Tracer.CleanUp.Trace("Failed to open key {0}, ignore", key);
                                        continue;
                                    }

                                    string obrotroID = (string)keyInfo.GetValue("ObrotroID");
                                    if (obrotroID != null)
                                    {
                                        Tracer.CleanUp.Trace("Found app {0}", obrotroID);
                                        Tracer.CleanUp.Trace(" add to cleanup list");
                                        allprogsrid.Add(keyInfo.Name);
                                        allprogsreg.Add(keyInfo.Name.Substring(Registry.CurrentUser.Name.Length + 1));
                                    }
                                }
                            }
                        }
                    }
                    
                    // Rade removal runs before any uninstall. For each collected entry that
                    // GetRadeDeployApp_ByReg reports by its relative path,
                    // RadePNA_OfflineAppDelete is called with the full key name, and a failure for
                    // one app is logged before moving on. The first such call runs RadePnaDLL's
                    // static constructor.
                    Control.RunBlock("rade", "Remove rade app packages", delegate
                    {
                        for (int i = 0; i < allprogsreg.Count; i++)
                        {
                            if (Dazzle.Install.Env.Installer.GetRadeDeployApp_ByReg(allprogsreg[i]))
                            {
                                try
                                {
                                    RadePnaDLL.RadePNA_OfflineAppDelete(allprogsrid[i]);
                                }
                                catch (Exception ex)
                                {
                                    Tracer.CleanUp.Error(ex, "rade cleanup (ignore)");
                                }
                            }
                        }
                    });
                    // ConfigMgrSupportEnabled is switched off before the uninstall loop and is not
                    // restored by this method.
                    Config.ConfigMgrSupportEnabled = false;
                    for(int i = 0; i < allprogsreg.Count; i++)
                    {
                        try
                        {
                            // Each app is uninstalled through a LocalResource whose id is the full
                            // key name and whose registry path is the relative one. A failure is
                            // logged and the loop continues with the next app.
                            InstallAPI.Uninstall(new Dazzle.ResourceProvider.LocalResource(null, allprogsrid[i], Dazzle.Model.TestSubscriptionState.Subscribed, "name", "desc",null,null, allprogsreg[i],null,false,false,null,null,null,false,null,0d));
                        }
                        catch(Exception ex)
                        {
                            Tracer.CleanUp.Error(ex, "Error uninstalling {0}", allprogsreg[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.CleanUp.Error(ex, "Error during cleanup");
            }
        }


        // remove shortcuts, including stubs/stubless shortcuts.
        // remove the empty folders along the way.
        //
        public static void RemoveSSPApps_Dirty()
        {
            // filesToDelete collects shortcut paths from the listing block and from
            // CleanupStartupGroup. Nothing is deleted until the uninstall keys have been handled.
            IList<string> filesToDelete = new List<string>();
            Control.RunBlock("shortcuts_dirty", "List shortcuts for removal", delegate
            {
                foreach (IShortcut sc in ListAllShortcutsForPotentialRemoval())
                {
                    try
                    {
                        // The shortcut's target, or its icon location when the target is empty, is
                        // expanded and reduced to its folder. A shortcut is queued when that
                        // folder equals the common stub directory or the anthem store directory.
                        // The comparison uses the whole path, ignoring case, so subfolders do not
                        // match.
                        string target = sc.TargetPath;
                        if (string.IsNullOrEmpty(target))
                        {
                            target = sc.IconLocation;
                        }
                        if (string.IsNullOrEmpty(target))
                        {
                            continue;
                        }

                        target = Utils.ExpandEnvironmentVariables(target);
                        string path = Path.GetDirectoryName(target);
                        if (string.IsNullOrEmpty(path)) continue;

                        if (path.Equals(Config.CommonStubDirectory, StringComparison.OrdinalIgnoreCase) || path.Equals(Config.AnthemStoreDirectory, StringComparison.OrdinalIgnoreCase))
                        {
                            Tracer.CleanUp.Trace("Delete SSP Stub shortcut {0}", sc.Location);
                            filesToDelete.Add(sc.Location);
                            continue;
                        }

                        // This check and the pnagent check below test sc.TargetPath as stored, not
                        // the expanded value.
                        if (sc.TargetPath.EndsWith("SelfService.exe", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // old workspace stubless experience.
                            if (sc.Arguments.StartsWith("-launch") || sc.Arguments.StartsWith("-openRecentAction", StringComparison.OrdinalIgnoreCase))
                            {
                                Tracer.CleanUp.Trace("Delete SSP stubless shortcut {0}", sc.Location);
                                filesToDelete.Add(sc.Location);
                                continue;
                            }
                        }

                        // PNA 3.4 style stubless.
                        if (sc.TargetPath.EndsWith("\\obrotro\\ica client\\pnagent.exe", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Tracer.CleanUp.Trace("Delete PNA (receiver 3.4) stubless shortcut {0}", sc.Location);
                            filesToDelete.Add(sc.Location);
                            continue;
                        }
 
                        // Any shortcut not matched above is left in place and only traced at
                        // verbose level.
                        Tracer.CleanUp.Trace(TraceKind.Verbose, "Skip shortcut {0}->{1}", sc.Location, target);
                        continue;
                    }
                    catch (Exception ex2)
                    {
                        // An error reading one shortcut skips only that shortcut.
                        Tracer.CleanUp.Error(ex2, "Reading shortcut (skip)");
                    }
                }
            });

            // shortcuts in the default LocalAppData\Microsoft\Windows\Startup folder, pointing to the executables in the anthemStore/SelfServicePlugin/program files.
            Control.RunBlock("startupgroup_dirty", "Clean Startup Group", delegate
            {
                CleanupStartupGroup(filesToDelete);
            });

            Control.RunBlock("appregistry_dirty", "Clean app entries from registry", delegate
            {
 
                // Uninstall keys with a non-empty ObrotroID are gathered first and deleted after
                // the scan, once each subkey's handle has been closed. Each delete has its own
                // try, so one failure does not stop the rest.
                using (RegistryKey uninstall = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true))
                {
                    if (uninstall != null)
                    {
                        IList<string> keysToDelete = new List<string>();
                        foreach (string key in uninstall.GetSubKeyNames())
                        {
                            bool delete = false;
                            using (RegistryKey keyInfo = uninstall.OpenSubKey(key))
                            {
                                if (keyInfo == null)
                                {
                                    Tracer.CleanUp.Trace("Failed to open sub key {0}", key);
                                    continue;
                                }

                                // Unlike the clean pass, an empty ObrotroID is not enough; the
                                // value must be a non-empty string.
                                if (!string.IsNullOrEmpty((string)keyInfo.GetValue("ObrotroID")))
                                {
                                    delete = true;
                                }
                            }

                            if (delete)
                            {
                                keysToDelete.Add(key);
                            }
                        }

                        foreach (string key in keysToDelete)
                        {
                            Tracer.CleanUp.Trace("Delete reg key for " + key);
                            try
                            {
                                uninstall.DeleteSubKeyTree(key);
                            }
                            catch (Exception ex)
                            {
                                Tracer.CleanUp.Error(ex, "Error deleting reg key, ignore");
                            }
                        }
                    }
                }
            });
            // These Start menu and Programs roots, for all users and for the current user, are
            // passed to RemoveEmptyParentFoldersAbove as the directories to skip.
            string[] skipDirs = new string[]
            {
                Utils.GetAllUsersStartMenuDir(),
                Utils.GetAllUsersProgramsDir(),
                Utils.GetCurrentUserStartMenuDir(),
                Utils.GetCurrentUserProgramsDir(),
            };
            foreach (string file in filesToDelete)
            {
                Tracer.CleanUp.Trace("Remove file " + file);
                try
                {
                    // The parent folder is taken before the file is deleted and then handed to
                    // RemoveEmptyParentFoldersAbove. An error on one file is logged and the next
                    // file is processed.
                    string parent = Path.GetDirectoryName(file);
                    FileUtils.SafeDeleteFile(file);
                    Uninstaller.RemoveEmptyParentFoldersAbove(parent, skipDirs);
                }
                catch (Exception ex)
                {
                    Tracer.CleanUp.Error(ex, "Error removing file, ignore");
                }
            }


            Control.RunBlock("sspdirectories_dirty", "Remove Directories", delegate
            {
                // anthem store directory
                FileUtils.SafeDeleteDirectory(Config.AnthemStoreDirectory);

                // The prefix Dazzle. includes the dot, so keys named DazzleDefaultFTA... do not
                // match it; CleanDefaultFTA handles those.
                CleanFTAByPrefix("Dazzle."); // remove all remnants of the previous builds as well.

                // dazzle native CW/remote launch batch file directory
                FileUtils.SafeDeleteDirectory(Config.BatchFileDir);

                FileUtils.SafeDeleteDirectory("%APPDATA%\\obrotro\\dazzle");
            });
        }

        /// <summary>
        /// Adds to filesToDelete every top-level shortcut in the user's Startup folder whose
        /// expanded target is selfserviceplugin.exe, ignoring case, directly inside one of four
        /// plugin folders. For example, a target of %LOCALAPPDATA%\Obrotro\SelfService\Program
        /// Files\SelfServicePlugin.exe expands to newPlugin plus the file name and is queued. The
        /// same file one folder deeper is not.
        /// </summary>
        private static void CleanupStartupGroup(IList<string> filesToDelete)
        {
            // remove old style shortcuts in the Startup group.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            IEnumerable<IShortcut> scs = Dazzle.Install.Env.Shortcuts.GetShortcuts(folder, SearchOption.TopDirectoryOnly);

            string newPlugin = Utils.ExpandEnvironmentVariables("%LOCALAPPDATA%\\Obrotro\\SelfService\\Program Files");
            string oldPlugin = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Obrotro\\SelfServicePlugin";
            // The (x86) variant is built by replacing the folder name in the path returned for
            // ProgramFiles.
            string oldPluginWOW6432Node = oldPlugin.Replace("Program Files", "Program Files (x86)");

            // locations where lives SSP binaries
            IList<string> pluginPaths = new string[]{ Config.AnthemInstallDirectory, newPlugin, oldPlugin, oldPluginWOW6432Node };

            foreach (IShortcut sc in scs)
            {
                string target = sc.TargetPath;
                // Startup shortcuts without a target are skipped; unlike the main listing, there
                // is no icon-location fallback.
                if (string.IsNullOrEmpty(target))
                {
                    continue;
                }

                target = Utils.ExpandEnvironmentVariables(target);
                string path = Path.GetDirectoryName(target);
                string fileName = Path.GetFileName(target);

                if (pluginPaths.Contains(path, StringComparer.OrdinalIgnoreCase) && fileName.Equals("selfserviceplugin.exe", StringComparison.OrdinalIgnoreCase))
                {
                    filesToDelete.Add(sc.Location);
                }
            }
        }

        /// <summary>
        /// Returns shortcuts from the Start menu, the Quick Launch folder under roaming app data
        /// and the desktop. Each is searched with all subfolders, and the results are chained in
        /// that order with Concat.
        /// </summary>
        private static IEnumerable<IShortcut> ListAllShortcutsForPotentialRemoval()
        {
            string programsFolder = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            string userAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string quickLaunchFolder = Path.Combine(userAppData, @"Microsoft\Internet Explorer\Quick Launch");
            string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            IEnumerable<IShortcut> atStartMenu = Dazzle.Install.Env.Shortcuts.GetShortcuts(programsFolder, SearchOption.AllDirectories);
            IEnumerable<IShortcut> appearTaskbar = Dazzle.Install.Env.Shortcuts.GetShortcuts(quickLaunchFolder, SearchOption.AllDirectories);
            IEnumerable<IShortcut> atDesktopFolder = Dazzle.Install.Env.Shortcuts.GetShortcuts(desktopFolder, SearchOption.AllDirectories);

            return atStartMenu.Concat(appearTaskbar).Concat(atDesktopFolder);
        }

        // for store we only remove the backup-* files.
        public static void RemoveLegacyFiles()
        {
            // anthem store directory
            if (!Directory.Exists(Config.AnthemStoreDirectory))
            {
                return;
            }

            try
            {
                // Only files directly in the store folder are checked, and only names starting
                // with Backup- and ending with .xml, ignoring case, are deleted: backup-1.XML
                // goes, Backup-1.json stays. The catch wraps the whole loop, so one exception
                // stops the remaining files.
                foreach (string file in Directory.GetFiles(Config.AnthemStoreDirectory))
                {
                    string name =  Path.GetFileName(file);
                    if(name.StartsWith("Backup-",StringComparison.OrdinalIgnoreCase) && name.EndsWith(".xml",StringComparison.OrdinalIgnoreCase))
                    {
                        FileUtils.SafeDeleteFile(file);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.CleanUp.Error(ex, "deleting file");
            }
        }

        // Careful with this brute force cleaning!
        public static void RemoveFTA_Dirty()
        {
            // Software\Classes is opened writable so CleanClasses can delete under it. The handle
            // is disposed once the recursion returns.
            using (RegistryKey classesRoot = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true))
            {
                CleanClasses(classesRoot);
            }
        }

        /// <summary>
        /// Walks the key depth first. A subkey whose name contains dazzle in any case is deleted
        /// with its whole tree and not entered; every other subkey is opened writable and cleaned
        /// the same way. Then each value is deleted when its name contains dazzle, or when its data
        /// is a string containing it, e.g. a default value holding C:\Apps\Dazzle\run.exe.
        /// Deletions are reported on the console and open errors are traced.
        /// </summary>
        private static void CleanClasses(RegistryKey k)
        {
            try
            {
                foreach (string subkeyName in k.GetSubKeyNames())
                {
                    if (subkeyName.ToLower().Contains("dazzle"))
                    {
                        Console.Out.WriteLine("- Remove key " + k.Name + "\\" + subkeyName);
                        try
                        {
                            k.DeleteSubKeyTree(subkeyName);
                        }
                        catch (Exception)
                        {
                            Console.Out.WriteLine("! failed to delete sub key");
                        }
                        continue;
                    }

                    // A subkey that is gone (null) is skipped, one that fails to open is logged and
                    // skipped, so the walk continues with the next subkey.
                    try
                    {
                        using (RegistryKey subkey = k.OpenSubKey(subkeyName, true))
                        {
                            if (subkey != null)
                            {
                                CleanClasses(subkey);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.CleanUp.Error(ex, "Cleaning registry " + k.Name + "\\" + subkeyName);
                    }
                }

                foreach (string valuename in k.GetValueNames())
                {
                    if (valuename.ToLower().Contains("dazzle"))
                    {
                        Console.Out.WriteLine("- Remove " + k.Name + "\\" + valuename);
                        try
                        {
                            k.DeleteValue(valuename);
                        }
                        catch (Exception)
                        {
                            Console.Out.WriteLine("! failed to delete value");
                        }
                        continue;
                    }

                    // Values that are not plain strings, such as DWORD, binary or multi-string
                    // data, give null here and are kept.
                    string svalue = k.GetValue(valuename) as string;
                    if (svalue != null && svalue.ToLower().Contains("dazzle"))
                    {
                        Console.Out.WriteLine("- Remove " + k.Name + "\\" + valuename);
                        try
                        {
                            k.DeleteValue(valuename);
                        }
                        catch (Exception)
                        {
                            Console.Out.WriteLine("! failed to delete value");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error outside the per-item tries, such as failing to enumerate this key, ends
                // the work on this key only. The caller's loop continues.
                Tracer.CleanUp.Error(ex, "Cleaning registry " + k.Name);
            }
        }

        public static void UpdateShell()
        {
            Dazzle.Install.Env.InstallUtils.NotifyShellOfUpdate();
        }
    }
}
