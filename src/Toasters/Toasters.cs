using System.Windows.Forms;
using ValvoZa.DW.UserSettings;

namespace ValvoZa.DW.Toasters
{
    public static class Toasters
    {
        public static string UpdateDriverFromFolder;
        public static string InstallAvailable;
        public static string UpdatesAvailable;
        public static string getValueFromXML;
        /// <summary>
        /// Paths are built once, on first use of Toasters, from the language setting at that
        /// moment. A later language change is not picked up. Example:
        /// StartupPath\WebUI\&lt;language&gt;\toasters\installavailable.html.
        /// </summary>
        static Toasters()
        {
            getValueFromXML = GeneralSettings.GetInstance().Language.Value.ToString();
            UpdateDriverFromFolder = Application.StartupPath + "\\WebUI\\" + getValueFromXML + "\\toasters\\updatefromfolder.html";
            InstallAvailable = Application.StartupPath + "\\WebUI\\" + getValueFromXML + "\\toasters\\installavailable.html";
            UpdatesAvailable = Application.StartupPath + "\\WebUI\\" + getValueFromXML + "\\toasters\\UpdatesAvailable.html";
        }
    }
}
