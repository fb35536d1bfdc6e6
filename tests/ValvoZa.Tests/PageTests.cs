/*
 * Checks the About, Update and language parts of the UI through the shared Presenter: page loads
 * and button clicks go in, and the models pushed to the mock view come out. One update test runs
 * with no update server, so the check fails. Another serves the download from a local HttpListener
 * and then tries to install that unsigned file. The last test writes a strings.xml for a made-up
 * language into the WebUI folder and reads texts back through translate.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using ValvoZa.DW.Language;
using ValvoZa.DW.UI.Pages;
using ValvoZa.DW.Updates;
using ValvoZa.DW.Utils;
using Xunit;

namespace ValvoZa.Tests
{
    public class PageTests : AppTest
    {
        [Fact]
        public void AboutShowsTheVersionAndThatTheCopyIsNotRegistered()
        {
            Presenter.NavigateCompleted("/opt/valvoza/WebUI/en/about.html");

            Assert.Equal(Logger.ApplicationVersion, (string)App.LastModel("AboutModel")["ProductVersion"]);
            Assert.False((bool)App.LastModel("AboutModel")["IsRegistered"]);
        }

        [Fact]
        public void UpdateCheckShowsCheckingThenNotAvailableWithoutItsServer()
        {
            Presenter.OnCheckForUpdatesClick();

            Assert.True(Update.IsInitialized);
            // First() takes the earliest UpdateModel push, which must carry state 0 before the
            // failing check moves the page to state 2.
            Assert.Equal(0, (int)App.Models().First(model => model.Item1 == "UpdateModel").Item3["State"]);
            App.WaitForModel("UpdateModel", update => (int)update["State"] == 2);
            Assert.Single(App.Calls("ShowWindowInFront"));
        }

        [Fact]
        public void UpdateDownloadsASetupSentWithoutALengthButRunsNoUnsignedOne()
        {
            var server = new HttpListener();
            string url = "http://localhost:" + App.FreePort() + "/";
            server.Prefixes.Add(url);
            server.Start();
            server.GetContextAsync().ContinueWith(request =>
            {
                // Chunked sending leaves out Content-Length, so the downloader has to read to the
                // end of the stream. The 200000 bytes then show that nothing was cut short.
                request.Result.Response.SendChunked = true;
                request.Result.Response.OutputStream.Write(new byte[200000], 0, 200000);
                request.Result.Response.Close();
            }, TestContext.Current.CancellationToken);
            AppUpdate updater = App.Field<AppUpdate>(Presenter, "_updater");
            // Setting the private check result skips the web check. The download takes its URL
            // from it, and Tag plus AvailableVersion 9.0 give the file name ValvoZaSetup_9.0.exe
            // in the temp folder, checked below.
            App.SetField(updater, "webCheckResult", new CheckResult { Url = url + "setup.exe", Tag = "ValvoZaSetup", AvailableVersion = new Version(9, 0) });

            Presenter.UpdatePageClicked(Update.Buttons.Download);

            // Waits for either end state, so a failed download fails the next assert instead of
            // timing out.
            JToken downloaded = App.WaitForModel("UpdateModel", update => (int)update["State"] == (int)Update.States.ReadyToInstall || (int)update["State"] == (int)Update.States.IsAvailable);
            server.Stop();
            Assert.Equal((int)Update.States.ReadyToInstall, (int)downloaded["State"]);
            Assert.Equal(200000, new FileInfo(Path.Combine(Path.GetTempPath(), "ValvoZaSetup_9.0.exe")).Length);

            Presenter.UpdatePageClicked(Update.Buttons.Install);

            // The zero-filled file is not a signed setup, so the install has to end as Failed
            // instead of running it.
            App.Wait(() => updater.Result.ExitStatus == UpdateTerminationStatus.Failed, "An unsigned setup was run");
            // Closing the popup leaves the page at Checking.
            Presenter.UpdatePageClicked(Update.Buttons.Cancel);
        }

        [Fact]
        public void TextsComeFromTheLanguagesStringsFileElseStayEnglish()
        {
            string folder = Path.Combine(App.Folder, "WebUI", "xx");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "strings.xml"), "<strings><string key=\"Help\">Hilfe</string></strings>");

            // xx has the Help key, so its text is used. Exit is missing from xx's file and zz has
            // no folder, so both return the English text.
            Assert.Equal("Hilfe", translate.getLangString("Help", "xx"));
            Assert.Equal("Exit", translate.getLangString("Exit", "xx"));
            Assert.Equal("Help", translate.getLangString("Help", "zz"));
        }
    }
}
