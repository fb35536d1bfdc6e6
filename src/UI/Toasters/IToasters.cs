/*
 * Contract for tray notifications: it receives a NotifyIcon, then shows a balloon by device id, or
 * install and update offers whose click callbacks receive the Driver.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.Updates;

namespace ValvoZa.DW.UI.Toasters
{
    interface IToasters
    {
        void SetNotifyIcon(NotifyIcon notify);
        void ShowBalloon(string deviceUniqueId);
        void ShowInstallAvailable(Driver driver, Action<Driver> installClickedAction);
        void ShowUpdatesAvailable(List<Driver> drivers, Action<Driver> updateClicked);
    }
}
