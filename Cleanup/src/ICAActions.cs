/*
 * Resets the per-user client settings in HKCU and, on request, the machine configuration by
 * running IcaConf.exe with an import command. ResetICAConfig deletes two subtrees under
 * Software\Obrotro. When perMachine is true, it then asks GetIcaConfPath for the tool, runs it
 * hidden and waits for it. GetIcaConfPath probes fixed install locations in order and returns the
 * first one that exists.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using Dazzle;

namespace Cleanup
{
    public static class ICAActions
    {
        public static void ResetICAConfig(bool perMachine)
        {
            // If Software\Obrotro does not exist this is null and is passed on to
            // DeleteSubKeyTree as it stands.
            using (RegistryKey softwareObrotro = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro", true))
            {
                // Both deletions run before the per-machine import, so the user settings are
                // removed even when perMachine is false.
                RegUtils.DeleteSubKeyTree(softwareObrotro, "ICA Client", false);
                RegUtils.DeleteSubKeyTree(softwareObrotro, "Program Neighborhood Agent", false);
            }

            if (perMachine)
            {
                // The import runs inside Control.RunBlock under the name icaconf. When the tool is
                // missing, the block simply returns without running anything.
                Control.RunBlock("icaconf", "IcaConf to reset configuration", delegate
                {
                    string icaconf = GetIcaConfPath();
                    if (!File.Exists(icaconf))
                    {
                        return;
                    }

                    // Output is redirected and read away as it comes, so a child writing a lot
                    // never fills the pipe before WaitForExit returns.
                    ProcessStartInfo psi = new ProcessStartInfo(icaconf, "import --replace -f -all Configuration");
                    psi.CreateNoWindow = true;
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = true;
                    psi.UseShellExecute = false;

                    using (Process p = Process.Start(psi))
                    {
                        p.BeginOutputReadLine();
                        p.BeginErrorReadLine();
                        // WaitForExit blocks with no timeout, so this method returns only after
                        // IcaConf exits. Its exit code is not read.
                        p.WaitForExit();
                    }
                });
            }
        }

        // x64 target?
        // Program File (x86)\Citrix\ICA Client\
        // %programfiles (x86)%\Citrix\ICA Client\

        // x86 
        // Programfiles\Obrotro\ICA Client

        // other 
        // C:\%localappdata%\ICA Client\icaconf.exe 
        // C:\%localappdata%\Citrix\Program Files (x86)\ICA Client\icaconf.exe
        // C:\%localappdata%\Program Files\Obrotro\Receiver\icaconf.exe
        private static string GetIcaConfPath()
        {
            // Candidates are checked in a fixed order and the first existing file wins. When none
            // exists, the last candidate is returned without a check, which is why the caller
            // tests File.Exists again.
            String program_file_dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Obrotro\ICA Client\IcaConf.exe");
            if (File.Exists(program_file_dir))
            {
                return program_file_dir;
            }
          
            // Replace rewrites the folder name into its (x86) form, and it is case-sensitive. For
            // example, C:\Program Files\Obrotro\ICA Client\IcaConf.exe becomes C:\Program Files
            // (x86)\Obrotro\ICA Client\IcaConf.exe.
            program_file_dir = program_file_dir.Replace("Program Files", "Program Files (x86)");
            if (File.Exists(program_file_dir))
            {
                return program_file_dir;
            }

            // The two hard-coded C: paths are tried whatever the special-folder lookup returned.
            // File.Exists ignores their lower-case spelling on Windows file systems.
            program_file_dir = "C:\\program files (x86)\\obrotro\\ica client\\icaconf.exe";
            if (File.Exists(program_file_dir))
            {
                return program_file_dir;
            }

            program_file_dir = "C:\\program files\\obrotro\\ica client\\icaconf.exe";
            if (File.Exists(program_file_dir))
            {
                return program_file_dir;
            }

            // The remaining candidates lie under the user's local application data, with
            // %localappdata% expanded by Utils.ExpandEnvironmentVariables.
            program_file_dir = Utils.ExpandEnvironmentVariables("%localappdata%\\Obrotro\\ICA Client\\icaconf.exe");
            if (File.Exists(program_file_dir))
            {
                return program_file_dir;
            }

            program_file_dir = Utils.ExpandEnvironmentVariables("%localappdata%\\Obrotro\\Program Files\\ICA Client\\icaconf.exe");
            if (File.Exists(program_file_dir))
            {
                return program_file_dir;
            }

            program_file_dir = Utils.ExpandEnvironmentVariables("%localappdata%\\Obrotro\\Program Files (x86)\\ICA Client\\icaconf.exe");
            if (File.Exists(program_file_dir))
            {
                return program_file_dir;
            }

            program_file_dir = Utils.ExpandEnvironmentVariables("%localappdata%\\Program Files\\Obrotro\\Receiver\\icaconf.exe");
            if (File.Exists(program_file_dir))
            {
                return program_file_dir;
            }

            program_file_dir = Utils.ExpandEnvironmentVariables("%localappdata%\\Program Files (x86)\\Obrotro\\Receiver\\icaconf.exe");
            return program_file_dir;
        }
    }
}
