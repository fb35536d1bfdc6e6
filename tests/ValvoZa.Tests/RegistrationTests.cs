/*
 * Checks the unlicensed paths. Updating a driver after a scan must lead to the registration
 * prompt, and activation keys are refused when blank or when the licence check fails. Results come
 * from the models and message boxes the shared Presenter produces, and from the License object's
 * ValidateComplete event.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using ValvoZa.DW.Licensing;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.UI.Pages;
using ValvoZa.DW.UserSettings;
using Xunit;
using License = ValvoZa.DW.Licensing.License;

namespace ValvoZa.Tests
{
    public class RegistrationTests : AppTest
    {
        [Fact]
        public void UpdatingADriverWithoutALicenceLeadsToRegistrationNotToAnUpdate()
        {
            DeviceTree.LayStandardPC();
            DeviceTree.SetScanAreas(systemDevices: false, unplugged: true, brandedOnly: true);
            App.Scan();
            App.Mark();

            // The category is passed as the enum's number in text, the form the pages send.
            Presenter.UpdateDriverClicked("Intel(R) Ethernet Connection", ((int)DriverCategory.NetAdapter).ToString());
            Presenter.SystemScanPageClicked(SystemScan.Buttons.UpdateDrivers);

            JToken askForRegistration = App.LastModel("RegisterNowModel");
            Assert.Equal(0, (int)askForRegistration["State"]);
            JToken registerFlow = App.LastModel("RegisterFlowModel");
            // The prompt carries the last scan's counts: one missing and one outdated device from
            // the standard PC.
            Assert.Equal("1", (string)registerFlow["Missing"]);
            Assert.Equal("1", (string)registerFlow["OutOfDate"]);
            // No update model may be pushed without a licence.
            Assert.Null(App.LastModel("UpdateDriversModel"));
            Assert.True(Presenter.IsAllowedNavigationToPage());
        }

        [Fact]
        public void ActivationKeyIsCheckedWithTheLicenceServerAndRefused()
        {
            MessageBoxes.Clear();
            // A key of whitespace only counts as empty and is refused before any licence check.
            Presenter.SubmitActivationKeyClicked("  ");
            Assert.Equal(new[] { "Please enter your activation key." }, MessageBoxes.Texts);

            License license = Presenter.getLicense();
            var results = new System.Collections.Concurrent.ConcurrentQueue<bool>();
            Action<bool> keepResult = results.Enqueue;
            // The handler is removed in finally, so a failed wait does not leave it attached to
            // the shared licence.
            license.ValidateComplete += keepResult;
            try
            {
                Presenter.SubmitActivationKeyClicked("ABCD-EFGH-1234");
                MessageBoxes.WaitFor("The activation key is not valid.");
            }
            finally
            {
                license.ValidateComplete -= keepResult;
            }

            Assert.Equal(new[] { false }, results);
            Assert.Equal(LicenseStatus.Invalid, license.Status);
            Assert.True(string.IsNullOrEmpty(GeneralSettings.GetInstance().RegistrationKey.Value));
            // The wait popup is shown and then hidden around the check, in that order.
            Assert.Equal(new object[] { true, false }, App.Calls("ShowPopupWait").Select(call => call.Arguments[0]));
        }
    }
}
