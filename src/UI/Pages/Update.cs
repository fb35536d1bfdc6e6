/*
 * Drives the update page by relaying the state of an AppUpdate instance to the web view as JSON
 * and turning button clicks into updater calls. InitPage must run first. It stores the view and
 * updater in static fields, wires the updater's events to the one shared instance, and migrates a
 * leftover settings backup. Load then pushes the current state and starts a check. The CheckEnded,
 * DownloadProgress and DownloadEnded handlers move State between the enum values and send a model
 * update after each change.
 */
using System;
using ValvoZa.DW.MVP;
using ValvoZa.DW.Updates;
using Newtonsoft.Json;
using ValvoZa.DW.Utils;
using System.IO;
using ValvoZa.DW.Utils.Helpers;
using ValvoZa.DW.Licensing;
using System.Windows.Forms;

namespace ValvoZa.DW.UI.Pages
{
    public class Update
    {
        private const string Domain = "Update";
        private const string UpdateModel = "UpdateModel";
        private const string SetMethod = "set";

        private static Update _this;
        private static IMainView _view;
        private static AppUpdate _updater;

        private States State = States.Checking;

        public enum States
        {
            Checking,
            IsAvailable,
            NotAvailable,
            Downloading,
            ReadyToInstall,
            Installing,
        }

        public enum Buttons
        {
            Cancel,
            Download,
            Install,
            Continue
        }

        /// <summary>
        /// A second call adds another pair of CheckEnded and DownloadEnded handlers, so each such
        /// event would update the page twice. DownloadProgress is assigned rather than added, so it
        /// is simply replaced.
        /// </summary>
        public static void InitPage(IMainView view, AppUpdate updater)
        {
            _view = view;
            _updater = updater;
            Update.GetInstance().ConfigureUpdateEvents();

            CheckForOldSettingsXml();
        }

        public static bool IsInitialized
        {
            get
            {
                // Only the view is checked, not the updater.
                return _view != null;
            }
        }

        /// <summary>
        /// Creates the shared instance on the first call. The handlers wired in InitPage capture
        /// this instance, so its State is the one they change.
        /// </summary>
        public static Update GetInstance()
        {
            if (_this == null)
                _this = new Update();

            return _this;
        }

        public void Load()
        {
            UpdatePageState();
            _updater.Check(true);
        }

        public void ConfigureUpdateEvents()
        {
            _updater.CheckEnded += new Action<bool, Version>((updateAvailable, version) =>
            {
                if (updateAvailable)
                {
                    State = States.IsAvailable;
                }
                else
                {
                    State = States.NotAvailable;
                }

                UpdatePageState();
            });
            _updater.DownloadProgress = new DownloadProgressCallback((progress) =>
            {
                // stop downloading if "Cancel" was clicked => state was changed
                bool stop = State != States.Downloading;

                // The page gets the progress even on the call that stops. Cancel and Continue set
                // State away from Downloading, so the next progress callback returns true.
                UpdatePageState(progress);
                return stop;
            });
            _updater.DownloadEnded += new Action<bool>((result) =>
            {
                if (!result)
                {
                    // A failed download puts the page back to showing the update as available.
                    State = States.IsAvailable;
                }
                else
                {
                    State = States.ReadyToInstall;
                }

                UpdatePageState();
            });
        }
        /// <summary>
        /// Sent to the page as the model; Json.NET writes State as its numeric enum value unless a
        /// converter is configured.
        /// </summary>
        public class UpdateData
        {
            public States State;
            public int Progress;
        }

        public void PageClicked(Buttons clickedButton)
        {
            switch (clickedButton)
            {
                // Cancel and Continue change State without pushing it, so the page only learns of
                // it at the next event or Load.
                case Buttons.Cancel:
                    _updater.Cancel();
                    State = States.Checking;
                    break;
                case Buttons.Download:
                    _updater.Download(true);
                    // Setting Downloading here is what makes the progress callback keep returning
                    // false.
                    State = States.Downloading;
                    UpdatePageState();
                    break;
                case Buttons.Install:
                    _updater.Install(true);
                    State = States.Installing;
                    UpdatePageState();
                    break;
                case Buttons.Continue:
                    State = States.Checking;
                    break;
            }
        }

        private void UpdatePageState(int progress = 0)
        {
            // Progress defaults to 0, so every push except those from the progress callback
            // reports zero.
            string data = JsonConvert.SerializeObject(new UpdateData { State = State, Progress = progress });
            _view.InvokeObjectMethodOnDomain(Domain, UpdateModel, SetMethod, data);
        }

        /// <summary>
        /// Check if old settings.bak file exists to load the license key
        /// and delete it afterwards
        /// </summary>
        private static void CheckForOldSettingsXml()
        {
            try
            {
                string xmlPath = Application.StartupPath + "\\settings.bak";
                if (!File.Exists(xmlPath))
                    return;

                XmlHelper xml = new XmlHelper(xmlPath);
                string key = xml.GetElement("LicenseKey", "LicenseInformation");

                if (!String.IsNullOrEmpty(key))
                {
                    // Validates the recovered key with the second argument true and no third
                    // argument.
                    License.GetInstance().Validate(key, true, null);
                }

                // Reached only when every earlier step succeeded, whether or not a key was found.
                // If reading or validation throws, the backup stays and is tried again on the next
                // InitPage.
                File.Delete(xmlPath);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "Update.CheckForOldSettingsXml");
            }
        }
    }
}
