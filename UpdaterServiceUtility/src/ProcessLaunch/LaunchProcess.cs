/*
 * Starts a program in another user's session from a process running under a different account and
 * blocks until that program exits. It impersonates with the token from GetTokenOfLoggedOnUserUtil,
 * then duplicates that token as a primary token for CreateProcessAsUser. The finally block closes
 * the handles and reverts impersonation on every exit path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UpdaterServiceUtility.Models;
using UtilityDotNet;
using static UpdaterServiceUtility.ProcessLaunch.AppLaunchApis;
using static System.Runtime.InteropServices.Marshal;
using System.Diagnostics;

namespace UpdaterServiceUtility.ProcessLaunch
{
    public static class LaunchProcess
    {

        /// <summary>
        /// Launch a process inside loggedIn user module (Even when Process invokes this API is not a loggedIn user context).
        /// </summary>
        /// <remarks>Prerequisities to invoke this http://stackoverflow.com/a/21978410/773113 </remarks>
        /// <param name="processFilePath"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static bool LaunchProcessInLoggedInUserContext(string processFilePath, string arguments)
        {
            // Records whether impersonation succeeded, so the finally block calls RevertToSelf
            // only when there is something to revert.
            bool status = false;
            var hDuplicatedUserToken = IntPtr.Zero;
            var hElevatedUserToken = new CWAHelper().GetTokenOfLoggedOnUserUtil();
            var procInfo = new ProcessInformation();
            try
            {
                var saAttr = new SecurityAttributes { inheritHandle = false, securityDescriptor = IntPtr.Zero };
                saAttr.length = SizeOf(saAttr);

                var startupInfo = new StartupInfo { wShowWindow = 1 };
                startupInfo.cb = SizeOf(startupInfo);

                var workingDirectory = Path.GetDirectoryName(processFilePath);
                var tokenProcessAccess = TokenAccess.GetAllTokenAccess();

                // Impersonate logged-in user in order to get the corresponding token.
                status = ImpersonateLoggedOnUser(hElevatedUserToken);
                if (!status)
                {
                    return false;
                }

                // CreateProcessAsUser needs a primary token, so the token is duplicated as
                // TokenPrimary with the combined rights from GetAllTokenAccess.
                if (!DuplicateTokenEx(hElevatedUserToken, tokenProcessAccess, ref saAttr,
                                      SecurityImpersonationLevel.SecurityImpersonation,
                                      TokenType.TokenPrimary, ref hDuplicatedUserToken))
                {
                    return false;
                }

                // The path is quoted so that spaces in it do not split it; for example, C:\A
                // B\x.exe with arguments -q gives "C:\A B\x.exe" -q.
                bool outcome = CreateProcessAsUser(hDuplicatedUserToken, null,
                                                  "\"" + processFilePath + "\" " + arguments, ref saAttr, ref saAttr, false,
                                                  0, IntPtr.Zero, workingDirectory, ref startupInfo, out procInfo);

                if (outcome)
                {
                    // The wait is infinite: the call returns only after the launched program ends.
                    WaitForSingleObject(procInfo.hProcess, Constants.InfiniteTimeout);
                }

                return outcome;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                CloseHandle(hDuplicatedUserToken);
                CloseHandle(hElevatedUserToken);
                CloseHandle(procInfo.hProcess);
                CloseHandle(procInfo.hThread);

               if(status)
                    RevertToSelf();
            }
        }
    }
}
