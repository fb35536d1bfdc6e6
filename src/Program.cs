/*
 * Starts the tray application. Main checks the Windows version, turns the arguments into
 * CommandLineArgs flags, then hands off to a running instance, does uninstall cleanup, or runs a
 * CustomApplicationContext until it ends. Parsing comes first and has side effects of its own: it
 * writes GeneralSettings values, may sleep and may start license validation, even in a process
 * that then exits as a duplicate. SingleInstance.Stop is reached only when the message loop ends
 * or Main catches an error, not on the Environment.Exit paths.
 */
using ValvoZa.DW.AppMutex;
using ValvoZa.DW.Language;
using ValvoZa.DW.Licensing;
using ValvoZa.DW.Scheduling;
using ValvoZa.DW.SystemTray;
using ValvoZa.DW.UI.Pages;
using ValvoZa.DW.UserSettings;
using ValvoZa.DW.Utils;
using System;
using System.Threading;
using System.Windows.Forms;

namespace ValvoZa.DW
{
    static class Program
    {
        /// <summary>
        /// Read once, when Program is first used, so later changes to the language setting do not
        /// update it.
        /// </summary>
        public static string AppLanguage = GeneralSettings.GetInstance().Language.Value;

        /// <summary>
        /// Flags from the command line; each starts false and is set only by an exact match in
        /// ProcessCommandLineArgs.
        /// </summary>
        public struct CommandLineArgs
        {
            public bool SilentMode;
            public bool IsUninstall;
            public bool IsLaunchOnBoot;
            public bool IsScheduled;
            public bool IsDailyScan;
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Both calls must come before any window is created, so they sit ahead of the
                // version check's MessageBox.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                if (!IsWinXPOrHigher())
                {
                    MessageBox.Show(translate.getLangString("This application runs on WindowsXP or higher.", AppLanguage));
                    return;
                }

                CommandLineArgs commandLineArgs = ProcessCommandLineArgs(args);

                Logger.Report("Main", "Application Launched", true);

                // Returns only for a first instance with no uninstall request; every other case
                // ends the process inside the call.
                ExitIfDuplicateOrUninstalling(commandLineArgs);

                // IsUninstall is not passed on, since that case never reaches this line.
                ApplicationContext appCtx = new CustomApplicationContext(commandLineArgs.SilentMode, commandLineArgs.IsLaunchOnBoot, commandLineArgs.IsScheduled, commandLineArgs.IsDailyScan);

                Application.Run(appCtx);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "Main");
            }
            SingleInstance.Stop();
        }

        private static void ExitIfDuplicateOrUninstalling(CommandLineArgs commandLineArgs)
        {
            // SingleInstance.Start is the left operand, so it runs on every launch, uninstall
            // included; when it reports false, the flags go to the running instance and this
            // process exits with code 0.
            if (!SingleInstance.Start() && !commandLineArgs.IsUninstall)
            {
                SingleInstance.ShowFirstInstance(commandLineArgs.IsScheduled, commandLineArgs.IsDailyScan);
                Environment.Exit(0);
            }
            else if (commandLineArgs.IsUninstall)
            {
                // Clears all scan schedules before ending the ValvoZa process, then exits without
                // showing any UI.
                ScanScheduler.GetInstance().RemoveAll();
                UacHelper.UAC.KillProcess("ValvoZa", true);
                Environment.Exit(0);
            }
        }


        private static CommandLineArgs ProcessCommandLineArgs(string[] args)
        {
            CommandLineArgs commandLineArgs = new CommandLineArgs();

            if (args != null && args.Length > 0)
            {
                foreach (var arg in args)
                {
                    // Switches match exactly and case-sensitively; unknown arguments are ignored.
                    if (arg == "-silent")
                        commandLineArgs.SilentMode = true;
                    else if (arg == "-uninstall")
                        commandLineArgs.IsUninstall = true;
                    else if (arg == "-boot")
                        commandLineArgs.IsLaunchOnBoot = true;
                    else if (arg == "-scheduled")
                        commandLineArgs.IsScheduled = true;
                    else if (arg == "-dailyScan")
                        commandLineArgs.IsDailyScan = true;
                    else if (arg == "/DumpConstants")
                    {
                        // Ends the process at once, so later arguments are never read.
                        var update = new Updates.AppUpdate();
                        update.DumpConstants();
                        Environment.Exit(0);
                    }
                    else if (arg.Contains("-UID="))
                    {
                        // Contains rather than a prefix test is used, and Replace strips every
                        // copy of the prefix and all braces: "-UID={AB-12}" stores "AB-12".
                        string uuid = arg.Replace("-UID=", "").Replace("{", "").Replace("}", "");
                        GeneralSettings.GetInstance().UUID.Value = uuid;
                    }
                    else if (arg.Contains("-ClickID="))
                    {
                        string clickid = arg.Replace("-ClickID=", "");
                        GeneralSettings.GetInstance().ClickID.Value = clickid;
                    }
                    else if (arg.Contains("-SubSource="))
                    {
                        string subsource = arg.Replace("-SubSource=", "");
                        GeneralSettings.GetInstance().SubSource.Value = subsource;
                    }
                    else if (arg.Contains("-delay="))
                    {
                        try
                        {
                            // Seconds from 1 to 7200 block here, before later arguments and the
                            // UI: "-delay=30" sleeps 30000 ms, while 0, values over 7200 or
                            // non-numeric text are skipped.
                            int resultTime = Convert.ToInt32(arg.Replace("-delay=", ""));
                            if (resultTime > 0 && resultTime <= 7200)
                            {
                                Thread.Sleep(resultTime * 1000);
                            }
                        }
                        catch { }
                    }
                    else if (arg.Contains("-registrationKey=") && arg.Replace("-registrationKey=", "").Length > 0)
                    {
                        // Only a non-empty key gets here; the callback sets up settings only when
                        // Validate reports the key valid.
                        var regKey = arg.Replace("-registrationKey=", "");
                        License lic = License.GetInstance();
                        lic.Validate(regKey, false, (bool isValid) =>
                        {
                            if (isValid)
                            {
                                SettingsPage.InitializeSettings();
                                GeneralSettings.ApplyRegisteredUserSettings();
                            }
                        });
                    }

                    // A separate if, so it is tested on every argument whatever matched above;
                    // exactly "1" sets true, anything else false.
                    if (arg.Contains("-showActvLighbox="))
                    {
                        GeneralSettings.GetInstance().ShowActivateLightbox.Value = (arg.Replace("-showActvLighbox=", "") == "1");
                    }
                }
            }

            return commandLineArgs;
        }

        private static bool IsWinXPOrHigher()
        {
            OperatingSystem osInfo = Environment.OSVersion;

            // Needs the NT platform at version 5.1 or above: 5.0 fails, 5.1 and 6.x pass.
            return osInfo.Platform == PlatformID.Win32NT &&
                (osInfo.Version.Major > 5 || osInfo.Version.Major == 5 && osInfo.Version.Minor >= 1);
        }
    }
}
