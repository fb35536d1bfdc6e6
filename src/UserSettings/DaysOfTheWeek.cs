/*
 * Keeps one persisted on/off flag per weekday in the DaysOfTheWeek group, each defaulting to true
 * when absent, behind a lazily created single instance. GetFlags packs the seven flags into a
 * Scheduler.Days mask. parseJSON and Set update the flags from JSON or by day name, and toJSON
 * serializes them. Every change goes straight to the settings store through PersistentBool.
 */
using ValvoZa.DW.Settings;
using ValvoZa.DW.Utils.TaskScheduler;

using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ValvoZa.DW.UserSettings
{
    public class DaysOfTheWeek
    {
        /// <summary>
        /// Each day reads its entry when the instance is built and writes it back only when its
        /// value changes.
        /// </summary>
        public PersistentBool Monday = new PersistentBool("Monday", "DaysOfTheWeek");
        public PersistentBool Tuesday = new PersistentBool("Tuesday", "DaysOfTheWeek");
        public PersistentBool Wednesday = new PersistentBool("Wednesday", "DaysOfTheWeek");
        public PersistentBool Thursday = new PersistentBool("Thursday", "DaysOfTheWeek");
        public PersistentBool Friday = new PersistentBool("Friday", "DaysOfTheWeek");
        public PersistentBool Saturday = new PersistentBool("Saturday", "DaysOfTheWeek");
        public PersistentBool Sunday = new PersistentBool("Sunday", "DaysOfTheWeek");

        private static DaysOfTheWeek _this;

        private DaysOfTheWeek() { }
        public static DaysOfTheWeek GetInstance()
        {
            if (_this != null)
                return _this;

            _this = new DaysOfTheWeek();
            return _this;
        }

        /// <summary>
        /// Bits run from Sunday at 0 to Saturday at 6, so Sunday, Monday and Friday on gives 1 + 2
        /// + 32 = 35. With every day off, the result stays Days.None.
        /// </summary>
        public Scheduler.Days GetFlags()
        { 
            int nextBit = 0; //we want Sunday to be the first day of the week
            Scheduler.Days flags = Scheduler.Days.None;

            // Math.Pow returns a double, which is cast to the enum for each bit, and the order of
            // these blocks fixes which bit each day gets.
            if (Sunday.Value == true) flags |= (Scheduler.Days)(Math.Pow(2, nextBit));
            nextBit++;

            if (Monday.Value == true) flags |= (Scheduler.Days)(Math.Pow(2, nextBit));
            nextBit++;

            if (Tuesday.Value == true) flags |= (Scheduler.Days)(Math.Pow(2, nextBit));
            nextBit++;

            if (Wednesday.Value == true) flags |= (Scheduler.Days)(Math.Pow(2, nextBit));
            nextBit++;

            if (Thursday.Value == true) flags |= (Scheduler.Days)(Math.Pow(2, nextBit));
            nextBit++;

            if (Friday.Value == true) flags |= (Scheduler.Days)(Math.Pow(2, nextBit));
            nextBit++;

            if (Saturday.Value == true) flags |= (Scheduler.Days)(Math.Pow(2, nextBit));
            nextBit++;

            return flags;
        }

        public void parseJSON(string json)
        {
            JObject obj = (JObject)JsonConvert.DeserializeObject(json);
            
            // Every day key must be present and boolean; a missing key makes the cast throw, and
            // the days already assigned keep their new values.
            Monday.Value = (bool)obj["Monday"];
            Tuesday.Value = (bool)obj["Tuesday"];
            Wednesday.Value = (bool)obj["Wednesday"];
            Thursday.Value = (bool)obj["Thursday"];
            Friday.Value = (bool)obj["Friday"];
            Saturday.Value = (bool)obj["Saturday"];
            Sunday.Value = (bool)obj["Sunday"];
        }

        /// <summary>
        /// Names are matched exactly and case-sensitively, so "monday" matches nothing; an unknown
        /// name changes nothing.
        /// </summary>
        public void Set(string day, bool value)
        {
            if("Monday" == day)
            {
                Monday.Value = value;
            }
            else if ("Tuesday" == day)
            {
                Tuesday.Value = value;
            }
            else if ("Wednesday" == day)
            {
                Wednesday.Value = value;
            }
            else if ("Thursday" == day)
            {
                Thursday.Value = value;
            }
            else if ("Friday" == day)
            {
                Friday.Value = value;
            }
            else if ("Saturday" == day)
            {
                Saturday.Value = value;
            }
            else if ("Sunday" == day)
            {
                Sunday.Value = value;
            }
        }

        /// <summary>
        /// Only the public Value of each PersistentBool appears, giving for example
        /// {"Monday":{"Value":true},...}.
        /// </summary>
        public string toJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
