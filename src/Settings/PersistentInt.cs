/*
 * Keeps an int in step with a string setting, reading it once when constructed and writing it back
 * whenever the value changes.
 */
using System;

namespace ValvoZa.DW.Settings
{
    public class PersistentInt
    {
        private int _value = 0;
        private PersistentValue _setting;

        public int Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;

                _value = value;
                _setting.Value = _value.ToString();
            }
        }

        public PersistentInt(string id, string group = null)
        {
            _setting = new PersistentValue(id, group);

            if (_setting.Value != null && _setting.Value != "")
            {
                // Stored text that is not a valid integer makes Convert.ToInt32 throw, so
                // construction fails.
                _value = Convert.ToInt32(_setting.Value);
            }
            else
            {
                // A missing or empty entry becomes 0 and is stored as "0".
                _value = 0;
                _setting.Value = Convert.ToString(0);
            }
        }
    }
}
