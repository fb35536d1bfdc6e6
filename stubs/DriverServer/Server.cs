// Stand-in for the maker's driver database server, which cannot be had here. It answers the
// scanner's requests from catalog.json and the files/ folder beside it, and logs feedback and
// support questions in its folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DriverServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private readonly Dictionary<string, JObject> _catalog;

        /// <summary>
        /// The base URL, ending in '/', that the scanner's ServerUrl setting points at.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// folder holds catalog.json and files/; the logs are written there too.
        /// </summary>
        public Server(string url, string folder)
        {
            Url = url;
            _folder = folder;
            _catalog = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
            foreach (JObject entry in JArray.Parse(File.ReadAllText(Path.Combine(folder, "catalog.json"))))
                _catalog[(string)entry["HardwareId"]] = entry;

            _listener.Prefixes.Add(url);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }

                ThreadPool.QueueUserWorkItem(state => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.Substring(new Uri(Url).AbsolutePath.Length);
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            try
            {
                if (request.HttpMethod == "POST" && path == "drivers")
                    Reply(context, 200, Encoding.UTF8.GetBytes(Drivers(body)));
                else if (request.HttpMethod == "POST" && (path == "feedback" || path == "support"))
                    Log(context, path, body);
                else if (request.HttpMethod == "GET" && path.StartsWith("files/"))
                    ServeFile(context, Path.GetFileName(path));
                else
                    Reply(context, 404, new byte[0]);
            }
            catch (JsonException)
            {
                Reply(context, 400, new byte[0]);
            }
        }

        /// <summary>
        /// For each posted device, the first of its hardware ids that the catalogue holds gives
        /// the latest driver; the reply lists them by that hardware id. The landing page's image is
        /// that of the first matched entry that has one.
        /// </summary>
        private string Drivers(string body)
        {
            var drivers = new JObject();
            string landingPageImage = null;
            foreach (JToken device in JObject.Parse(body)["Devices"])
            {
                JObject entry = null;
                string hardwareId = device["HardwareIds"].Select(id => (string)id).FirstOrDefault(id => _catalog.TryGetValue(id, out entry));
                if (hardwareId == null)
                    continue;

                drivers[hardwareId] = new JObject(
                    new JProperty("Version", entry["Version"]),
                    new JProperty("Date", entry["Date"]),
                    new JProperty("Image", entry["Image"]),
                    new JProperty("LandingImage", entry["LandingImage"]),
                    new JProperty("Url", Url + "files/" + (string)entry["File"]));
                landingPageImage = landingPageImage ?? (string)entry["LandingImage"];
            }

            var reply = new JObject(new JProperty("SystemImage", "images/system.png"), new JProperty("Drivers", drivers));
            if (landingPageImage != null)
                reply["LandingPageImage"] = landingPageImage;

            return reply.ToString();
        }

        private void Log(HttpListenerContext context, string name, string body)
        {
            lock (_listener)
                File.AppendAllText(Path.Combine(_folder, name + ".log"), body + Environment.NewLine);

            Reply(context, 200, Encoding.UTF8.GetBytes("OK"));
        }

        private void ServeFile(HttpListenerContext context, string name)
        {
            string file = Path.Combine(_folder, "files", name);
            if (File.Exists(file))
                Reply(context, 200, File.ReadAllBytes(file));
            else
                Reply(context, 404, new byte[0]);
        }

        private static void Reply(HttpListenerContext context, int status, byte[] content)
        {
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
            context.Response.Close();
        }
    }
}
