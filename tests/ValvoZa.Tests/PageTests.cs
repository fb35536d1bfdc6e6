using System.IO;
using System.Linq;
using ValvoZa.DW.Language;
using ValvoZa.DW.UI.Pages;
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
            Assert.Equal(0, (int)App.Models().First(model => model.Item1 == "UpdateModel").Item3["State"]);
            App.WaitForModel("UpdateModel", update => (int)update["State"] == 2);
            Assert.Single(App.Calls("ShowWindowInFront"));
        }

        [Fact]
        public void TextsComeFromTheLanguagesStringsFileElseStayEnglish()
        {
            string folder = Path.Combine(App.Folder, "WebUI", "xx");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "strings.xml"), "<strings><string key=\"Help\">Hilfe</string></strings>");

            Assert.Equal("Hilfe", translate.getLangString("Help", "xx"));
            Assert.Equal("Exit", translate.getLangString("Exit", "xx"));
            Assert.Equal("Help", translate.getLangString("Help", "zz"));
        }
    }
}
