/*
 * Decides when tray toasters appear and tracks one visible toaster at a time. Init subscribes to
 * the scanner's ScanCompleted and FixCompleted and to SystemScan.DriverIgnored. A finished scan
 * yields a single-driver InstallAvailable toaster for a single-device scan, or an UpdatesAvailable
 * list when the daily flag is set. In both cases ignored, updated, installed and dismissed drivers
 * are left out. Toasters report themselves through OnToasterShow, which hides any previous one,
 * and OnToasterHide clears the slot. Fix completions and ignores then remove the affected driver
 * from a visible list toaster or close another toaster. Dismiss clicks are recorded in Dismissed
 * and also ignore the driver in SystemScan.
 */
using System;
using System.Collections.Generic;
using ValvoZa.DW.MVP;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.Trackers;
using ValvoZa.DW.UI.Pages;
using ValvoZa.DW.Utils;
using ValvoZa.DW.Toasters;
using ValvoZa.DW.UserSettings;
using System.Windows.Forms;
using ValvoZa.DW.Language;

namespace ValvoZa.DW.UI.Toasters
{
    class ToastersManager : IToasters
    {
        #region Singleton

        private static ToastersManager _this;

        private ToastersManager()
        {
               
        }

        public static ToastersManager GetInstance()
        {
            if (_this == null)
            {
                _this = new ToastersManager();
            }

            return _this;
        }

        #endregion

        /// <summary>
        /// Only a true value, or a single-device scan, lets a finished scan show a toaster.
        /// OnScanCompleteEventHandler leaves it false on every path, including after an exception.
        /// </summary>
        public bool IsDailySecretScan { set; get; }

        private NotifyIcon _notifyIcon;

        private DriversScanner _scanner;
        private IMainView _view;

        private BaseToaster _currentVisibleToaster = null;

        /// <summary>
        /// Read once, when the class is first used, so later changes to the language setting do not
        /// reach ShowBalloon.
        /// </summary>
        public static String AppLanguage = GeneralSettings.GetInstance().Language.Value.ToString();

        public void Init(DriversScanner scanner, IMainView view)
        {
            _scanner = scanner;
            _view = view;

            _scanner.ScanCompleted += OnScanCompleteEventHandler;
            _scanner.FixCompleted += OnFixCompleteEventHandler;
            SystemScan.DriverIgnored += OnDriverIgnored;
        }

        private void OnDriverIgnored(Driver driverIgnored)
        {
            HideDriverInToaster(driverIgnored);
        }

        private void OnFixCompleteEventHandler(object sender, EventArgs e)
        {
            // Treats the driver last clicked in SystemScan as the one that was fixed.
            HideDriverInToaster(SystemScan.LastClickedDriver);
        }

