/*
 * Checks a remote download tracker for a newer build, downloads the offered setup into the temp
 * folder and launches it elevated through an embedded helper program. Check, Download and Install
 * each start their work on a new thread. Each worker takes _mutex, so they run one at a time and
 * share webCheckResult, Result and the cancel flag. A download reuses the last check result, and
 * an install first downloads when no valid file is on disk. Outcomes come back through the
 * CheckEnded and DownloadEnded events and the Result object.
 */
using ValvoZa.DW.Helper;
using ValvoZa.DW.Licensing;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.Trackers;
using ValvoZa.DW.Utils;
using ValvoZa.DW.Utils.Helpers;
using ValvoZa.DW.UserSettings;

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;

namespace ValvoZa.DW.Updates
{
    public class AppUpdate : IUpdate
    {
        /// <summary>
        /// Serialises the workers around webCheckResult and Result. Because a lock can be
        /// re-entered on the same thread, StartInstalling can call StartDownloading while it
        /// already holds this lock.
        /// </summary>
        private Object _mutex = new Object();
        /// <summary>
        /// Set by Cancel from any thread and read by the workers without the lock. Each worker
        /// clears it when it ends, so a request is used up by the running operation or, if none is
        /// running, by the next one started.
        /// </summary>
        private bool _cancelRequest = false;

        /// <summary>
        /// Fixed temp path that the embedded helper is written to before an install or a dump.
        /// </summary>
        private string installHelperPath = Path.GetTempPath() + "DWInstallHelper.exe";
        /// <summary>
        /// Last parsed tracker reply. It is null until a check runs, and download and install reuse
        /// it so that they fetch the version the check reported.
        /// </summary>
        private CheckResult webCheckResult = null;

        /// <summary>
        /// Called with a percentage after each read during a download. Returning true stops the
        /// transfer and deletes the partial file.
        /// </summary>
        public DownloadProgressCallback DownloadProgress;


        #region Events
        public event Action<bool> DownloadEnded;
        public event Action<bool, Version> CheckEnded;
        #endregion Events

        public AppUpdate()
        {
            Result = new UpdateResult();
        }

        /// <summary>
        /// The work always runs on a new thread; async only decides whether the caller waits for it
        /// with Join. Download and Install follow the same pattern.
        /// </summary>
        public void Check(bool async = true)
        {
            var thread = new Thread(StartChecking);
            thread.Start();

            if (!async)
            {
                thread.Join();
            }
        }

        public void Download(bool async = true)
        {
            Thread thread = new Thread(StartDownloading);
            thread.Start();

            if (!async)
            {
                thread.Join();
            }
        }

