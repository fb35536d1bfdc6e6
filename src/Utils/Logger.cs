/*
 * Sends analytics and error reports to tracker URLs over HTTP, each request running on its own
 * newly started thread so callers do not wait on the network. Report_Error and Report build a
 * JObject with the same core fields; Report_Error sends it URL-escaped in a GET query and Report
 * sends it as a form POST. Report_Install and Report_Custom hand-build a JSON string with system
 * info and send it as a GET query. Identifiers and the session time are read once in the static
 * constructor and reused by every report and by the query-string properties. Failures of the
 * background requests surface only through NotifyLeadsExceptionEvent.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ValvoZa.DW.Trackers;
using ValvoZa.DW.UserSettings;
using Newtonsoft.Json.Linq;

namespace ValvoZa.DW.Utils
{
    /// <summary>
    /// This static class is used to report different events to the server (analytics)
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Sent as User-Agent by SendReport and PostReport; SyncRequest does not set it.
        /// </summary>
        private const string USER_AGENT = "ValvoZa/1.0";

        /// <summary>
        /// Raised by Report_Error on the caller's thread, right after the report thread is started.
        /// </summary>
        public static event Action<Exception> NotifyExceptionEvent;
        /// <summary>
        /// Raised from the worker thread when a background GET or POST fails, so handlers run off
        /// the UI thread.
        /// </summary>
        public static event Action<Exception> NotifyLeadsExceptionEvent;

        /// <summary>
        /// Set once in the static constructor, so it is the time the class was first used, not the
        /// time of each report.
        /// </summary>
        public static DateTime SessionTime { get; private set; }

        public static string UUID { get; private set; }
        public static string ClickID { get; private set; }
        public static string SubSource { get; private set; }

        /// <summary>
        /// Query-string suffix starting with '&amp;', for appending to a URL that already has a
        /// query. Braces are stripped from UUID and the language code "bp" is sent as "pt"; for
        /// UUID "{AB-12}", click id "c1", language "en" and empty SubSource it yields
        /// "&amp;uuid=AB-12&amp;clkid=c1&amp;bid_lang=en". SubSource is added only when non-empty,
        /// and UUID and SubSource must be non-null.
        /// </summary>
        public static string UUIDAndClickIdWithParamName
        {
            get
            {
                String lang = GeneralSettings.GetInstance().Language.Value == "bp" ? "pt" : GeneralSettings.GetInstance().Language.Value;
                return "&uuid=" + UUID.Replace("{", "").Replace("}", "") + "&clkid=" + ClickID + "&bid_lang=" + lang + (SubSource.Length > 0 ?  "&subSource=" + SubSource : "");
            }
        }
        
        /// <summary>
        /// Same as UUIDAndClickIdWithParamName but names the language parameter "lang" instead of
        /// "bid_lang".
        /// </summary>
        public static string UUIDAndClickIdWithParamNameForSupportandProduct
        {
            get
            {
                String lang = GeneralSettings.GetInstance().Language.Value == "bp" ? "pt": GeneralSettings.GetInstance().Language.Value;
                return "&uuid=" + UUID.Replace("{", "").Replace("}", "") + "&clkid=" + ClickID + "&lang=" + lang + (SubSource.Length > 0 ? "&subSource=" + SubSource : "");
            }
        }

        /// <summary>
        /// Same shape as UUIDAndClickIdWithParamName, but the brace-stripped UUID is sent under the
        /// parameter name "actdesc".
        /// </summary>
        public static string ActDescAndClickIdWithParamName
        {
            get
            {
                String lang = GeneralSettings.GetInstance().Language.Value == "bp" ? "pt" : GeneralSettings.GetInstance().Language.Value;
                return "&actdesc=" + UUID.Replace("{", "").Replace("}", "") + "&clkid=" + ClickID + "&bid_lang=" + lang + (SubSource.Length > 0 ? "&subSource=" + SubSource : "");
            }
        }

        
        /// <summary>
        /// return "ValvoZa version" text for logs
        /// </summary>
        public static string ApplicationVersion
        {
            get
            {
                return String.Format("{0} Build #{1}", Application.ProductVersion, "15");
            }
        }

        // Initializes session time and identifiers
        static Logger()
        {
            SessionTime = DateTime.Now;
            // Identifiers come from RegistryWorker once per process; later registry changes are
            // not seen by this class.
            UUID = RegistryWorker.GetUID();
            ClickID = RegistryWorker.GetClickID();
            SubSource = RegistryWorker.GetSubSource();
        }

        /// <summary>
        /// Report the error to the server
        /// </summary>
        public static void Report_Error(Exception exception, string source, object specific_data)
        {
            try
            {
                // Null exceptions are ignored, and so is ThreadAbortException, which is raised
                // when a thread is aborted and is not reported as an error here.
                if (exception == null) return;
                if (exception.GetType() == typeof(ThreadAbortException)) return;

                // The caller's exception object is changed: an empty Source becomes "None" before
                // being logged.
                if (String.IsNullOrEmpty(exception.Source))
                    exception.Source = "None";
                if (source == null)
                    source = "";

                // Without specific data the object_state field holds "Neutral", which
                // RemoveInvalidCharactersAndQuote turns into the quoted text "\"Neutral\"".
                String specific_data_s = "Neutral";
                if (specific_data != null)
                    specific_data_s = specific_data.ToString();

                // exception_source carries the exception's own Source, while the caller-supplied
                // source goes into the error field. These string arguments resolve to the string
                // overload of RemoveInvalidCharactersFromJSON, which gives "empty" for null,
                // whereas exception_data uses the object overload and holds the exception's full
                // ToString text including the stack trace. Colons in timestamps become dots, e.g.
                // "10:05:30" becomes "10.05.30".
                JObject log = new JObject(
                    new JProperty("log_type", "error"),
                    new JProperty("exception_source",
                        Logger.RemoveInvalidCharactersFromJSON(exception.Source)),
                    new JProperty("result", ""),
                    new JProperty("error",
                        Logger.RemoveInvalidCharactersFromJSON(source)),
                    new JProperty("app_version",
                        Logger.RemoveInvalidCharactersFromJSON(Logger.ApplicationVersion)),
                    new JProperty("session_time",
                        Logger.RemoveInvalidCharactersFromJSON(Logger.SessionTime.ToString().Replace(':', '.'))),
                    new JProperty("time_stamp",
                        Logger.RemoveInvalidCharactersFromJSON(DateTime.Now.ToString().Replace(':', '.'))),
                    new JProperty("object_state",
                        Logger.RemoveInvalidCharactersAndQuote(specific_data_s)),
                    new JProperty("exception_data",
                        Logger.RemoveInvalidCharactersFromJSON(exception)),
					new JProperty("exception_message",
						Logger.RemoveInvalidCharactersFromJSON(Uri.EscapeDataString(exception.Message)))
                    );

				// The whole JSON is URL-escaped and appended as the log parameter with '&', so
				// Links.LogUrlTracker must already contain a query. exception_message was escaped
				// above, so it arrives escaped one level deeper than the other fields.
				var url = String.Format("{0}&log={1}", Links.LogUrlTracker, Uri.EscapeDataString(log.ToString()));

                // Returns as soon as the send thread starts; network errors are not seen here.
                Logger.AsyncReport(url);

                if (NotifyExceptionEvent != null) NotifyExceptionEvent(exception);


				// Shows a message box on the calling thread through Notifier; the exception
				// overload displays a fixed connection message.
				Notifier.DebugError(exception);
			}
			catch(Exception ex)
			{
				// The string overload of DebugError shows the message and then ends the process
				// with exit code 1.
				Notifier.DebugError(ex.Message);
			}
        }

        /// <summary>
        /// Report the error to the server
        /// </summary>
        public static void Report_Error(Exception exception, string source)
        {
            // Sends with object_state "Neutral".
            Report_Error(exception, source, null);
        }

        /// <summary>
        /// Report an event to the server
        /// </summary>
        public static void Report(string source, string description, bool success, object specific_data, object infected_files = null)
        {
            try
            {
                // Null or empty source and description are both replaced by "unknown".
                if (String.IsNullOrEmpty(source)) source = "unknown";
                if (String.IsNullOrEmpty(description)) description = "unknown";
                string result = "success";
                if (!success) result = "failure";


                String specific_data_s = "Neutral";
                if (specific_data != null)
                    specific_data_s = specific_data.ToString();


                string infected_files_s = "Neutral";
                if (infected_files != null)
                    infected_files_s = infected_files.ToString();

                // Same fields as Report_Error, with log_type "simple", result taken from the
                // success flag, empty exception_data and an extra infected_files field; both
                // object fields are wrapped in quotes by RemoveInvalidCharactersAndQuote.
                var log = new JObject(
                    new JProperty("log_type", "simple"),
                    new JProperty("exception_source",
                        Logger.RemoveInvalidCharactersFromJSON(source)),
                    new JProperty("result",
                        result),
                    new JProperty("error",
                        Logger.RemoveInvalidCharactersFromJSON(description)),
                    new JProperty("app_version",
                        Logger.RemoveInvalidCharactersFromJSON(Logger.ApplicationVersion)),
                    new JProperty("session_time",
                        Logger.RemoveInvalidCharactersFromJSON(Logger.SessionTime.ToString().Replace(':', '.'))),
                    new JProperty("time_stamp",
                        Logger.RemoveInvalidCharactersFromJSON(DateTime.Now.ToString().Replace(':', '.'))),
                    new JProperty("object_state",
                        Logger.RemoveInvalidCharactersAndQuote(specific_data_s)),
                    new JProperty("exception_data",
                        ""),
                    new JProperty("infected_files",
                        Logger.RemoveInvalidCharactersAndQuote(infected_files_s))

                    );


				// Key is the target URL and Value is the form body, which PostReport writes
				// as UTF-8.
				var arg = new KeyValuePair<string, string>(Links.LogUrlTracker, String.Format("log={0}", log.ToString()));
				// Sent as a POST on a new thread; any exception while building the log is
				// swallowed by the empty catch below.
				Logger.AsyncReportPost(arg);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Reports with object_state and infected_files both left as "Neutral".
        /// </summary>
        public static void Report(string source, string description, bool success)
        {
            Report(source, description, success, null);
        }


        /// <summary>
        /// Report new install of Product (Send report to server about product install)
        /// </summary>
        public static void Report_Install(string log_type)
        {
            try
            {

                // The JSON is assembled by hand: log_type is inserted as given, and system_info is
                // placed without quotes, so SystemInfo.ChosenInfo must itself be a JSON value;
                // only its line breaks are removed and backslashes doubled.
                string report = "{";
                report += String.Format("\"log_type\" : \"{0}\", \"app_version\" : \"{1}\", \"time_stamp\" : \"{2}\", \"system_info\" : {3} ",
                    log_type,
                    Logger.RemoveInvalidCharactersFromJSON(Logger.ApplicationVersion),
                    Logger.RemoveInvalidCharactersFromJSON(DateTime.Now.ToString().Replace(':', '.')),
                    Logger.RemoveInvalidCharactersKeepingQuotes(SystemInfo.ChosenInfo));
                report += "}";

                // Sent as a GET with the report URL-escaped in the report parameter of
                // Links.ReportUrlTracker.
                String url = String.Format("{0}&report={1}", Links.ReportUrlTracker, Uri.EscapeDataString(report));
                Logger.AsyncReport(url);
                // Blocks the caller for 5000 ms after the send thread starts; the request is not
                // awaited, so it may finish before or after this wait ends.
                Thread.Sleep(5000);

            }
            catch (Exception ex)
            {
                // Failures go to Report_Error, which also shows a Notifier message box.
                Logger.Report_Error(ex, "Logger \nReport_Install");
            }
        }

        public static void ScanStart()
        {
            try
            {

                // Requests the tracker URL as it is, with no identifiers or query added by this
                // class.
                Logger.AsyncReport(Links.ScanStartTracker);

            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "Logger \nScanStart");
            }
        }

        public static void ScanEnd()
        {
            try
            {

                Logger.AsyncReport(Links.ScanCompletedTracker);

            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "Logger \nScanCompleted");
            }
        }

        /// <summary>
        /// Report a custom event of Product (Send report to the given tracker)
        /// </summary>
        public static void Report_Custom(string log_type, string trackerUrl)
        {
            try
            {
                string report = "{";
                report += String.Format("\"log_type\" : \"{0}\", \"app_version\" : \"{1}\", \"time_stamp\" : \"{2}\", \"system_info\" : {3} ",
                    log_type,
                    Logger.RemoveInvalidCharactersFromJSON(Logger.ApplicationVersion),
                    Logger.RemoveInvalidCharactersFromJSON(DateTime.Now.ToString().Replace(':', '.')),
                    Logger.RemoveInvalidCharactersKeepingQuotes(SystemInfo.ChosenInfo));
                report += "}";

                // Same report as Report_Install, but sent to the caller's trackerUrl, which must
                // already hold a query since the report is joined with '&', and without the
                // five-second wait.
                String url = String.Format("{0}&report={1}", trackerUrl, Uri.EscapeDataString(report));
                Logger.AsyncReport(url);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "Logger \nReport_Custom");
            }
        }



        /// <summary>
        /// Send a synchronous request to REST server
        /// </summary>
        public static string SyncRequest(object argument)
        {
            // Returns the response body, or "" when the argument is not a non-empty string or the
            // request fails; the calling thread blocks for the whole round trip.
            string text = "";
            try
            {
                String url = argument as String;
                if ((url == null) || (url == ""))
                {
                    return text;
                }

                // No User-Agent is set here, unlike the background senders.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response == null)
                {
                    return text;
                }
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    text = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown through Notifier's exception overload, which displays its fixed
                // message, and the method then returns whatever text was read, usually "".
                Notifier.DebugError(ex);
            }
            return text;
        }

        /// <summary>
        /// Each call starts a new Thread whose IsBackground stays at the default false, so a
        /// pending request keeps the process alive until it ends.
        /// </summary>
        private static void AsyncReport(string url)
        {
            try
            {
                Thread thread = new Thread(SendReport);
                thread.Start(url);
            }
            catch (Exception ex)
            {
                Notifier.DebugError(ex);
            }
        }

        /// <summary>
        /// The argument must be a boxed KeyValuePair&lt;string, string&gt; of URL and body, because
        /// PostReport unboxes it.
        /// </summary>
        private static void AsyncReportPost(object url)
        {
           try
            {
                Thread thread = new Thread(PostReport);
                thread.Start(url);
            }
            catch (Exception ex)
            {
                Notifier.DebugError(ex);
            }
        }

        /// <summary>
        /// Send an asynchronous request to REST server
        /// </summary>
        private static void SendReport(object argument)
        {
            try
            {
                // A non-string argument becomes null through 'as' and is ignored like an empty
                // URL.
                String url = argument as String;
                if ((url == null) || (url == ""))
                {
                    return;
                }

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.UserAgent = USER_AGENT;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response == null)
                {
                    return;
                }
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    // The body is read only to complete the exchange and is then discarded.
                    sr.ReadToEnd();
                }

            }
            catch (Exception ex)
            {
                // Runs on the worker thread; with no subscriber the failure is dropped.
                if (NotifyLeadsExceptionEvent != null) NotifyLeadsExceptionEvent(ex);
            }
        }



        private static void PostReport(object argument)
        {
            try
            {
                // Unboxing throws InvalidCastException for any other argument type, which the
                // catch reports through NotifyLeadsExceptionEvent.
                KeyValuePair<string, string> report = (KeyValuePair<string, string>)argument;
                string url = report.Key;
                if ((url == null) || (url == ""))
                {
                    return;
                }

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";
                byte[] data = Encoding.UTF8.GetBytes(report.Value);
                request.UserAgent = USER_AGENT;
                // The body has to be written and the request stream closed before GetResponse is
                // called.
                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response == null)
                {
                    return;
                }
                
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    sr.ReadToEnd();
                }

            }
            catch (Exception ex)
            {
                if (NotifyLeadsExceptionEvent != null) NotifyLeadsExceptionEvent(ex);
            }
        }

        /// <summary>
        /// Remove chars that can damage the system
        /// </summary>
        private static String RemoveInvalidCharactersFromJSON(object data)
        {
            if (data == null)
                return "";
            // Strips double quotes, newlines and carriage returns, then doubles backslashes;
            // quotes go first, so a"b\c becomes ab\\c. Null gives "", unlike the string overload
            // below, which gives "empty".
            return data.ToString().Replace("\"", "").Replace("\n", "").Replace("\r", "").Replace("\\", "\\\\");
        }
        private static String RemoveInvalidCharactersAndQuote(object data)
        {
            if (data == null)
                return "";
            // Keeps double quotes, removes line breaks, doubles backslashes and trims surrounding
            // whitespace; whitespace-only input returns "".
            String result = data.ToString().Replace("\n", "").Replace("\r", "").Replace("\\", "\\\\").Trim();

            if (string.IsNullOrEmpty(result))
                return "";

            // Adds a quote at each end that does not already start with '{' or '"' or end with '}'
            // or '"': Neutral becomes "Neutral", {a:1} stays as is, and "abc becomes "abc". The
            // result is stored as a JSON string value, so these quotes are escaped again when the
            // JObject is serialized.
            if (result[0] != '{' && result[0] != '\"') 
                result = '\"' + result;

            if (result[result.Length -1] != '}' && result[result.Length -1] != '\"') 
                result += '\"';

            return result;
        }
        private static String RemoveInvalidCharactersKeepingQuotes(object data)
        {
            if (data == null)
                return "";
            // Same as the object overload of RemoveInvalidCharactersFromJSON but keeps double
            // quotes, so JSON text passed in keeps its structure.
            return data.ToString().Replace("\n", "").Replace("\r", "").Replace("\\", "\\\\");
        }

        /// <summary>
        /// Remove chars that can damage the system
        /// </summary>
        private static String RemoveInvalidCharactersFromJSON(String text) => text?					.Replace("\"", "")
                                                                                   ?.Replace("\n", "")
                                                                                   ?.Replace("\r", "")
                                                                                   ?.Replace("\\", "\\\\") ?? "empty";
    }

}