        public void OnScanCompleteEventHandler(object sender, EventArgs e)
        {
            try
            {
                // Scans that are neither single-device nor daily show nothing.
                if (!_scanner.IsSingleDeviceScan && !IsDailySecretScan)
                {
                    return;
                }

                List<Driver> drivers = new List<Driver>();

                foreach (List<Driver> categoryDrivers in _scanner.DetectedDrivers.Values)
                {
                    drivers.AddRange(categoryDrivers);
                }


                // Ignored, already updated and up-to-date drivers are never offered.
                drivers.RemoveAll(driver => driver.Ignore || driver.ScanState == DriverScanState.Updated || driver.ScanState == DriverScanState.Installed);
               
                if (_scanner.IsSingleDeviceScan) {
                    // A single-device scan offers only drivers for the detected USB device.
                    drivers.RemoveAll(driver => !driver.IsDetectedUSBDevice);
                }

                if (drivers.Count == 0)
                {
                    IsDailySecretScan = false;
                    return;
                }


                // Single-device wins if both flags are set. Only drivers[0] is offered, with
                // Toaster2 as click source, so e.g. three remaining drivers show just the first.
                // Otherwise the whole list goes to UpdatesAvailable with Toaster3.
                if (_scanner.IsSingleDeviceScan)
                {
                    ShowInstallAvailable(drivers[0], (Driver drv) =>
                    {
                        _view.NavigateToTab(Tabs.SystemScan, null);
                        SystemScan.UpdateDriverClicked(drv.Name, ((int)drv.Category).ToString(), SystemScan.UpdateClickSource.Toaster2);
                    });
                }
                else
                {
                    ShowUpdatesAvailable(drivers, (Driver drv) =>
                    {
                        _view.NavigateToTab(Tabs.SystemScan, null);
                        SystemScan.UpdateDriverClicked(drv.Name, ((int)drv.Category).ToString(), SystemScan.UpdateClickSource.Toaster3);
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "ToasterManager.OnScanCompleteEventHandler");
            }

            IsDailySecretScan = false;
        }

        public void SetNotifyIcon(NotifyIcon notify)
        {
            _notifyIcon = notify;
        }

        /// <summary>
        /// SetNotifyIcon must have run first. The text is built from three translated pieces in
        /// AppLanguage and shown for 5000 ms.
        /// </summary>
        public void ShowBalloon(string deviceUniqueId)
        {
            string message = 

                translate.getLangString("Driver Whiz has detected that an ", AppLanguage)+
                translate.getLangString("Unknown", AppLanguage)+
                translate.getLangString(" USB device has been connected to your computer and is currently searching for the latest driver.", AppLanguage);

            _notifyIcon.ShowBalloonTip(5000, "DriverWhiz", message, ToolTipIcon.Info);
        }

        public void ShowInstallAvailable(Driver driver, Action<Driver> installClickedAction)
        {
            try
            {
                // The icon is toggled before the dismissed check, so this happens even when no
                // toaster follows.
                _notifyIcon.Visible = false;
                _notifyIcon.Visible = true;
                if (Dismissed.Instance.IsDismissed(driver))
                {
                    return;
                }

                // The constructor calls OnToasterShow, so a previous toaster is hidden before this
                // one's events are wired.
                InstallAvailable toaster = new InstallAvailable(driver, OnToasterShow, OnToasterHide);
                toaster.DismissClicked += (Driver drv) =>
                {
                    Dismissed.Instance.Dismiss(drv);
                    SystemScan.IgnoreDriverClicked(drv.Name, drv.Category.ToString(), false);
                };
                toaster.InstallNowClicked += installClickedAction;
            }
            catch (Exception e)
            {
                Logger.Report_Error(e, "ToastersManager.ShowInstallAvailable");
            }
        }


        public void ShowUpdatesAvailable(List<Driver> drivers, Action<Driver> updateClicked)
        {
            try
            {
                // Dismissed drivers are dropped. If none remain, no toaster is created and the
                // current one stays.
                List<Driver> visible = drivers.FindAll(drv => !Dismissed.Instance.IsDismissed(drv));

                if (visible.Count == 0)
                {
                    return;
                }

                UpdatesAvailable toaster = new UpdatesAvailable(visible, OnToasterShow, OnToasterHide);
                toaster.DismissClicked += (Driver drv) => {
                    Dismissed.Instance.Dismiss(drv);
                    SystemScan.IgnoreDriverClicked(drv.Name, ((int)drv.Category).ToString(), false);
                };
                toaster.InstallNowClicked += updateClicked;
            }
            catch (Exception e)
            {
                Logger.Report_Error(e, "ToastersManager.ShowUpdatesAvailable");
            }
        }
        
        /// <summary>
        /// Called from toaster constructors. BaseToaster.Hide does not run the old toaster's
        /// onHide, so OnToasterHide is called here before the new toaster is stored.
        /// </summary>
        private void OnToasterShow(BaseToaster toaster)
        {
            if (_currentVisibleToaster != null)
            {
                _currentVisibleToaster.Hide();
                OnToasterHide();
            }
            _currentVisibleToaster = toaster;
        }

        private void OnToasterHide()
        {
            _currentVisibleToaster = null;
        }

        /// <summary>
        /// Only an UpdatesAvailable toaster can drop a single row, and only when the driver's fix
        /// succeeded or it is ignored; e.g. a fix that did not succeed leaves the list unchanged.
        /// Any other visible toaster, or any toaster when the driver is null, is closed outright.
        /// </summary>
        private void HideDriverInToaster(Driver driverToHide)
        {
            if (_currentVisibleToaster == null)
            {
                return;
            }

            UpdatesAvailable updatesToaster = _currentVisibleToaster as UpdatesAvailable;

            if (updatesToaster != null && driverToHide != null)
            {
                if (driverToHide.FixState == DriverFixState.Success || driverToHide.Ignore)
                {
                    updatesToaster.HideDriver(driverToHide);
                }

            }
            else
            {
                _currentVisibleToaster.Hide();
                OnToasterHide();
            }
        }
    }
}
