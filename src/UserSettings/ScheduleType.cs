/*
 * Persists the chosen schedule type as one string Id in the ScheduleType group, defaulting to
 * "option4" when no entry exists. It sits behind a lazily created single instance with JSON
 * conversion.
 */
using ValvoZa.DW.Settings;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvoZa.DW.UserSettings
{
    public class ScheduleType
    {
        public PersistentValue Id = new PersistentValue("Id", "ScheduleType", "option4");

        private static ScheduleType _this;

        private ScheduleType() { }
        public static ScheduleType GetInstance()
        {
            if (_this != null)
                return _this;

            _this = new ScheduleType();
            return _this;
        }

        public void parseJSON(string json)
        {
            JObject obj = (JObject)JsonConvert.DeserializeObject(json);
            
            // A missing Id key gives a null token, so ToString throws.
            Id.Value = obj["Id"].ToString();
        }

        public string toJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
