using System.IO;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.UI.Popups;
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
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        [Fact]
        public void DriverFeedbackReachesTheServerAndThanksTheUser()
        {
            DeviceTree.LayStandardPC();
            DeviceTree.SetScanAreas(systemDevices: false, unplugged: true, brandedOnly: true);
            App.Scan();
            App.Mark();

            Presenter.DriverFeedback("Intel(R) Ethernet Connection", ((int)DriverCategory.NetAdapter).ToString(), DriverFeedbackType.ReportProblem, "The adapter drops the link");

            Assert.Contains("The adapter drops the link", Log("feedback"));
            Assert.Contains("Intel(R) Ethernet Connection", Log("feedback"));
            Assert.Equal((int)Feedback.States.FailedInstallThanks, (int)App.LastModel("FeedbackModel")["State"]);
        }

        [Fact]
        public void SupportQuestionNeedsAnEmailAndReachesTheServer()
        {
            MessageBoxes.Clear();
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
