/*
 * Checks what the user sends out. Driver feedback and support questions go through the Presenter
 * to the local driver server, and the tests read them back from feedback.log and support.log in
 * the test folder. A custom report goes straight from Logger to a one-shot HttpListener. The
 * assertions read those logs, the models pushed to the mock view and the recorded message-box
 * texts.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.UI.Popups;
using ValvoZa.DW.Utils;
using Xunit;

namespace ValvoZa.Tests
{
    /// <summary>
    /// What the user sends to the driver server: feedback on a driver and support questions.
    /// </summary>
    public class ServerTests : AppTest
    {
        private static string Log(string name)
        {
            string log = Path.Combine(App.Folder, name + ".log");
            // A missing log reads as empty, so a "nothing was sent" check still works before the
            // first request.
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        [Fact]
        public void DriverFeedbackReachesTheServerAndThanksTheUser()
        {
            DeviceTree.LayStandardPC();
            DeviceTree.SetScanAreas(systemDevices: false, unplugged: true, brandedOnly: true);
            App.Scan();
            App.Mark();

            // The driver is looked up by name and numeric category from the last scan.
            Presenter.DriverFeedback("Intel(R) Ethernet Connection", ((int)DriverCategory.NetAdapter).ToString(), DriverFeedbackType.ReportProblem, "The adapter drops the link");

            Assert.Contains("The adapter drops the link", Log("feedback"));
            Assert.Contains("Intel(R) Ethernet Connection", Log("feedback"));
            // A problem report is answered with the failed-install thanks state.
            Assert.Equal((int)Feedback.States.FailedInstallThanks, (int)App.LastModel("FeedbackModel")["State"]);
        }

        [Fact]
        public async Task CustomReportReachesItsTrackerWhole()
        {
            var tracker = new HttpListener();
            string url = "http://localhost:" + App.FreePort() + "/";
            tracker.Prefixes.Add(url);
            tracker.Start();
            var hit = tracker.GetContextAsync();

            // The tracker URL already holds a query, and the report has to arrive as its report
            // parameter.
            Logger.Report_Custom("Quit", url + "?leadTrackerId=9049");

            // WhenAny returns hit itself only if the request came within 20 seconds.
            Assert.Same(hit, await Task.WhenAny(hit, Task.Delay(20000, TestContext.Current.CancellationToken)));
            string report = (await hit).Request.QueryString["report"];
            (await hit).Response.Close();
            tracker.Stop();
            Assert.StartsWith("{\"log_type\" : \"Quit\", \"app_version\" : \"" + Logger.ApplicationVersion + "\"", report);
            // Checking both the start and the end shows the JSON report arrived whole, not cut off
            // in the URL.
            Assert.EndsWith("} }", report);
        }

        [Fact]
        public void SupportQuestionNeedsAnEmailAndReachesTheServer()
        {
            MessageBoxes.Clear();
            // An empty e-mail address is refused with one message, and nothing reaches the support
            // log.
            Presenter.SendQuestionForm("Ann", "", "Which driver fits my printer?", "", false);
            Assert.Equal(new[] { "Please fill in your name, your e-mail address and your message." }, MessageBoxes.Texts);
            Assert.DoesNotContain("Which driver fits my printer?", Log("support"));

            MessageBoxes.Clear();
            Presenter.SendQuestionForm("Ann", "ann@example.org", "Which driver fits my printer?", "", false);

            Assert.Contains("ann@example.org", Log("support"));
            Assert.Contains("Which driver fits my printer?", Log("support"));
            Assert.Equal(new[] { "Your message has been sent. Thank you." }, MessageBoxes.Texts);
        }
    }
}
