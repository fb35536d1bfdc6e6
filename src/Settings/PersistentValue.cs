/*
 * Reads and writes one named string setting, filed under a group, in settings.xml next to the
 * executable. Every instance shares one static XmlHelper. The value is read once in the
 * constructor and cached, and setting it updates the cache and then writes to the file. Exceptions
 * from the helper are caught and passed to Logger.Report_Error, so callers never see them.
 */
using ValvoZa.DW.Utils;
using ValvoZa.DW.Utils.Helpers;

using System;
using System.Windows.Forms;

namespace ValvoZa.DW.Settings
{
    public class PersistentValue
    {
        private static string _settingsPath = Application.StartupPath + @"\settings.xml";
        private static XmlHelper _xmlHelper = new XmlHelper(_settingsPath);

        private string _value = "";

        public string Id { get; private set; }
        public string Group { get; private set; }

        public string Value
        {
            get
            {
                return _value;
            }

            set
            {
                try {
                    // The cache is updated before the write, so a failed write still changes the
                    // in-memory value while the file keeps the old one.
                    _value = value;
                    _xmlHelper.SetElement(Id, Group, _value);
                }catch(Exception ex) {
                    Logger.Report_Error(ex, "PersistentValue \nValue set");
                }
            }
        }

        public PersistentValue(string identifier, string group = null, string defaultValue = null)
        {
            try {
                Id = identifier;
                Group = group == null ? "UserSettings" : group;

                _value = _xmlHelper.GetElement(identifier, group);
                // A default is written only when the entry is absent (null) and a default was
                // given; with no default, _value stays null.
                if (_value == null && defaultValue != null)
                {
                    _value = defaultValue;
                    _xmlHelper.SetElement(identifier, group, _value);
                }
            }catch(Exception ex) {
                Logger.Report_Error(ex, "PersistentValue \nPersistentValue");
            }
        }

    }
}
