/*
 * Shows and hides the registration popup by sending a JSON view model to the RegisterFlowModel
 * object in the Popups domain, and passes its buttons on to the presenter. InitPage keeps the view
 * and presenter in static fields; the scanner argument is not stored. Load reads the scan summary
 * when it is called, so the popup shows the counts of that moment.
 */
using ValvoZa.DW.MVP;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.UI.Pages;
using Newtonsoft.Json;

namespace ValvoZa.DW.UI.Popups
{
    /// <summary>
    /// The popup that asks an unregistered user who wants an update to buy or enter a key.
    /// InitPage must run before Load, Hide or PageClicked.
    /// </summary>
    public class RegisterFlow
    {
        /// <summary>
        /// Domain, object and method names passed to InvokeObjectMethodOnDomain; the page side must
        /// use the same strings.
        /// </summary>
        private const string Domain = "Popups";
        private const string RegisterFlowModel = "RegisterFlowModel";
        private const string SetMethod = "set";
        private const string HideMethod = "hide";

        private static IMainView _view;
        private static Presenter _presenter;

        public enum LoadOn
        {
            ScanCompleted
        }

        public enum Buttons
        {
            BuyNow,
            EnterKey,
            Close
        }

        /// <summary>
        /// Serialized with Json.NET, so these field names become the JSON property names; LoadOn
        /// goes out as its number by default (ScanCompleted as 0), and a null Driver as null.
        /// </summary>
        private class ViewModel
        {
            public LoadOn LoadOn;
            public Driver Driver;
            public string Missing;
            public string OutOfDate;
        }

        public static void InitPage(IMainView view, DriversScanner scanner, Presenter presenter)
        {
            _view = view;
            _presenter = presenter;
        }

        public static bool IsInitialized
        {
            get { return _view != null; }
        }

        /// <summary>
        /// Shows the popup with the driver the user wants (null for all) and the scan's counts.
        /// </summary>
        public static void Load(LoadOn loadOn, Driver driver)
        {
            SystemScan.ScanSummaryData summary = SystemScan.GetDriversPerState();
            ViewModel viewModel = new ViewModel
            {
                LoadOn = loadOn,
                Driver = driver,
                Missing = summary.Missing,
                OutOfDate = summary.OutOfDate
            };

            _view.InvokeObjectMethodOnDomain(Domain, RegisterFlowModel, SetMethod, JsonConvert.SerializeObject(viewModel));
        }

        public static void Hide()
        {
            // Hiding needs no model, so an empty argument string is sent.
            _view.InvokeObjectMethodOnDomain(Domain, RegisterFlowModel, HideMethod, "");
        }

        public static void PageClicked(Buttons button)
        {
            switch (button)
            {
                case Buttons.BuyNow:
                    // BuyNow leaves the popup shown.
                    _presenter.GetActivationKeyClicked();
                    break;
                case Buttons.EnterKey:
                    // Hidden before the presenter is called, so the popup is already gone when the
                    // registration step begins.
                    Hide();
                    _presenter.RegisterButtonClicked();
                    break;
                case Buttons.Close:
                    Hide();
                    break;
            }
        }
    }
}
