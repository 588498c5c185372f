/*
 * Shuts down the plugin's running processes for the current user in two tiers, and can start
 * SelfService.exe again. KillProcesses_Clean sets two named events for processes listening on them
 * and then waits three seconds. KillProcesses_Dirty forcibly kills matching processes in the same
 * session, Receiver first. Each method catches and logs its own errors, so callers get no
 * exceptions from them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using Dazzle;
using Dazzle.Logger;
using System.IO;
using Dazzle.Install;
using System.Linq;

namespace Cleanup
{
    public static  class Actions
    {
        public static void KillProcesses_Clean()
        {
            try
            {
                // The event is created non-signalled and manual-reset under a session-local name,
                // then set and disposed at once. Only processes that already hold a handle to the
                // same named event see the signal.
                using (EventWaitHandle exitCfEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Local\\cleanup_SendLogoffMsgToCF"))
                {
                    exitCfEvent.Set();
                }
            }
            catch(Exception ex)
            {
                Tracer.CleanUp.Error(ex, "Trying to send the mesaage to CF for logoff");
            }

            try
            {
                using (EventWaitHandle exitCfEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Local\\AppRStop"))
                {
                    exitCfEvent.Set();
                }
                // The three-second pause gives processes that react to the AppRStop signal time to
                // exit before this method returns.
                Thread.Sleep(3 * 1000);
            }
            catch(Exception ex)
            {
                Tracer.CleanUp.Error(ex, "Trying to exit receier cleanly");
            }
        }

        // accurately find and kill the right process
        public static void KillProcesses_Dirty()
        {
            try
            {
                // Only processes in this process's session are collected, and only when
                // ProcessName matches a list entry exactly: case-sensitive and without .exe. For
                // example, "receiver" would not match.
                Process[] processes = Process.GetProcesses();
                int sessionId = Process.GetCurrentProcess().SessionId;
                IList<Process> obrotroProcesses = new List<Process>();
                string[] obrotroProcessNames = new string[] { "AuthManSvr", "SelfService", "SelfServicePlugin", "Receiver", "wfcrun32", "wfica32", "concentr", "PrefPanel", "nsload", "CDViewer", "Browser"};
                foreach (Process p in processes)
                {
                    if (p.SessionId == sessionId && obrotroProcessNames.Contains(p.ProcessName))
                    {
                        obrotroProcesses.Add(p);
                    }
                }

                // Receiver is killed first. The loop below then walks every name in list order,
                // and that order includes Receiver again.
                KillProcessByName(obrotroProcesses, "Receiver"); // must kill the receier process before ssp one, to avoid showing stuff.
                foreach (string pn in obrotroProcessNames)
                {
                    KillProcessByName(obrotroProcesses, pn);
                }

                // Every entry of the snapshot is disposed here, including the ones that were
                // killed.
                foreach (Process p in processes)
                {
                    p.Dispose();
                }
            }
            catch (Exception ex)
            {
                Tracer.CleanUp.Error(ex, "Killing processes");
            }
        }

        static void KillProcessByName(IList<Process> processes, string name)
        {
            foreach (Process p in processes)
            {
                if (p.ProcessName == name)
                {
                    try
                    {
                        if (!p.HasExited)
                        {
                            Tracer.CleanUp.Trace("Killing process {0}: {1}", p.Id, p.ProcessName);
                            p.Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.CleanUp.Error(ex, "Failed to  kill process {0}", p.Id);
                    }
                }
            }
        }

        //Launch SSP experience i.e. Myapps screen  
        public static void RestartSSP()
        {
            // Starts SelfService.exe from the install directory, passing -showMyApps only when
            // Config.IsRxWeb is set. A failure to start is logged and not rethrown.
            String spawner_file_path = Path.Combine(Config.AnthemInstallDirectory, "SelfService.exe");
            try
            {
                if(Config.IsRxWeb)
                {
                    Process.Start(spawner_file_path, "-showMyApps");
                }
                else
                {
                    Process.Start(spawner_file_path);
                }
            }
            catch
            {
                Tracer.CleanUp.Error("Failed to start: " + spawner_file_path);
                return;
            }
        }
    }
}
