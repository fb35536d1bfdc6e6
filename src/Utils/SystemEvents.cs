/*
 * Turns Windows power broadcasts, session lock and unlock switches, and long user inactivity into
 * three events with small argument classes. A hidden, minimized form created once by Get receives
 * WM_POWERBROADCAST in WndProc and raises PowerMode for suspend and resume notices. Its
 * constructor subscribes to the framework's session switch event for LockState and starts a
 * background thread that polls the last-input time each minute to raise Idle. Get must be called
 * before any of these sources run. Handlers may run on different threads, with Idle always raised
 * from the polling thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Permissions;

namespace ValvoZa.DW.Utils
{
    /// <summary>
    /// Carries whether an idle period has started or ended.
    /// </summary>
    public class SystemIdleEventArg
    {
        public SystemIdleMode Mode { get; private set; }
        public SystemIdleEventArg(SystemIdleMode mode)
        {
            Mode = mode;
        }
    }

    public class SystemPowerModeEventArg
    {
        public SystemPowerMode Mode { get; private set; }
        /// <summary>
        /// Empty for the standby broadcast, which raises PowerMode without setting a description.
        /// </summary>
        public String Description { get; private set; }

        public SystemPowerModeEventArg(SystemPowerMode mode, String description)
        {
            Mode = mode;
            Description = description;
        }
    }

    public class SystemLockEventArg
    {
        public SystemLockState State { get; private set; }
        public SystemLockEventArg(SystemLockState state)
        {
            State = state;
        }
    }

    /// <summary>
    /// It is a Form so that it owns a window that receives broadcast messages. The framework class
    /// of the same name is therefore written fully qualified in this file.
    /// </summary>
    internal class SystemEvents : Form
    {
        #region Events various
        public event SystemIdleEventHandler Idle;
        public event SystemPowerModeEventHandler PowerMode;
        public event LockScreenEventHandler LockState;

        /// <summary>
        /// Created by Get and never released in this class.
        /// </summary>
        private static SystemEvents _this;

        private bool _isLocked = false;
        /// <summary>
        /// Reflects the last SessionLock or SessionUnlock seen since construction, and starts false
        /// even if the session is already locked.
        /// </summary>
        public Boolean IsLocked
        {
            get
            {
                return _isLocked;
            }
        }

        /// <summary>
        /// Guards the flag change and the LockState raise together, so a lock and an unlock
        /// notification cannot interleave.
        /// </summary>
        private Object _lockMutex = new Object();

        private SystemEvents()
        {
            // A static framework event; the subscription keeps this instance reachable for the
            // life of the process.
            Microsoft.Win32.SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);

            // Thread that checks whether the system is idle
            CheckSystemIsIdle_Worker();
        }

        public static SystemEvents Get()
        {
            if (_this == null)
            {
                _this = new SystemEvents();
                _this.ShowInTaskbar = false;
                _this.WindowState = FormWindowState.Minimized;
                // Showing and then hiding forces the window handle to be created, so WndProc
                // starts receiving messages. Minimizing and leaving it out of the taskbar keep the
                // brief showing out of sight.
                _this.Visible = true;
                _this.Visible = false;
            }

            return _this;
        }
        #endregion
        #region Power mode functions

        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        [DllImport("kernel32.dll")]
        static extern uint GetTickCount();

        const int WM_POWERBROADCAST = 0x0218;
        const int PBT_APMQUERYSUSPEND = 0x0;
        const int PBT_APMQUERYSTANDBY = 0x0001;
        const int PBT_APMQUERYSUSPENDFAILED = 0x0002;
        const int PBT_APMQUERYSTANDBYFAILED = 0x0003;
        const int PBT_APMSUSPEND = 0x0004;
        const int PBT_APMSTANDBY = 0x0005;
        const int PBT_APMRESUMECRITICAL = 0x0006;
        const int PBT_APMRESUMESUSPEND = 0x0007;
        const int PBT_APMRESUMESTANDBY = 0x0008;
        const int PBT_APMBATTERYLOW = 0x0009;
        const int PBT_APMPOWERSTATUSCHANGE = 0x000A;
        const int PBT_APMOEMEVENT = 0x000B;
        const int PBT_APMRESUMEAUTOMATIC = 0x0012;


        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            try
            {
                // The base handler runs first so normal form message handling is unchanged; the
                // broadcast is inspected afterwards.
                base.WndProc(ref m);

                if (m.Msg == WM_POWERBROADCAST)
                {
                    String description = "";
                    // Six cases raise PowerMode: suspend and standby as Suspend, and the critical,
                    // suspend, standby and automatic resumes as Resumed. The query, battery,
                    // status and OEM cases set a description that is then dropped.
                    switch ((int)m.WParam)
                    {
                        case PBT_APMQUERYSUSPEND:
                            description = "Request Permission to Suspend.";
                            break;
                        case PBT_APMQUERYSTANDBY:
                            description = "Request Permission to Sleep.";
                            break;
                        case PBT_APMQUERYSUSPENDFAILED:
                            description = "Suspension Request Denied. ";
                            break;
                        case PBT_APMQUERYSTANDBYFAILED:
                            description = "Sleep Request Denied.";
                            break;
                        case PBT_APMSUSPEND:
                            description = "Suspending Operation. ";
                            PowerMode?.Invoke(new SystemPowerModeEventArg(SystemPowerMode.Suspend, description));
                            break;
                        case PBT_APMSTANDBY:
                            PowerMode?.Invoke(new SystemPowerModeEventArg(SystemPowerMode.Suspend, description));
                            break;
                        case PBT_APMRESUMECRITICAL:
                            description = "Resuming After Critical Suspension.";
                            PowerMode?.Invoke(new SystemPowerModeEventArg(SystemPowerMode.Resumed, description));
                            break;
                        case PBT_APMRESUMESUSPEND:
                            description = "Resuming After Suspension.";
                            PowerMode?.Invoke(new SystemPowerModeEventArg(SystemPowerMode.Resumed, description));
                            break;
                        case PBT_APMRESUMESTANDBY:
                            description = "Resuming After Sleep.";
                            PowerMode?.Invoke(new SystemPowerModeEventArg(SystemPowerMode.Resumed, description));
                            break;
                        case PBT_APMBATTERYLOW:
                            description = "Battery Power Low.";
                            break;
                        case PBT_APMPOWERSTATUSCHANGE:
                            description = "Power Status Changed.";
                            break;
                        case PBT_APMOEMEVENT:
                            description = "OEM-Defined Event Occurred.";
                            break;
                        case PBT_APMRESUMEAUTOMATIC:
                            description = "Operation Resuming Automatically.";
                            PowerMode?.Invoke(new SystemPowerModeEventArg(SystemPowerMode.Resumed, description));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "SystemEvents\nWndProc");
            }
        }

        /// <summary>
        /// A thread that raises Idle when the system becomes idle and when it is used again.
        /// </summary>
        private void CheckSystemIsIdle_Worker()
        {
            try
            {
                ThreadStart idleCheck = () =>
                {
                    // For example, if input stops at 0:00, a poll at about 60:30 sees 60.5
                    // minutes, above the limit, and raises Start once. The flag keeps later polls
                    // quiet until input resumes.
                    TimeSpan idleLimit = new TimeSpan(0, 60, 0);
                    bool idle = false;
                    while (true)
                    {
                        TimeSpan idleTime = GetIdleTime();
                        if (idleTime > idleLimit)
                        {
                            if (idle == false)
                            {
                                Idle?.Invoke(new SystemIdleEventArg(SystemIdleMode.Start));
                                idle = true;
                            }
                        }
                        else
                        {
                            // An idle time exactly equal to the limit matches neither branch, so
                            // the current state is kept.
                            if (idleTime < idleLimit)
                            {
                                if (idle)
                                {
                                    Idle?.Invoke(new SystemIdleEventArg(SystemIdleMode.End));
                                    idle = false;
                                }
                            }
                        }
                        // With one poll a minute, Start and End are reported up to a minute after
                        // the real change.
                        Thread.Sleep(1000 * 60);
                    }
                };
                Thread thread = new Thread(idleCheck);
                // A background thread, so the endless loop does not keep the process alive when
                // the foreground threads end.
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "SystemEvents\nCheckSystemIsIdle_Worker");
            }
        }

        /// <summary>
        /// Capture the system idle time
        /// </summary>
        /// <returns></returns>
        private static TimeSpan GetIdleTime()
        {
            TimeSpan idleTime = TimeSpan.FromMilliseconds(0);
            LASTINPUTINFO lastInput = new LASTINPUTINFO();
            // GetLastInputInfo needs cbSize set to the struct's size before the call.
            lastInput.cbSize = Marshal.SizeOf(lastInput);
            lastInput.dwTime = 0;

            // If the call fails, zero is returned, which the worker reads as recent activity.
            if (GetLastInputInfo(ref lastInput))
            {
                // Both values are milliseconds since startup, and the unsigned subtraction wraps.
                // For example, a tick count of 100 against a dwTime of 4294967196 still gives 200
                // ms.
                idleTime = TimeSpan.FromMilliseconds(GetTickCount() - lastInput.dwTime);
            }
            return idleTime;
        }


        /// <summary>
        /// Struct used in GetIdleTime()
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct LASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)]
            public int cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwTime;
            public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
        }
        #endregion
        #region Lock Functions

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Other switch reasons, such as logon, logoff or remote connection changes, leave
            // IsLocked and LockState untouched.
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                lock (_lockMutex)
                {
                    _isLocked = true;
                    LockState?.Invoke(new SystemLockEventArg(SystemLockState.Locked));
                }
            }
            else
                if (e.Reason == SessionSwitchReason.SessionUnlock)
                {
                    lock (_lockMutex)
                    {
                        _isLocked = false;
                        LockState?.Invoke(new SystemLockEventArg(SystemLockState.Unlocked));
                    }
                }
        }
        #endregion
    }
}