        public void Install(bool async = true)
        {
            ThreadStart threadStart = StartInstalling;
            Thread thread = new Thread(threadStart);
            thread.Start();
            if (!async)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Only raises the flag; the worker notices it at its next check, for example between read
        /// blocks in DownloadFile.
        /// </summary>
        public void Cancel()
        {
            _cancelRequest = true;
        }

        /// <summary>
        /// Runs a fresh tracker check under the lock on its own thread, replacing webCheckResult.
        /// The callback receives the comparison result on that thread.
        /// </summary>
        public void IsUpdateAvailable(Action<bool> callback)
        {
            new Thread(() =>
            {
                bool updateAvailable;
                lock (_mutex)
                {
                    webCheckResult = GetLatestVersion();
                    updateAvailable = CurrentVersion < webCheckResult.AvailableVersion;
                }

                callback(updateAvailable);
            }).Start();
        }

        public Version CurrentVersion
        {
            get
            {
                // Version of the running assembly, which is compared against the tracker's
                // AvailableVersion.
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public UpdateResult Result
        {
            get;
            private set;
        }


        #region Private Methods
        //returns the latest version offered for download
        private CheckResult GetLatestVersion()
        {
            var checkResult = new CheckResult();

            // When the check is skipped, version 0.0.0 is reported, so CurrentVersion <
            // AvailableVersion is false and no update is offered.
            if (ShouldSkipUpdateCheck())
            {
                return new CheckResult()
                {
                    AvailableVersion = new Version(0, 0, 0),
                    Id = "",
                    Url = "",
                    Tag = "",
                    Timestamp = DateTime.Now
                };
            }

            // The reply is parsed by hand below rather than with a JSON reader.
            var restClient = new RestClient(Links.DownloadTracker);


            var content = restClient.MakeRequest();
            if (string.IsNullOrEmpty(content))
            {
                // An empty reply is replaced by text that contains none of the keys below, so
                // every CheckResult field keeps its default.
                content = "dummy_string";
            }

            // Strips newlines, backslashes, quotes and braces, so a reply like
            // {"id":"7","tag":"beta"} becomes id:7,tag:beta. That text is then split on commas
            // into key:value pieces.
            var rgx = new Regex("(\\n|\\r|\\\\|\\\"|\"|{|})");
            var newText = rgx.Replace(content, "");

            foreach (var line in newText.Split(','))
            {
                // Keys are matched with Contains in the order id, url, tag, version, timestamp.
                // The first of these that appears anywhere in a piece decides which field that
                // piece fills.
                if (line.Contains("id:"))
                {
                    checkResult.Id = line.Replace("id:", "");
                }
                else if (line.Contains("url:"))
                {
                    checkResult.Url = line.Replace("url:", "");
                }
                else if (line.Contains("tag:"))
                {
                    checkResult.Tag = line.Replace("tag:", "");
                }
                else if (line.Contains("version:"))
                {
                    var version = line.Replace("version:", "").Split(' ');
                    checkResult.AvailableVersion = new Version(version[0]);
                }
                else if (line.Contains("timestamp:"))
                {
                    DateTime buildTimestamp;
                    // On failure TryParse sets the out value to DateTime.MinValue, so an
                    // unreadable timestamp is stored as MinValue.
                    DateTime.TryParse(line.Replace("timestamp:", ""), out buildTimestamp);
                    checkResult.Timestamp = buildTimestamp;
                }
            }

            return checkResult;
        }

        private void StartDownloading()
        {
            // Held for the whole transfer, so a check or install on another thread cannot replace
            // webCheckResult midway.
            lock (_mutex)
            {
                try
                {
                    long sizeInBytes;
                    Result.StartTime = DateTime.Now;

                    if (_cancelRequest)
                    {
                        Result.ExitStatus = UpdateTerminationStatus.Canceled;
                        _cancelRequest = false;
                        return;
                    }

                    //get other critical info
                    if (webCheckResult == null)
                    {
                        webCheckResult = GetLatestVersion();
                    }

                    webCheckResult.LocalPath = Path.GetTempPath() + webCheckResult.Tag + "_" + webCheckResult.AvailableVersion;
                    webCheckResult.LocalPath += ".exe";

                    string url = webCheckResult.Url;
                    string localPath = webCheckResult.LocalPath;

                    // Wraps the public callback so that having no subscriber simply means never
                    // cancelling.
                    DownloadProgressCallback progressCallback = (int progress) =>
                    {
                        bool cancel = false;
                        if (DownloadProgress != null)
                        {
                            cancel = DownloadProgress(progress);
                        }

                        return cancel;
                    };

                    DownloadFile(url, localPath, out sizeInBytes, progressCallback);
                    // Stays -1 when DownloadFile stopped before getting a response, and
                    // IsDownloadValid rejects that value.
                    webCheckResult.SizeInBytes = sizeInBytes;

                    //set download ended status
                    Result.ExitStatus = IsDownloadValid() ? UpdateTerminationStatus.Completed : UpdateTerminationStatus.Failed;
                }
                catch(Exception ex)
                {
                    Result.ExitStatus = UpdateTerminationStatus.Failed;
                    Logger.Report_Error(ex, "AppUpdate\nStartDownloading");
                }
                finally
                {
                    // DownloadEnded fires on the worker thread while _mutex is still held, with
                    // true only for Completed. It also fires when StartInstalling triggered the
                    // download.
                    Result.EndTime = DateTime.Now;
                    var downloadSucceeded = Result.ExitStatus == UpdateTerminationStatus.Completed;

                    if (DownloadEnded != null)
                    {
                        DownloadEnded(downloadSucceeded);
                    }
                }

                // Skipped by the early cancel return, which clears the flag itself.
                _cancelRequest = false;
            }
        }

        private void StartInstalling()
        {
            lock (_mutex)
            {
                Result.StartTime = DateTime.Now;

                try
                {
                    if (_cancelRequest)
                    {
                        Result.ExitStatus = UpdateTerminationStatus.Canceled;
                        return;
                    }

                    // Downloads again when there is no check result yet or the file is missing or
                    // has the wrong size. The nested StartDownloading re-enters the lock this
                    // thread already holds.
                    if (webCheckResult == null || !IsDownloadValid())
                    {
                        webCheckResult = GetLatestVersion();
                        StartDownloading();
                    }

                    // The setup runs elevated, so it has to carry a trusted signature of the
                    // publisher that signed this program.
                    if (IsDownloadValid() && WinApi.IsSignatureTrusted(webCheckResult.LocalPath) &&
                        X509Certificate.CreateFromSignedFile(webCheckResult.LocalPath).Subject == X509Certificate.CreateFromSignedFile(Application.ExecutablePath).Subject)
                    {
                        ExtractInstallHelper();

                        // "runas" requires UseShellExecute, so the helper is started elevated
                        // through the shell. It receives the setup path, the setup switches and
                        // the install folder as a single argument string. If elevation is refused,
                        // Process.Start throws and the catch records Failed. On success,
                        // ExitStatus keeps the value the download step left.
                        var psiHelper = new ProcessStartInfo()
                        {
                            UseShellExecute = true,
                            WorkingDirectory = Environment.CurrentDirectory,
                            FileName = installHelperPath,
                            Verb = "runas",
                            Arguments = "updateValvoZa;" + "setupPath=" + webCheckResult.LocalPath + " /S /runprogram /D=" + Application.StartupPath
                        };

                        Process.Start(psiHelper);
                    }
                    else
                    {
                        Result.ExitStatus = UpdateTerminationStatus.Failed;
                    }
                }
                catch(Exception ex)
                {
                    Result.ExitStatus = UpdateTerminationStatus.Failed;
                    Logger.Report_Error(ex, "AppUpdate\nStartInstalling");
                }
                finally
                {
                    Result.EndTime = DateTime.Now;
                    _cancelRequest = false;
                }
            }
        }

        private void StartChecking()
        {
            bool updateAvailable = false;

            lock (_mutex)
            {
                try
                {
                    // A pending cancel only marks Result as Canceled; the check still runs and
                    // CheckEnded still fires.
                    if (_cancelRequest)
                    {
                        Result.ExitStatus = UpdateTerminationStatus.Canceled;
                    }

                    webCheckResult = GetLatestVersion();
                    updateAvailable = CurrentVersion < webCheckResult.AvailableVersion;

                    // CheckEnded fires on the worker thread while the lock is held. On an
                    // exception it fires with false and a null version instead.
                    if (CheckEnded != null) {
                        CheckEnded(updateAvailable, webCheckResult.AvailableVersion);
                    }
                }
                catch(Exception ex)
                {
                    Logger.Report_Error(ex, "AppUpdate\nStartChecking");

                    if (CheckEnded != null)
                    {
                        CheckEnded(false, null);
                    }
                }

                _cancelRequest = false;
            }
        }

        /// <summary>
        /// Streams the response into localPath and reports progress after every read. It stops on
        /// the cancel flag or when the callback asks to. sizeInBytes is -1 on the early exits;
        /// otherwise it is the server's Content-Length, or the number of bytes received when the
        /// server sent none.
        /// </summary>
        private void DownloadFile(string url, string localPath, out long sizeInBytes, DownloadProgressCallback downloadProgress)
        {
            long newLength = 0;
            sizeInBytes = -1;

            if (_cancelRequest)
            {
                Result.ExitStatus = UpdateTerminationStatus.Canceled;
                return;
            }

            if (url == null || url == "")
            {
                return;
            }

            if (localPath == null || localPath == "")
            {
                return;
            }

            var httpReq = WebRequest.Create(new Uri(url));
            using (var response = httpReq.GetResponse())
            {
                sizeInBytes = response.ContentLength;
                // A server that sends no length (-1) is read in blocks; the size is then what came.
                var buffer = new byte[sizeInBytes >= 0 ? sizeInBytes : 81920];

                using (var strm = response.GetResponseStream())
                {
                    using (var fs = new FileStream(localPath, FileMode.Create, FileAccess.Write))
                    {
                        int read = 0;

                        do
                        {
                            // A Cancel request returns at once and leaves the partial file on
                            // disk, unlike a cancel from the callback.
                            if (_cancelRequest)
                            {
                                Result.ExitStatus = UpdateTerminationStatus.Canceled;
                                return;
                            }

                            read = strm.Read(buffer, 0, buffer.Length);
                            newLength += read;

                            // Progress is bytes so far over the expected size; for example, 40960
                            // of 163840 gives 25.
                            int progress = (int)((double)newLength / sizeInBytes * 100.0);
                            bool cancel = downloadProgress(progress);

                            // A cancel from the callback closes and deletes the partial file
                            // before the block just read is written, and failures of that delete
                            // are ignored. Either break leaves the loop, so the size fix-up below
                            // still runs.
                            if (cancel)
                            {
                                try
                                {
                                    fs.Close();
                                    File.Delete(localPath);
                                }
                                catch
                                {
                                    break;
                                }

                                break;
                            }

                            // The last Read returns 0, which ends the loop after one final
                            // progress report.
                            if (read > 0)
                            {
                                fs.Write(buffer, 0, read);
                            }
                        }
                        while (read != 0);

                        // A size the server gave is kept as is, so IsDownloadValid compares the
                        // file against the server's figure.
                        if (sizeInBytes < 0)
                        {
                            sizeInBytes = newLength;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dereferences webCheckResult, so it must already be set. A download counts as valid only
        /// when the file exists and its length equals the recorded size; a recorded size of -1
        /// always fails.
        /// </summary>
        private bool IsDownloadValid()
        {
            //file has to be downloaded
            if (webCheckResult.LocalPath == null || webCheckResult.LocalPath == "")
            {
                return false;
            }

            //check if the file exists
            if (!File.Exists(webCheckResult.LocalPath))
            {
                return false;
            }

            //check if the file size of that the server responded
            if (webCheckResult.SizeInBytes == -1L)
            {
                return false;
            }

            //check consistency of the file
            var fileInfo = new FileInfo(webCheckResult.LocalPath);
            if (fileInfo.Length != webCheckResult.SizeInBytes)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the embedded helper executable to installHelperPath, replacing any earlier copy.
        /// If the resource is missing it returns without touching any file already there.
        /// </summary>
        private void ExtractInstallHelper()
        {
            Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("ValvoZa.Resources.DWInstallHelper.exe");

            if (resource == null)
            {
                return;
            }

            if (File.Exists(installHelperPath))
            {
                File.Delete(installHelperPath);
            }

            FileStream exStream = new FileStream(installHelperPath, FileMode.Create);
            byte[] arr = new byte[resource.Length];

            resource.Read(arr, 0, (int)resource.Length);
            exStream.Write(arr, 0, (int)resource.Length);
            exStream.Flush();

            exStream.Close();
            resource.Close();
        }

        #endregion Private Methods

        /// <summary>
        /// Runs the helper with /DumpConstants and waits for it to exit. It then opens a console
        /// and prints build details, the helper's dump file, the tracker links and the scanner
        /// trackers, and blocks until Enter is pressed.
        /// </summary>
        public void DumpConstants()
        {
            ExtractInstallHelper();

            Process helper = new Process();
            string dumpPath = Path.GetTempPath() + "DwHelper_dump.txt";

            helper.StartInfo.FileName = installHelperPath;
            helper.StartInfo.Arguments = "/DumpConstants";
            helper.Start();

            helper.WaitForExit();

            WinApi.AllocConsole();

            Console.WriteLine("Driver Whiz version: " + CurrentVersion + "\n");
            Console.WriteLine("Build type: PUBLIC \n");
            Console.WriteLine("UUID: " + Logger.UUID + "\n");
            Console.WriteLine("Affiliate Id: exampleinternal\n");
            Console.WriteLine("ClickID: " + Logger.ClickID + "\n");
            Console.WriteLine("SubSource: " + Logger.SubSource + "\n");
            Console.WriteLine("JenkinsBuildNumber: 15\n");
            Console.WriteLine("Build Language: " + GeneralSettings.GetInstance().Language.Value + "\n");
            Console.WriteLine("\n");

            Console.WriteLine("------------TRACKERS-----------");
            // The dump file is printed and deleted if the helper wrote it; any failure here is
            // ignored and the section stays empty.
            try {
                using (StreamReader streamReader = new StreamReader(dumpPath))
                {
                    string dump = streamReader.ReadToEnd();
                    Console.WriteLine(dump);
                    File.Delete(dumpPath);
                }
            }
            catch (Exception) {
            }
            Console.WriteLine("\n");
            Console.WriteLine("Check for updates: " + Links.DownloadTracker + "\n");
            Console.WriteLine("Register: " + Links.RegisterTracker + "\n");
            Console.WriteLine("Product page: " + Links.ProductPageTracker + "\n");
            Console.WriteLine("Support page: " + Links.SupportPageTracker + "\n");
            Console.WriteLine("Exceptions: " + Links.LogUrlTracker + "\n");
            Console.WriteLine("Report: " + Links.ReportUrlTracker + "\n");
            Console.WriteLine("Scant start:" + Links.ScanStartTracker + "\n");
            Console.WriteLine("Repair:" + Links.RepairTracker + "\n");
            Console.WriteLine("Quit : " + Links.QuitTracker + "\n");
            Console.WriteLine("Incomplete scan: " + Links.IncompleteScanTracker + "\n");
            Console.WriteLine("Details: " + Links.DetailsTracker + "\n");
            Console.WriteLine("First Scan Launch: " + Links.FirstScanLaunchTracker + "\n");

            Console.WriteLine("\nScanner Trackers :\n\n");
            {
                var scannerTrackers = DriversScanner.DumpTrackers();
                foreach (var tracker in scannerTrackers)
                {
                    Console.WriteLine(tracker + "\n");
                }

                Console.WriteLine("Click to exit...");
                Console.ReadLine();
            }
        }


        /// <summary>
        /// Returns true only within 30 days of the stored BuildDate (yyyy-MM-dd) while the license
        /// is not Valid. For example, a build 10 days old with no valid license gives true, while
        /// 45 days, or a valid license, gives false. A missing or unparsable date returns false, so
        /// the check goes ahead.
        /// </summary>
        public static bool ShouldSkipUpdateCheck()
        {
            try {
                DateTime currentDate;
                DateTime buildDate = DateTime.ParseExact(GeneralSettings.GetInstance().BuildDate.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
currentDate = DateTime.Now;
   return (currentDate.Subtract(buildDate).Days < 30 && License.GetInstance().Status != LicenseStatus.Valid);
}catch {return false;
}
        }
    }
}
