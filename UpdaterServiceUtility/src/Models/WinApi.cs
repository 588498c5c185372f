/*
 * Collects the Win32 message constants, structures and user32/kernel32 imports needed to register
 * a window class, create a message-only window, run its message loop and exchange WM_COPYDATA
 * messages with another window. The structures use default sequential layout to match their native
 * counterparts, so their field order must not change. SendMessage is imported twice, once taking a
 * raw pointer lParam and once taking a COPYDATASTRUCT by reference, and overload resolution picks
 * one by argument type.
 */
using System;
using System.Runtime.InteropServices;

namespace UpdaterServiceUtility.Models
{
    public class WinApi
    {
        public const int WM_DESTROY = 0x0002;
        public const int WM_CREATE = 0x0001;
        public const int WM_COPYDATA = 0x004A;
        public const uint WS_OVERLAPPED = 0x00000000;

        // Handle used as parent to create a message-only window.
        public static IntPtr HWND_MESSAGE = new IntPtr(-3);

        /// <summary>
        /// Returns zero on failure; because SetLastError is true, the cause can be read through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterClassEx", SetLastError = true)]
        public static extern short RegisterClassEx(ref WNDCLASSEX lpwcx);

        [DllImport("user32.dll", EntryPoint = "DefWindowProc")]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "PostQuitMessage")]
        public static extern void PostQuitMessage(int nExitCode);

        [DllImport("user32.dll", EntryPoint = "CreateWindowEx", SetLastError = true)]
        public static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle,
                                                   int x, int y, int nWidth, int nHeight, IntPtr hWndParent,
                                                   IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        /// <summary>
        /// Returns a positive value for an ordinary message, zero when WM_QUIT arrives and -1 on
        /// error, so a message loop should continue only while the result is greater than zero.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetMessage")]
        public static extern sbyte GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll", EntryPoint = "DispatchMessage")]
        public static extern IntPtr DispatchMessage(ref MSG lpmsg);

        [DllImport("user32.dll", EntryPoint = "TranslateMessage")]
        public static extern bool TranslateMessage(ref MSG lpMsg);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);

        [DllImport("kernel32.dll", EntryPoint = "SetEvent")]
        public static extern bool SetEvent(IntPtr hEvent);

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string classname, string windowname);

        /// <summary>
        /// Passing the structure by reference lets the marshaller supply its address, so this form
        /// needs no manual unmanaged allocation.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// Returns zero when the call fails or times out; the receiver's reply comes back through
        /// the out parameter.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageTimeout", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessageTimeout(IntPtr windowHandle, uint Msg, IntPtr wParam, IntPtr lParam,
                                                    SendMessageTimeoutFlags flags, uint timeout, out int result);

        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Exported from ObrotroReceiverUpdaterHelper.dll, which must be loadable at call time.
        /// </summary>
        [DllImport("ObrotroReceiverUpdaterHelper.dll", EntryPoint = "SafeWindow_FindWindow", CharSet = CharSet.Unicode)]
        public static extern IntPtr SafeWindow_FindWindow(string ClassName, string Title);

        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// Native layout sent with WM_COPYDATA: dwData is a caller-defined tag and cbData is the
        /// byte count of the buffer at lpData; for example, 10 UTF-16 characters plus a terminator
        /// give cbData 22.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [Flags]
        public enum ClassStyles : uint
        {
            ByteAlignClient = 0x1000,
            ByteAlignWindow = 0x2000,
            ClassDC = 0x40,
            DoubleClicks = 0x8,
            DropShadow = 0x20000,
            GlobalClass = 0x4000,
            HorizontalRedraw = 0x2,
            NoClose = 0x200,
            OwnDC = 0x20,
            ParentDC = 0x80,
            SaveBits = 0x800,
            VerticalRedraw = 0x1
        }

        public struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public POINT pt;
        }

        /// <summary>
        /// With SMTO_ABORTIFHUNG the call returns at once if the target thread appears hung instead
        /// of waiting out the timeout.
        /// </summary>
        [Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8,
            SMTO_ERRORONEXIT = 0x20
        }

        /// <summary>
        /// The lpfnWndProc delegate is marshalled as a native function pointer, so the delegate
        /// instance must stay referenced for as long as the window exists, or the garbage collector
        /// may collect it while native code still calls it.
        /// </summary>
        public struct WNDCLASSEX
        {
            public uint cbSize;
            public ClassStyles style;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public WndProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
            public IntPtr hIconSm;
        }

        public delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
