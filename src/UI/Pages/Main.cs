namespace ValvoZa.DW.UI.Pages
{
    /// <summary>
    /// The main window's title bar buttons and navigation entries; the page sends their numbers.
    /// </summary>
    public class Main
    {
        public enum Buttons
        {
            MinimizeApplication,
            CloseApplication,
            Help
        }

        public enum Pages
        {
            SystemScan,
            Overview,
            Settings,
            About
        }
    }
}
