using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace ValvoZa.DW.Language
{
    /// <summary>
    /// User strings are written in English in the code and looked up in
    /// StartupPath\WebUI\&lt;lang&gt;\strings.xml, shaped
    /// &lt;strings&gt;&lt;string key="English"&gt;Translated&lt;/string&gt;&lt;/strings&gt;.
    /// </summary>
    public static class translate
    {
        private static readonly Dictionary<string, Dictionary<string, string>> Languages = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Returns the text itself when the language has no strings file or no entry for it.
        /// </summary>
        public static string getLangString(string text, string lang)
        {
            string translated;
            if (text != null && lang != null && GetStrings(lang).TryGetValue(text, out translated))
                return translated;

            return text;
        }

        /// <summary>
        /// Each language file is read once, on its first lookup.
        /// </summary>
        private static Dictionary<string, string> GetStrings(string lang)
        {
            lock (Languages)
            {
                Dictionary<string, string> strings;
                if (Languages.TryGetValue(lang, out strings))
                    return strings;

                strings = new Dictionary<string, string>();
                string path = Application.StartupPath + "\\WebUI\\" + lang + "\\strings.xml";
                if (File.Exists(path))
                {
                    var doc = new XmlDocument();
                    doc.Load(path);
                    foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("string"))
                        strings[element.GetAttribute("key")] = element.InnerText;
                }

                Languages[lang] = strings;
                return strings;
            }
        }
    }
}
