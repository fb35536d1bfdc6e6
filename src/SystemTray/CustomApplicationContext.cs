/*
 * Runs the application from a tray icon rather than a main window. It owns the NotifyIcon, its
 * context menu and a WebForm whose Presenter does the work. The constructor builds the icon first,
 * then creates the form, tells its presenter whether to scan on launch, and hands the icon to the
 * toaster manager. Clicks on the tray icon and menu items either bring the form forward or call
 * presenter actions. Exit ends the message loop, and Dispose ends the process.
 */
using ValvoZa.DW.GUI.Forms;
using ValvoZa.DW.UserSettings;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ValvoZa.DW.UI.Toasters;
using ValvoZa.DW.Language;

namespace ValvoZa.DW.SystemTray
{
    public class CustomApplicationContext : ApplicationContext
    {
        /// <summary>
        /// The icon is loaded from icon.ico in the executable's folder.
        /// </summary>
        private static readonly string IconFileName     = Application.StartupPath + "\\" + "icon.ico";
        private static readonly string DefaultTooltip   = "Driver Whiz";
        private WebForm mainForm;
        private System.ComponentModel.IContainer components;
        private NotifyIcon notifyIcon;

        /// <summary>
        /// Read once, at type initialization, to translate the menu captions.
        /// </summary>
        public static string AppLanguage = GeneralSettings.GetInstance().Language.Value.ToString();

        /// <summary>
        /// When silent is true, the scan on launch is disabled. Otherwise StartScanOnLaunch
        /// receives isDailyScan.
        /// </summary>
        public CustomApplicationContext(bool silent, bool isLaunchOnBoot, bool isScheduled, bool isDailyScan)
        {
            // This must run before the ToastersManager call below, because that call passes
            // notifyIcon, which InitializeContext creates.
            this.InitializeContext();
            mainForm = new WebForm();

            if (silent)
            {
                 mainForm.Presenter.DisableScanOnLaunch();
            }
            else
            {
                mainForm.Presenter.StartScanOnLaunch(isDailyScan);
            }

            //if launched from scheduling or from startup (boot)
            mainForm.Presenter.IsLaunchedOnBoot = isLaunchOnBoot;

            ToastersManager.GetInstance().SetNotifyIcon(notifyIcon);
        }

        private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            e.Cancel = false;
        }

        private void ShowMainForm()
        {
            // mainForm_Closed sets mainForm to null, and in that case nothing is shown.
            if (mainForm == null)
            {
                return;
            }

            mainForm.ShowWindowInFront(true);
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            this.ShowMainForm();
        }

        private void notifyIcon_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // ShowContextMenu is a non-public NotifyIcon method, so it is found and invoked
                // through reflection to open the menu on right mouse-up. This depends on that
                // private member existing in the WinForms build in use.
                MethodInfo showContextMenu = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.NonPublic | BindingFlags.Instance);
                showContextMenu.Invoke(notifyIcon, null);
            }
            else if (e.Button == MouseButtons.Left)
            {
                this.ShowMainForm();
            }
        }

        private void runScanToolStrip_Click(object sender, EventArgs e)
        {
            ShowMainForm();
        }

        private void updateToolStrip_Click(object sender, EventArgs e)
        {
            // Brings the form forward first, then asks the presenter to check for updates.
            mainForm.ShowWindowInFront(true);
            mainForm.Presenter.OnCheckForUpdatesClick();
        }

        private void helpToolStrip_Click(object sender, EventArgs e)
        {
            mainForm.Presenter.OpenSupportFile();
        }


        /// <summary>
        /// ExitThread ends the context's message loop. The icon is then hidden so it does not stay
        /// in the tray, and the form is closed if it still exists.
        /// </summary>
        private void exitToolStrip_Click(object sender, EventArgs e)
        {
            ExitThread();
            notifyIcon.Visible = false;

            if (mainForm != null)
            {
                mainForm.Close();
            }
        }

        private void mainForm_Closed(object sender, EventArgs e)
        {
            mainForm = null;
        }

        /// <summary>
        /// The icon is created inside components, so disposing components in Dispose releases it.
        /// Menu captions are translated with the language captured at type initialization.
        /// </summary>
        private void InitializeContext()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon = new NotifyIcon(this.components)
            {
                ContextMenuStrip = new ContextMenuStrip(),
                Icon = new Icon(IconFileName),
                Text = DefaultTooltip,
                Visible = true
            };

            this.notifyIcon.ContextMenuStrip.Opening += new CancelEventHandler(this.ContextMenuStrip_Opening);
            this.notifyIcon.DoubleClick += new EventHandler(this.notifyIcon_DoubleClick);
            this.notifyIcon.MouseUp += new MouseEventHandler(this.notifyIcon_MouseUp);

            var runScanToolStrip = new ToolStripMenuItem(translate.getLangString("Run ValvoZa", AppLanguage));
            var updateToolStrip = new ToolStripMenuItem(translate.getLangString("Update Now", AppLanguage));
            var helpToolStrip = new ToolStripMenuItem(translate.getLangString("Help", AppLanguage));
            var exitToolStrip = new ToolStripMenuItem(translate.getLangString("Exit", AppLanguage));

            runScanToolStrip.Click += new System.EventHandler(this.runScanToolStrip_Click);
            updateToolStrip.Click += new System.EventHandler(this.updateToolStrip_Click);
            helpToolStrip.Click += new System.EventHandler(this.helpToolStrip_Click);
            exitToolStrip.Click += new System.EventHandler(this.exitToolStrip_Click);

            // The menu shows, in order: Update Now, Help, a separator and Exit. The Run item is
            // created and wired but not added.
            this.notifyIcon.ContextMenuStrip.Items.Add(updateToolStrip);
            this.notifyIcon.ContextMenuStrip.Items.Add(helpToolStrip);
            this.notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
            this.notifyIcon.ContextMenuStrip.Items.Add(exitToolStrip);
        }

        /// <summary>
        /// This kills the current process on every call, whatever the value of disposing, so no
        /// code after Dispose in the caller runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (mainForm != null)
            {
                mainForm.Presenter.Dispose();
            }

            // Force exit the entire process, regardless if mainForm is null or not
            // Otherwise, if mainForm == null & process is the Scheduled version, then
            // Windows will hang since the process is not being closed.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }
}
