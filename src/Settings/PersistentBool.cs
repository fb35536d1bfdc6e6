/*
 * Keeps a bool in step with a string setting in the shared settings store. It reads the setting
 * once when constructed and writes it back whenever the value changes.
 */
namespace ValvoZa.DW.Settings
{
    public class PersistentBool
    {
        private PersistentValue _setting;

        private bool _value = true;

        public bool Value
        {
            get { return _value; }
            set
            {
                // Skipping an equal value avoids writing to the store when nothing changed.
                if (_value == value)
                    return;

                _value = value;
                _setting.Value = _value.ToString();
            }
        }

        public PersistentBool(string id, string group = null, bool defaultValue = true)
        {
            _setting = new PersistentValue(id, group);
            
            if (_setting.Value == "True")
            {
                _value = true;
            }
            else if (_setting.Value == "False")
            {
                _value = false;
            }
            else
            {
                // Any stored text other than exactly "True" or "False", including no entry, falls
                // back to the default, which is then written back so the store holds a readable
                // value.
                _value = defaultValue;
                _setting.Value = _value.ToString();
            }
        }
    }
}
