/*
 * Persists three scan filter flags and a download folder under the ScanAreas group. They sit
 * behind a lazily created single instance, with JSON conversion in both directions.
 */
using ValvoZa.DW.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvoZa.DW.UserSettings
{
    public class ScanAreas
    {
        /// <summary>
        /// The three flags default to true when the store has no valid entry. DownloadFolder gets
        /// no default, so it holds whatever the store returns for a missing entry.
        /// </summary>
        public PersistentBool IncludeSystemDevices = new PersistentBool("IncludeSystemDevices", "ScanAreas");
        public PersistentBool IncludeUnplugged = new PersistentBool("IncludeUnplugged", "ScanAreas");
        public PersistentBool IncludeBrandedDriversOnly = new PersistentBool("IncludeBrandedDriversOnly", "ScanAreas");
        public PersistentValue DownloadFolder = new PersistentValue("DownloadFolder", "ScanAreas");

        private static ScanAreas _this;

        private ScanAreas() { }
        public static ScanAreas GetInstance()
        {
            // Created on first call without locking.
            return _this ?? (_this = new ScanAreas());
        }

        public void parseJSON(string json)
        {
            JObject obj = (JObject)JsonConvert.DeserializeObject(json);

            IncludeSystemDevices.Value = (bool)obj["IncludeSystemDevices"];
            IncludeUnplugged.Value = (bool)obj["IncludeUnplugged"];
            IncludeBrandedDriversOnly.Value = (bool)obj["IncludeBrandedDriversOnly"];
            // A missing DownloadFolder key casts to null, and that null is passed on to the store,
            // whereas a missing flag key makes its bool cast throw.
            DownloadFolder.Value = (string)obj["DownloadFolder"];
        }

        public string toJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
