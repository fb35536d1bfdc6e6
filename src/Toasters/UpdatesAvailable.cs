/*
 * Toaster listing several drivers. The list is serialized as the page model and kept as _currList,
 * and the page sends back a position in that list as jsonData with each click. InstallNow raises
 * InstallNowClicked for the driver at that position. NotNow hides the whole toaster. Dismiss
 * raises DismissClicked, removes that entry, and hides the toaster once the list is empty.
 * HideDriver lets the manager remove a driver from both the page and the list.
 */
using System;
using System.Collections.Generic;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.GUI.Forms;
using Newtonsoft.Json;
using ValvoZa.DW.Utils;

namespace ValvoZa.DW.Toasters
{
    internal class UpdatesAvailable : BaseToaster
    {

        public event Action<Driver> InstallNowClicked;
        public event Action<Driver> DismissClicked;
        private Action<BaseToaster> _onShow;
        private Action _onHide;


        /// <summary>
        /// Holds the caller's List itself, so removals here also change the list the caller passed.
        /// </summary>
        private readonly List<Driver> _currList;

        public class ModelData
        {
            public string DeviceName;
            public string DeviceImage;
        }

        private enum Buttons
        {
            InstallNow,
            NotNow,
            Dismiss,
        }

        public UpdatesAvailable(List<Driver> drivers, Action<BaseToaster> onShow, Action onHide) : base(Toasters.UpdatesAvailable, 350, 250)
        {
            JsonData = JsonConvert.SerializeObject(drivers);
            ObjectName = "UpdatesAvailableModel";
            _currList = drivers;
            _onShow = onShow;
            _onHide = onHide;
            _onShow(this);
        }


        protected override void ButtonClicked(int button, string jsonData)
        {
            try
            {
                // The page sends the row index as text, e.g. "2" selects _currList[2]. It is
                // parsed before the switch, so even NotNow fails unless jsonData holds a valid
                // index: a non-numeric or out-of-range value throws and is only logged.
                int index = Convert.ToInt16(jsonData);
                Driver driver = _currList[index];

                switch ((Buttons)button)
                {
                    case Buttons.InstallNow:
                        if (InstallNowClicked != null)
                        {
                            InstallNowClicked(driver);
                        }
                        break;
                    case Buttons.NotNow:
                        Hide();
                        _onHide();
                        break;
                    case Buttons.Dismiss:
                        if (DismissClicked != null)
                        {
                            DismissClicked(driver);
                        }
                        // Later entries shift down by one, e.g. dismissing index 0 of three makes
                        // the old index 1 the new 0, so indexes the page sends afterwards must
                        // reflect the removal.
                        _currList.RemoveAt(index);
                        HideToasterIfNoMoreUpdatesAvailable();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Report_Error(e, "Toasters.UpdatesAvailable.ButtonClicked");
            }
        }

        private void HideToasterIfNoMoreUpdatesAvailable()
        {
            if (_currList.Count == 0)
            {
                Hide();
                _onHide();
            }
        }

        public void HideDriver(Driver driver)
        {
            InvokeJsMethod("hideDriver", JsonConvert.SerializeObject(driver));
            // List.Remove matches by the type's Equals. If the driver is absent nothing is
            // removed, but the empty check still runs.
            _currList.Remove(driver);
            HideToasterIfNoMoreUpdatesAvailable();
        }
    }
}
