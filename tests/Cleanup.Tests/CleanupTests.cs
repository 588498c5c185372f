/*
 * Tests the cleanup tool, mostly by running Cleanup.exe under mono as a child process. The child
 * inherits the XDG and MONO_REGISTRY_PATH variables set in the static constructor, so its user
 * folders and machine hive lie under the temporary root. Helpers make files, registry values and
 * binary .lnk shortcuts, and each run returns the trace file it wrote. The tests check which steps
 * the -run, -norun and HKLM CleanupDisable choices run, and what -once, -incPerMachine and
 * -restart do. Control, FileUtils and Shortcuts are also called in-process. Dispose removes the
 * HKCU trees that weren't there before the test, the machine tree and the root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Dazzle;
using Dazzle.Install.Env;
using Dazzle.Logger;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cleanup.Tests
{
    /// <summary>
    /// Runs Cleanup.exe as a user would, for a made-up user whose folders lie under a temporary
    /// XDG_DATA_HOME and XDG_CONFIG_HOME, on a made-up machine whose HKLM lies under a temporary
    /// MONO_REGISTRY_PATH (set before anything reads them). The HKCU keys made here are removed at
    /// the end, with the folders.
    /// </summary>
    public class CleanupTests : IDisposable
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "cleanup-tests-" + Guid.NewGuid());
        /// <summary>
        /// HKCU trees that the tests and Cleanup write. userHad keeps a flag per index, and only
        /// the first tree is also cleared from HKLM.
        /// </summary>
        private static readonly string[] Trees = { @"Software\Obrotro", @"Software\Classes", @"Software\Microsoft" };
        /// <summary>
        /// HKLM lives under the temporary MONO_REGISTRY_PATH, so machine keys made here never reach
        /// the real machine hive.
        /// </summary>
        private static readonly RegistryKey HKCU = Registry.CurrentUser, HKLM = Registry.LocalMachine;

        static CleanupTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "hklm"));
        }

        /// <summary>
        /// Taken per test, before it runs, so Dispose deletes only trees that the test or Cleanup
        /// created.
        /// </summary>
        private readonly bool[] userHad = Trees.Select(HasKey(HKCU)).ToArray();
        /// <summary>
        /// Read after the static constructor, so under Mono these resolve below the temporary
        /// XDG_DATA_HOME and XDG_CONFIG_HOME.
        /// </summary>
        private readonly string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private readonly string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public void Dispose()
        {
            for (int i = 0; i < Trees.Length; i++)
                if (!userHad[i]) HKCU.DeleteSubKeyTree(Trees[i], false);
            // Cleared whether or not it existed, since this hive belongs to the temporary root.
            HKLM.DeleteSubKeyTree(Trees[0], false);
            if (HKCU.OpenSubKey("Software")?.SubKeyCount == 0) HKCU.DeleteSubKey("Software", false);
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        /// <summary>
        /// Returns a function so it can be passed to Select and called as HasKey(HKCU)(key). The
        /// opened key is disposed.
        /// </summary>
        private static Func<string, bool> HasKey(RegistryKey hive) => key =>
        {
            using (var k = hive.OpenSubKey(key)) return k != null;
        };

        private static object GetValue(RegistryKey hive, string key, string name)
        {
            // Returns null when either the key or the value is missing.
            using (var k = hive.OpenSubKey(key)) return k?.GetValue(name);
        }

        private static void SetValue(RegistryKey hive, string key, string name, object value)
        {
            // CreateSubKey opens the key, or creates it and any missing parents.
            using (var k = hive.CreateSubKey(key)) k.SetValue(name, value);
        }

        /// <summary>
        /// Returns the path so arrays of expected files can be built inline.
        /// </summary>
        private static string MakeFile(string path, string text = "x")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static string RunCleanup(string args)
        {
            // Deleting the trace first makes the returned text come only from this run.
            if (File.Exists(Tracer.TraceFile)) File.Delete(Tracer.TraceFile);
            var psi = new ProcessStartInfo("mono", "Cleanup.exe " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            // MONO_IOMAP=all lets the child resolve Windows-style paths with backslashes and mixed
            // case.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(psi))
            {
                // Reading stdout to the end before waiting keeps the child from blocking on a full
                // output pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                Assert.Contains("Complete", output);
                return File.ReadAllText(Tracer.TraceFile);
            }
        }

        /// <summary>
        /// A shell link with a LinkInfo local base path, arguments and an icon location.
        /// </summary>
        private static string MakeShortcut(string path, string target, string arguments, string icon)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The header is 0x4C bytes long and carries the shell link class id.
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                // The flags are HasLinkInfo, HasArguments, HasIconLocation and IsUnicode. There is
                // no target id list, so LinkInfo follows the header directly.
                w.Write(0x2 | 0x20 | 0x40 | 0x80);
                // 0x18 bytes are written so far (size, GUID, flags), and the remaining 52 header
                // bytes stay zero.
                w.Write(new byte[0x4C - 0x18]);
                byte[] basePath = Encoding.Default.GetBytes(target + "\0");
                const int volumeIdSize = 0x11;
                // LinkInfo size is 0x1C header + 0x11 volume id + base path + 1 byte for the empty
                // path suffix. For "/opt/app/SelfService.exe" (24 chars plus NUL) that is 28 + 17
                // + 25 + 1 = 71.
                w.Write(0x1C + volumeIdSize + basePath.Length + 1);
                // Header size, flags 1 (volume id and local base path), volume id offset, base
                // path offset, no network link, then the suffix offset after the base path.
                w.Write(0x1C);
                w.Write(1);
                w.Write(0x1C);
                w.Write(0x1C + volumeIdSize);
                w.Write(0);
                w.Write(0x1C + volumeIdSize + basePath.Length);
                // The volume id is size 0x11, drive type 3, serial 0 and label offset 0x10,
                // followed by one zero byte as the empty label: four ints plus a byte make 17.
                w.Write(volumeIdSize);
                w.Write(3);
                w.Write(0);
                w.Write(0x10);
                w.Write((byte)0);
                w.Write(basePath);
                // The empty common path suffix.
                w.Write((byte)0);
                // The flags promise both strings, so they are written even when empty. Each is a
                // character count followed by UTF-16 text.
                foreach (string text in new[] { arguments, icon })
                {
                    w.Write((ushort)text.Length);
                    w.Write(Encoding.Unicode.GetBytes(text));
                }
                // The terminal block ends the file.
                w.Write(0);
            }
            return path;
        }

        [Fact]
        public void FullRunRemovesWhatEachStepTargetsAndKeepsWhatItNotes()
        {
            // Files every default step should remove. The Quick Launch link is removed because its
            // target lies in the common stub folder.
            string[] removed =
            {
                MakeFile(Path.Combine(Config.CacheDirectory, "apps.json")),
                MakeFile(Path.Combine(Config.ImageCacheDir, "icon.png")),
                MakeFile(Path.Combine(Config.SelfServiceAppDataFolder, "state.json")),
                MakeFile(Path.Combine(Config.AnthemStoreDirectory, "Backup-1.xml")),
                MakeFile(Path.Combine(Config.BatchFileDir, "launch.bat")),
                MakeFile(Path.Combine(localAppData, "Obrotro", "Receiver", "state.dat")),
                MakeFile(Path.Combine(localAppData, "Obrotro", "ConfigManagement", "SharedStore", "settings.json")),
                MakeShortcut(Path.Combine(appData, "Microsoft", "Internet Explorer", "Quick Launch", "Stub.lnk"),
                             Path.Combine(Config.CommonStubDirectory, "App.exe"), "", ""),
            };
            // The Receiver.exe under Program Files and a link to a target outside the stub folder
            // must survive.
            string[] kept =
            {
                MakeFile(Path.Combine(localAppData, "Program Files", "Obrotro", "Receiver", "Receiver.exe")),
                MakeShortcut(Path.Combine(appData, "Microsoft", "Internet Explorer", "Quick Launch", "Editor.lnk"), "/usr/bin/editor", "", ""),
            };
            SetValue(HKCU, @"Software\Obrotro\Dazzle\Sites\Store", "Url", "https://store.example");
            SetValue(HKCU, @"Software\Obrotro\Receiver", "UpgradeDone", 1);
            SetValue(HKCU, @"Software\Obrotro\ICA Client", "Setting", "1");
            SetValue(HKCU, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Store.App", "ObrotroID", "Store.App");
            // The .dzz association points at the tool's own file-type class. The full run clears
            // both values and the class key.
            SetValue(HKCU, @"Software\Classes\.dzz", "", "DazzleDefaultFTA.dzz");
            SetValue(HKCU, @"Software\Classes\.dzz", "DazzleFTAChoice", "1");
            SetValue(HKCU, @"Software\Classes\DazzleDefaultFTA.dzz\shell\open", "", "App.exe");

            RunCleanup("");

            Assert.All(removed, file => Assert.False(File.Exists(file)));
            Assert.All(kept, file => Assert.True(File.Exists(file)));
            Assert.False(Directory.Exists(Config.AnthemStoreDirectory));
            Assert.All(new[] { @"Software\Obrotro\Dazzle", @"Software\Obrotro\Receiver", @"Software\Obrotro\ICA Client",
                               @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Store.App", @"Software\Classes\DazzleDefaultFTA.dzz" },
                       key => Assert.False(HasKey(HKCU)(key)));
            Assert.Null(GetValue(HKCU, @"Software\Classes\.dzz", ""));
            Assert.Null(GetValue(HKCU, @"Software\Classes\.dzz", "DazzleFTAChoice"));
        }

        [Fact]
        public void RunNoRunAndCleanupDisableChooseTheSteps()
        {
            string cache = MakeFile(Path.Combine(Config.CacheDirectory, "apps.json"));
            SetValue(HKCU, @"Software\Obrotro\Dazzle", "FirstRunInstallDate", "2026-01-01");
            SetValue(HKCU, @"Software\Obrotro\Receiver", "UpgradeDone", 1);

            // Only the ids after -run run.
            RunCleanup("-run cache");
            Assert.False(File.Exists(cache));
            // Only the cache step ran, so the config keys are still there.
            Assert.True(HasKey(HKCU)(@"Software\Obrotro\Dazzle"));
            Assert.True(HasKey(HKCU)(@"Software\Obrotro\Receiver"));

            // With both, an id after -norun is off unless it follows a later -run; ids not named run.
            MakeFile(cache);
            // Although process follows -norun, the trace blames -run, since with -run present only
            // named ids run. Here config runs and removes both keys.
            string trace = RunCleanup("-norun process cache -run config");
            Assert.True(File.Exists(cache));
            Assert.Contains("process Suppressed by CLI option -run", trace);
            Assert.False(HasKey(HKCU)(@"Software\Obrotro\Receiver"));
            Assert.False(HasKey(HKCU)(@"Software\Obrotro\Dazzle"));

            // Only -norun: the ids after it are off, and so are the ids named by CleanupDisable.
            SetValue(HKCU, @"Software\Obrotro\Receiver", "UpgradeDone", 1);
            // CleanupDisable in the machine hive lists step ids separated by spaces. Here it turns
            // off cache and config, so the file and the key survive.
            SetValue(HKLM, @"Software\Obrotro\Dazzle", "CleanupDisable", "cache config");
            trace = RunCleanup("-norun process");
            Assert.True(File.Exists(cache));
            Assert.True(HasKey(HKCU)(@"Software\Obrotro\Receiver"));
            Assert.Contains("process Suppressed by CLI option -norun", trace);
        }

        [Fact]
        public void OnceRecordsTheCleanupId()
        {
            // "none" runs no step, and -once still stores the given id under the user key.
            RunCleanup("-run none -once 5b1d0b38-4a4e-4bb8-a8a4-3f6f1c2d9e70");
            Assert.Equal("5b1d0b38-4a4e-4bb8-a8a4-3f6f1c2d9e70", GetValue(HKCU, @"Software\Obrotro", "ReceiverCleanUpId"));
        }

        [Fact]
        public void PerMachineAddsTheIcaConfImportAndAdminClearsTheLockdown()
        {
            SetValue(HKCU, @"Software\Obrotro\ICA Client", "Setting", "1");
            // A per-user IcaConf that writes more than a pipe holds before it takes the import.
            string imported = Path.Combine(Root, "imported");
            string icaconf = MakeFile(Path.Combine(localAppData, "Obrotro", "ICA Client", "icaconf.exe"),
                                      "#!/bin/sh\ntimeout 30 seq 100000 && echo \"$@\" > '" + imported + "'\n");
            Process.Start("chmod", "+x '" + icaconf + "'").WaitForExit();
            // -incPerMachine adds the icaconf import to the icaconfig step.
            string trace = RunCleanup("-incPerMachine -run icaconfig icaconf");
            Assert.False(HasKey(HKCU)(@"Software\Obrotro\ICA Client"));
            Assert.Contains("Call IcaConf to reset configuration (icaconf)", trace);
            Assert.Equal("import --replace -f -all Configuration", File.ReadAllText(imported).Trim());

            // Without -incPerMachine, the icaconf line is missing from the trace.
            Assert.DoesNotContain("(icaconf)", RunCleanup("-run icaconfig icaconf"));

            SetValue(HKLM, Control.ControlPath, "ClientDrive", "0");
            SetValue(HKCU, Control.ControlPath, "ClientDrive", "0");
            RunCleanup("-run vclockdown");
            // As admin, vclockdown resets ClientDrive to "*" in both hives; otherwise both keep
            // "0".
            string expected = Control.IsRunningAsAdmin ? "*" : "0";
            Assert.Equal(expected, GetValue(HKLM, Control.ControlPath, "ClientDrive"));
            Assert.Equal(expected, GetValue(HKCU, Control.ControlPath, "ClientDrive"));
        }

        [Fact]
        public void RestartStartsSelfServiceOrEndsSoftlyWithoutIt()
        {
            // Without SelfService.exe, the trace notes the failed start, yet RunCleanup still sees
            // exit code 0 and "Complete".
            Assert.Contains("Failed to start: " + Path.Combine(Config.AnthemInstallDirectory, "SelfService.exe"), RunCleanup("-restart -run none"));

            string started = Path.Combine(Root, "started");
            string selfService = MakeFile(Path.Combine(Config.AnthemInstallDirectory, "SelfService.exe"), "#!/bin/sh\ntouch '" + started + "'\n");
            Process.Start("chmod", "+x '" + selfService + "'").WaitForExit();
            RunCleanup("-restart -run none");
            // The started script runs on its own, so this waits up to about 5 s for its file.
            for (int i = 0; i < 50 && !File.Exists(started); i++) Thread.Sleep(100);
            Assert.True(File.Exists(started));
        }

        [Fact]
        public void PerMachineInstallIsToldByTheMachineKeys()
        {
            Assert.False(Control.HasPerMachineInstallOrSettings());
            // The empty using block just creates and closes the key. An AuthManager key in the
            // machine hive alone counts as a per-machine install.
            using (HKLM.CreateSubKey(@"Software\Obrotro\AuthManager")) { }
            Assert.True(Control.HasPerMachineInstallOrSettings());
        }

        [Fact]
        public void RunBlockReportsFailuresAndHonoursCleanupDisable()
        {
            bool ran = false;
            // RunBlock returns true on success. It catches the action's exception and returns
            // false, and for an id named in CleanupDisable it returns false without running the
            // action.
            Assert.True(Control.RunBlock("test_ok", "ok", () => ran = true));
            Assert.True(ran);
            Assert.False(Control.RunBlock("test_fail", "fail", () => throw new IOException("locked")));

            SetValue(HKLM, @"Software\Obrotro\Dazzle", "CleanupDisable", "test_off");
            ran = false;
            Assert.False(Control.RunBlock("test_off", "off", () => ran = true));
            Assert.False(ran);
        }

        [Fact]
        public void SafeDeleteDirectoryLeavesNotedFolders()
        {
            // Noted as Control.cs notes them; the parent is given as Config gives its folders.
            string top = Path.Combine(localAppData, "Leave");
            string keep = MakeFile(Path.Combine(top, "Noted", "Deeper", "keep.txt"));
            string sibling = MakeFile(Path.Combine(top, "Noted", "Deeper2", "x.txt"));
            // The path uses the %LOCALAPPDATA% form, which matches the absolute top folder deleted
            // below.
            FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Leave\Noted\Deeper");

            // An exact match is left whole.
            FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Leave\Noted\Deeper");
            Assert.True(File.Exists(keep));

            // A folder above a noted one loses all but the noted folder, a look-alike sibling too.
            FileUtils.SafeDeleteDirectory(top);
            Assert.True(File.Exists(keep));
            Assert.False(File.Exists(sibling));

            // A folder with nothing noted inside is removed whole, subfolders included.
            string plain = Path.GetDirectoryName(MakeFile(Path.Combine(Root, "plain", "a", "b.txt")));
            FileUtils.SafeDeleteDirectory(Path.GetDirectoryName(plain));
            Assert.False(Directory.Exists(Path.GetDirectoryName(plain)));
        }

        [Fact]
        public void ShortcutsAreReadFromLinkFiles()
        {
            string folder = Path.Combine(Root, "links");
            string link = MakeShortcut(Path.Combine(folder, "sub", "App.lnk"), "/opt/app/SelfService.exe", "-launch App", "/opt/app/app.ico");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "x");

            // TopDirectoryOnly misses the link in the subfolder, and a missing folder gives an
            // empty result instead of throwing. notes.txt is skipped, and the single link's
            // target, arguments and icon read back as written.
            Assert.Empty(Shortcuts.GetShortcuts(folder, SearchOption.TopDirectoryOnly));
            Assert.Empty(Shortcuts.GetShortcuts(Path.Combine(Root, "missing"), SearchOption.AllDirectories));
            var shortcut = Assert.Single(Shortcuts.GetShortcuts(folder, SearchOption.AllDirectories));
            Assert.Equal((link, "/opt/app/SelfService.exe", "-launch App", "/opt/app/app.ico"),
                         (shortcut.Location, shortcut.TargetPath, shortcut.Arguments, shortcut.IconLocation));
        }
    }
}
