/*
 * Fills the About page in the main view with license and version data and routes its button
 * clicks. InitPage stores the view, license and presenter in static fields and subscribes to the
 * license's ValidateComplete, so each completed validation reloads the page through the single
 * instance. InitPage must run before Load or PageClicked, since both rely on those fields. Load
 * builds an AboutData, serializes it, and calls the AboutModel set method on the About iframe
 * domain.
 */
using System;
using ValvoZa.DW.MVP;
using ValvoZa.DW.Trackers;
using ValvoZa.DW.Licensing;
using ValvoZa.DW.Utils;
using Newtonsoft.Json;

namespace ValvoZa.DW.UI.Pages
{
    public class AboutPage
    {
        private const string Domain = "About";
        private const string MainModel = "AboutModel";
        private const string SetMethod = "set";

        public class AboutData
        {
            public bool IsRegistered;
            public string ExpiryDate;
            public string SubscriptionType;
            public string ProductVersion;
        }

        #region Singleton

        /// <summary>
        /// Created lazily by GetInstance. The instance has no state of its own, and all data lives
        /// in the static fields at the end of the class.
        /// </summary>
        private static AboutPage _this;

        private AboutPage() { }

        #endregion

        public enum Buttons
        {
            GoToHomePage,
            GetLicenseKey,
            EulaLink,
            PrivacyLink,
            UninstallLink
        }

        public static void InitPage(IMainView view, License license, Presenter presenter)
        {
            _view = view;
            _license = license;
            _presenter = presenter;

            // Each InitPage call adds another handler. The isLicenseValid flag is not used,
            // because Load reads _license.Status itself.
            _license.ValidateComplete += (bool isLicenseValid) =>
            {
                GetInstance().Load();
            };
        }

        /// <summary>
        /// True once InitPage has stored the view.
        /// </summary>
        public static bool IsInitialized
        {
            get {
                return _view != null;
            }
        }

        public static AboutPage GetInstance()
        {
            if (_this == null)
            {
                _this = new AboutPage();
            }

            return _this;
        }

        public void Load()
        {      
            // IsRegistered is true only for LicenseStatus.Valid. ExpiryDate keeps only the date
            // part of ExpirationDate, but DateTime.ToString still prints a midnight time in the
            // current culture's format.
            AboutData data = new AboutData
            {
                 IsRegistered = _license.Status == LicenseStatus.Valid,
                 ExpiryDate = _license.ExpirationDate.Date.ToString(),
                 SubscriptionType = _license.Type.ToString(),
                 ProductVersion = Logger.ApplicationVersion
            };

            string json = JsonConvert.SerializeObject(data);
            _view.InvokeObjectMethodOnIFrameDomain(Domain, MainModel, SetMethod, json);
        }

        /// <summary>
        /// The first two buttons go through the presenter instance; the link buttons open fixed
        /// URLs through the static OpenUrlInBrowser.
        /// </summary>
        public void PageClicked(Buttons button)
        {
            switch (button)
            {
                case Buttons.GoToHomePage:
                    _presenter.OpenProductPage();
                    break;
                case Buttons.GetLicenseKey:
                    _presenter.RegisterNowButtonClicked();
                    break;
                case Buttons.EulaLink:
                    Presenter.OpenUrlInBrowser(Links.EulaLink);
                    break;
                case Buttons.PrivacyLink:
                    Presenter.OpenUrlInBrowser(Links.PrivacyLink);
                    break;
                case Buttons.UninstallLink:
                    Presenter.OpenUrlInBrowser(Links.UninstallLink);
                    break;
                // Values outside the enum do nothing.
                default:
                    
                    break;
            }
        }

        private static IMainView _view;
        private static License _license;
        private static Presenter _presenter;
    }
}
