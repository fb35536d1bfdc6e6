/*
 * Holds the user's chosen date and time as two persisted strings in the DateAndTime group. It is
 * reached through a lazily created single instance and converts both to and from JSON.
 */
using System;
using ValvoZa.DW.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvoZa.DW.UserSettings
{
    public class DateAndTime
    {
        /// <summary>
        /// Defaults are the current date as dd/MM/yyyy and the time as 12-hour hh:mm with AM/PM,
        /// taken when the instance is built. They are stored only when no entry exists yet.
        /// </summary>
        public PersistentValue Date = new PersistentValue("Date", "DateAndTime", DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));
        public PersistentValue Time = new PersistentValue("Time", "DateAndTime", DateTime.Now.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture));

        private static DateAndTime _this;

        private DateAndTime() { }
        public static DateAndTime GetInstance()
        {
            // Created on first call without locking.
            if (_this != null)
                return _this;

            _this = new DateAndTime();
            return _this;
        }

        public void parseJSON(string json)
        {
            JObject obj = (JObject)JsonConvert.DeserializeObject(json);
            
            // Both keys must be present; a missing one gives a null token and ToString throws.
            Date.Value = obj["Date"].ToString();
            Time.Value = obj["Time"].ToString();
        }

        /// <summary>
        /// Each field serializes as a nested object holding Id, Group and Value.
        /// </summary>
        public string toJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
