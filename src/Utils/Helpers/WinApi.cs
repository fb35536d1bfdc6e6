using System;
using System.Runtime.InteropServices;

namespace ValvoZa.DW.Utils.Helpers
{
    /// <summary>
    /// The Windows calls the application makes directly.
    /// </summary>
    public static class WinApi
    {
        public static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        [DllImport("kernel32.dll")]
        public static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }

    public static class WindowFocus
    {
        /// <summary>
        /// Windows lets only the foreground thread hand the focus on, so this thread joins the
        /// foreground thread's input for the switch and leaves it afterwards.
        /// </summary>
        public static void ForceWindowToForeground(IntPtr hwnd)
        {
            uint foregroundThread = WinApi.GetWindowThreadProcessId(WinApi.GetForegroundWindow(), IntPtr.Zero);
            uint thisThread = WinApi.GetCurrentThreadId();

            if (foregroundThread != thisThread)
            {
                WinApi.AttachThreadInput(thisThread, foregroundThread, true);
                WinApi.SetForegroundWindow(hwnd);
                WinApi.AttachThreadInput(thisThread, foregroundThread, false);
            }
            else
            {
                WinApi.SetForegroundWindow(hwnd);
            }
        }
    }
}
