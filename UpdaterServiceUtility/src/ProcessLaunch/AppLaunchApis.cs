/*
 * Declares the Win32 calls and marshalled types needed to start a process with a user's token.
 * DuplicateTokenEx copies a token, CreateProcessAsUser starts the process with it,
 * WaitForSingleObject waits on the returned handle, and CloseHandle releases the handles.
 * ImpersonateLoggedOnUser and RevertToSelf switch the calling thread to a token's identity and
 * back.
 */
using System;
using System.Runtime.InteropServices;

namespace UpdaterServiceUtility.ProcessLaunch
{
    /// <summary>
    /// advapi32 and kernel32 declarations, structs and enums used to start a process as the
    /// signed-in user.
    /// </summary>
    public static class AppLaunchApis
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct SecurityAttributes
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf of this struct before the call, as the native
            /// structure requires.
            /// </summary>
            public int length;
            public IntPtr securityDescriptor;
            /// <summary>
            /// A bool field marshals by default as a 4-byte Win32 BOOL, which matches the native
            /// layout.
            /// </summary>
            public bool inheritHandle;
        }

        /// <summary>
        /// Field order and sizes must match the native STARTUPINFOW, since sequential layout maps
        /// the fields one to one. CharSet.Unicode makes the string fields UTF-16 pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct StartupInfo
        {
            /// <summary>
            /// Must hold Marshal.SizeOf of this struct before it is passed to CreateProcessAsUser.
            /// </summary>
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ProcessInformation
        {
            /// <summary>
            /// CreateProcessAsUser fills both handles, and they belong to the caller, who closes
            /// them with CloseHandle.
            /// </summary>
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        public enum SecurityImpersonationLevel
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3
        }

        public enum TokenType
        {
            /// <summary>
            /// The values match the native TOKEN_TYPE, which starts at 1. CreateProcessAsUser takes
            /// a primary token.
            /// </summary>
            TokenPrimary = 1,
            TokenImpersonation = 2
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool ImpersonateLoggedOnUser(IntPtr hToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool DuplicateTokenEx(IntPtr hExistingToken, uint dwDesiredAccess, ref SecurityAttributes lpTokenAttributes,
                                                   SecurityImpersonationLevel impersonationLevel, TokenType tokenType, ref IntPtr phNewToken);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine,
                                                      ref SecurityAttributes lpProcessAttributes, ref SecurityAttributes lpThreadAttributes,
                                                      bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory,
                                                      ref StartupInfo lpStartupInfo, out ProcessInformation lpProcessInformation);

        /// <summary>
        /// A return value of 0 means the object was signaled. Passing 0xFFFFFFFF as dwMilliseconds
        /// waits with no time limit.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);
    }
}
