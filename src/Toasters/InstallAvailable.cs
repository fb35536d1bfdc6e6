/*
 * Toaster offering a single driver. It serializes the driver as the page model and registers
 * itself through onShow while it is still being constructed. It then maps page button indexes to
 * actions. InstallNow raises InstallNowClicked with the stored driver and leaves the toaster open.
 * NotNow hides it and calls onHide. Dismiss raises DismissClicked, then hides and calls onHide.
 * Callers attach to the events after construction.
 */
using System;
using System.Windows.Forms;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.UI.Pages;
using ValvoZa.DW.Utils;
using ValvoZa.DW.GUI.Forms;
using ValvoZa.DW.Trackers;
using Newtonsoft.Json;

namespace ValvoZa.DW.Toasters
{
    class InstallAvailable : BaseToaster
    {
        public event Action<Driver> InstallNowClicked;
        public event Action<Driver> DismissClicked;
        private readonly Driver _currDriver;
        private Action<BaseToaster> _onShow;
        private Action _onHide;

        /// <summary>
        /// Values follow declaration order (InstallNow 0, NotNow 1, Dismiss 2) and must match the
        /// button numbers the page sends.
        /// </summary>
        private enum Buttons
        {
            InstallNow,
            NotNow,
            Dismiss,
        }

        public InstallAvailable(Driver driver, Action<BaseToaster> onShow, Action onHide)  : base(Toasters.InstallAvailable, 300, 250)
        {
            JsonData = JsonConvert.SerializeObject(driver);
            ObjectName = "InstallAvailableModel";
            _currDriver = driver;
            _onShow = onShow;
            _onHide = onHide;
            // Runs before the constructor returns, so the manager can hide any previous toaster
            // before this one's events are wired.
            _onShow(this);
        }

        protected override void ButtonClicked(int button, string jsonData)
        {
            // Exceptions from event handlers are logged here, not rethrown to the form.
            try
            {
                switch ((Buttons)button)
                {
                    case Buttons.InstallNow:
                        if (InstallNowClicked != null)
                        {
                            InstallNowClicked(_currDriver);
                        }
                        break;
                    case Buttons.NotNow:
                        Hide();
                        _onHide();
                        break;
                    case Buttons.Dismiss:
                        if (DismissClicked != null)
                        {
                            DismissClicked(_currDriver);
                        }
                        Hide();
                        _onHide();
                        break;
                    // Button numbers outside the enum do nothing.
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Report_Error(e, "Toasters.InstallAvailable.ButtonClicked");
            }
        }
    }
}
