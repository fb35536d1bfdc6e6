/*
 * Shows feedback popups and forwards driver feedback to the scanner. InitPage stores the view and
 * scanner and hooks FixCompleted, so each completed fix opens the InstallFeedback state for the
 * driver last clicked in SystemScan. Load sends a driver and state pair to the FeedbackModel set
 * method on the Popups domain. DriverFeedback looks up a driver by category and name and passes it
 * to the scanner.
 */
using System;
using ValvoZa.DW.MVP;
using ValvoZa.DW.Trackers;
using ValvoZa.DW.UI.Toasters;
using Newtonsoft.Json;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.UserSettings;

namespace ValvoZa.DW.UI.Popups
{
    class Feedback
    {
        private const string Domain = "Popups";
        private const string FeedbackModel = "FeedbackModel";
        private const string SetMethod = "set";
        private const string HideMethod = "hide";


        private class ViewModel
        {
            public Driver Driver;
            /// <summary>
            /// Json.NET writes this enum as its number by default, e.g. ReportProblemFeedback as 3.
            /// </summary>
            public States State;
        }

        public enum States
        {
            InstallFeedback,
            SuccesfullInstallThanks,
            FailedInstallThanks,
            ReportProblemFeedback
        }

        private static IMainView _view;
        private static DriversScanner _scanner;

        public static void InitPage(IMainView view, DriversScanner scanner, Presenter presenter, ValvoZa.DW.Licensing.ILicense license)
        {
            _view = view;
            _scanner = scanner;
            _scanner.FixCompleted += OnFixCompleted;
        }

        private static void OnFixCompleted(object sender, EventArgs e)
        {
            Load(States.InstallFeedback, UI.Pages.SystemScan.LastClickedDriver);
        }

        /// <summary>
        /// A null driver is sent as a null Driver field in the JSON.
        /// </summary>
        public static void Load(States state, Driver driver = null)
        {
            ViewModel viewModel = new ViewModel
            {
                Driver = driver,
                State = state
            };
            _view.InvokeObjectMethodOnDomain(Domain, FeedbackModel, SetMethod,JsonConvert.SerializeObject(viewModel));
        }

        public static void DriverFeedback(string name, string category, DriverFeedbackType feedbackType, string comment)
        {
            // category arrives as the numeric enum value in text, e.g. "2" selects DriverCategory
            // 2. If no driver in that category has the name, Find returns null and null is passed
            // to the scanner.
            Driver driver = _scanner.DetectedDrivers[(DriverCategory)Convert.ToInt16(category)].Find(d => d.Name == name);
            _scanner.DriverFeedback(driver, feedbackType, comment);
        }
    }
}
