/*
 * Wraps three user32 functions behind an interface, so callers can be given a substitute. Each
 * method passes its arguments through unchanged and returns the native result.
 */
using System;
using System.Runtime.InteropServices;

namespace Dazzle.BaseClassLibrary.Win32
{
    public interface INativeMethodsWrapper
    {
        uint RegisterWindowMessage(string message);

        IntPtr FindWindow(string className, string windowName);

        bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }

    /// <summary>
    /// user32 calls.
    /// </summary>
    public class NativeMethodsWrapper : INativeMethodsWrapper
    {
        /// <summary>
        /// RegisterWindowMessage returns 0 on failure; SetLastError lets the caller then read the
        /// Win32 error with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint NativeRegisterWindowMessage(string message);

        /// <summary>
        /// Returns IntPtr.Zero when no window matches; without SetLastError the Win32 error is not
        /// kept.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeFindWindow(string className, string windowName);

        /// <summary>
        /// PostMessage queues the message and returns at once without waiting for it to be handled;
        /// false means it was not queued.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage", SetLastError = true)]
        private static extern bool NativePostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public uint RegisterWindowMessage(string message) => NativeRegisterWindowMessage(message);

        public IntPtr FindWindow(string className, string windowName) => NativeFindWindow(className, windowName);

        public bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam) => NativePostMessage(hWnd, msg, wParam, lParam);
    }
}
