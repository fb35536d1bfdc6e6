/*
 * Builds, once per process, the paths to three localized HTML toaster pages under the
 * application's WebUI folder. The language used is the one general settings report when the class
 * is first touched.
 */
using System.Windows.Forms;
using ValvoZa.DW.UserSettings;

namespace ValvoZa.DW.Toasters
{
    public static class Toasters
    {
        public static string UpdateDriverFromFolder;
        public static string InstallAvailable;
        public static string UpdatesAvailable;
        public static string AppLanguage;
        static Toasters()
        {
            // The language is read only in the static constructor, so these paths keep it even if
            // the setting changes later, unless the fields are reassigned.
            AppLanguage = GeneralSettings.GetInstance().Language.Value.ToString();
            UpdateDriverFromFolder = Application.StartupPath + "\\WebUI\\" + AppLanguage + "\\toasters\\updatefromfolder.html";
            InstallAvailable = Application.StartupPath + "\\WebUI\\" + AppLanguage + "\\toasters\\installavailable.html";
            UpdatesAvailable = Application.StartupPath + "\\WebUI\\" + AppLanguage + "\\toasters\\UpdatesAvailable.html";
        }
    }
}
