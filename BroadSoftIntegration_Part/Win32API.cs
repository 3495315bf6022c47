/*
 * Declares P/Invoke signatures for user32 functions that find a window, read its title, show it
 * and bring it to the foreground, along with the time of the last user input and
 * SystemParametersInfo.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace BroadSoftIntegration_Part
{
    /// <summary>
    /// A class holding extern methods for win32 api
    /// </summary>
    internal static class Win32API
    {
        /// <summary>
        /// swCommand takes a ShowWindowConstants value cast to int, e.g.
        /// (int)ShowWindowConstants.SW_RESTORE passes 9; the request is posted to the window's
        /// thread and is not waited on.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int ShowWindowAsync(System.IntPtr hWnd, int swCommand);

        /// <summary>
        /// Show constants based on win32 api requirements 
        /// </summary>
        public enum ShowWindowConstants
        {
            /// <summary>
            /// The numbers are passed straight to user32, so they must not be renumbered.
            /// </summary>
            SW_HIDE = 0,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
        }

        [DllImport("User32.dll")]
        public static extern int SetForegroundWindow(System.IntPtr hWnd);

        [DllImport("User32.dll")]
        public static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern System.IntPtr FindWindowEx(System.IntPtr hwndParent, System.IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// At most nMaxCount-1 characters plus a terminator are copied, so windowCaption needs a
        /// capacity of at least nMaxCount.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowText(System.IntPtr hWnd, StringBuilder windowCaption, int nMaxCount);

        /// <summary>
        /// Callers must set cbSize to the struct size, 8 bytes, before the call, or it fails.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetLastInputInfo(ref LASTINPUTINFO lastInputInfo);

        [StructLayout(LayoutKind.Sequential)]
        internal struct LASTINPUTINFO
        {
            /// <summary>
            /// dwTime is a tick count, so idle time is the current tick count minus dwTime, and the
            /// count wraps after about 49.7 days.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public uint cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwTime;
        }

        /// <summary>
        /// lpvParam is a bool passed by reference, so this signature fits only actions whose
        /// parameter is a BOOL; SetLastError lets callers read failures via
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SystemParametersInfo(uint uAction, uint uParam, ref bool lpvParam, uint flags);
    }
}
