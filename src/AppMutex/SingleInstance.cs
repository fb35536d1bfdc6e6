using System;
using System.Threading;
using ValvoZa.DW.Utils.Helpers;

namespace ValvoZa.DW.AppMutex
{
    /// <summary>
    /// Keeps one running instance: the first claims a named mutex, later ones post a window
    /// message to it and exit.
    /// </summary>
    public static class SingleInstance
    {
        private const string AppGuid = "{6F1B5C2E-8A47-4D3B-9E21-5C7A0D4B3F18}";

        public static readonly int WM_SHOWFIRSTINSTANCE = WinApi.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|" + AppGuid);
        public static readonly int WM_SCHEDULEDSCAN = WinApi.RegisterWindowMessage("WM_SCHEDULEDSCAN|" + AppGuid);
        public static readonly int WM_DAILYSECRETSCAN = WinApi.RegisterWindowMessage("WM_DAILYSECRETSCAN|" + AppGuid);

        private static Mutex _mutex;
        private static bool _owned;

        /// <summary>
        /// True for the first instance only.
        /// </summary>
        public static bool Start()
        {
            _mutex = new Mutex(true, "Local\\" + AppGuid, out _owned);
            return _owned;
        }

        public static void Stop()
        {
            if (_mutex == null)
                return;

            if (_owned)
                _mutex.ReleaseMutex();

            _mutex.Close();
            _mutex = null;
            _owned = false;
        }

        /// <summary>
        /// A daily scan outranks a scheduled one; any other launch only brings the window forward.
        /// </summary>
        public static void ShowFirstInstance(bool isScheduled, bool isDailyScan)
        {
            int message = isDailyScan ? WM_DAILYSECRETSCAN : isScheduled ? WM_SCHEDULEDSCAN : WM_SHOWFIRSTINSTANCE;
            WinApi.PostMessage(WinApi.HWND_BROADCAST, message, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
