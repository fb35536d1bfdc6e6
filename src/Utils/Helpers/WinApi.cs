/*
 * Holds the Windows P/Invoke declarations and two helpers built on them. IsSignatureTrusted
 * marshals a WINTRUST_FILE_INFO into unmanaged memory, points a WINTRUST_DATA at it and asks
 * WinVerifyTrust for the generic Authenticode check, freeing that memory whatever the result.
 * WindowFocus.ForceWindowToForeground uses the thread and foreground calls to bring a window to
 * the front from a thread that may not own the current foreground window.
 */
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

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WINTRUST_FILE_INFO
        {
            /// <summary>
            /// cbStruct must hold the structure's own size, which WinVerifyTrust checks;
            /// Marshal.SizeOf gives the unmanaged size, with the Unicode string counted as a
            /// pointer.
            /// </summary>
            public int cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            public string pcwszFilePath;
            /// <summary>
            /// With no handle given, WinVerifyTrust opens the file from pcwszFilePath itself.
            /// </summary>
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        /// <summary>
        /// No UI (2), no revocation check (0), a file (1).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class WINTRUST_DATA
        {
            public int cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public int dwUIChoice = 2;
            public int fdwRevocationChecks = 0;
            public int dwUnionChoice = 1;
            /// <summary>
            /// Set by the caller to the unmanaged WINTRUST_FILE_INFO; this union slot is read as a
            /// file pointer because dwUnionChoice is 1.
            /// </summary>
            public IntPtr pFile;
            /// <summary>
            /// State action 0 asks for a one-shot check that keeps no state data, so no closing
            /// call is needed afterwards.
            /// </summary>
            public int dwStateAction = 0;
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public int dwProvFlags = 0;
            public int dwUIContext = 0;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WINTRUST_DATA pWVTData);

        /// <summary>
        /// True when the file's Authenticode signature is intact and chains to a trusted root.
        /// </summary>
        public static bool IsSignatureTrusted(string filePath)
        {
            // The file info goes to unmanaged memory because WINTRUST_DATA carries it as a raw
            // pointer, which the marshaller does not follow.
            IntPtr fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(new WINTRUST_FILE_INFO { pcwszFilePath = filePath }, fileInfo, false);
            try
            {
                // new IntPtr(-1) as the window means no user interaction. Zero is the only
                // success, so any other result, such as an unsigned file or an error, gives false.
                return WinVerifyTrust(new IntPtr(-1), WINTRUST_ACTION_GENERIC_VERIFY_V2, new WINTRUST_DATA { pFile = fileInfo }) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string that StructureToPtr
                // made; only then is the block itself freed, otherwise the string would leak.
                Marshal.DestroyStructure(fileInfo, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(fileInfo);
            }
        }
    }

    public static class WindowFocus
    {
        /// <summary>
        /// Windows lets only the foreground thread hand the focus on, so this thread joins the
        /// foreground thread's input for the switch and leaves it afterwards.
        /// </summary>
        public static void ForceWindowToForeground(IntPtr hwnd)
        {
            // Passing IntPtr.Zero asks only for the thread id, not the process id.
            uint foregroundThread = WinApi.GetWindowThreadProcessId(WinApi.GetForegroundWindow(), IntPtr.Zero);
            uint thisThread = WinApi.GetCurrentThreadId();

            if (foregroundThread != thisThread)
            {
                // Attach and detach bracket the call, so the input is shared only for the switch;
                // their results are not checked, so a failed attach still lets SetForegroundWindow
                // try on its own.
                WinApi.AttachThreadInput(thisThread, foregroundThread, true);
                WinApi.SetForegroundWindow(hwnd);
                WinApi.AttachThreadInput(thisThread, foregroundThread, false);
            }
            else
            {
                // A thread that already owns the foreground switches it directly.
                WinApi.SetForegroundWindow(hwnd);
            }
        }
    }
}
