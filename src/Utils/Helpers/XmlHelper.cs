using System;
using System.IO;
using System.Xml;

namespace ValvoZa.DW.Utils.Helpers
{
    /// <summary>
    /// Reads and writes one settings file shaped &lt;Settings&gt;&lt;Group&gt;&lt;Id&gt;value&lt;/Id&gt;&lt;/Group&gt;&lt;/Settings&gt;.
    /// Settings are written from worker threads too, so every access takes the file's lock.
    /// </summary>
    public class XmlHelper
    {
        private const string RootName = "Settings";
        private const string DefaultGroup = "UserSettings";

        private readonly string _path;
        private readonly object _lock = new object();

        public XmlHelper(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Returns null when the file, the group or the element is absent.
        /// </summary>
        public string GetElement(string id, string group)
        {
            lock (_lock)
            {
                XmlElement groupNode = Load().DocumentElement[group ?? DefaultGroup];
                XmlElement node = groupNode == null ? null : groupNode[id];
                return node == null ? null : node.InnerText;
            }
        }

        /// <summary>
        /// Creates the file, the group and the element when missing, and saves at once.
        /// </summary>
        public void SetElement(string id, string group, string value)
        {
            lock (_lock)
            {
                XmlDocument doc = Load();
                XmlElement groupNode = GetOrAdd(doc, doc.DocumentElement, group ?? DefaultGroup);
                GetOrAdd(doc, groupNode, id).InnerText = value ?? "";
                doc.Save(_path);
            }
        }

        private XmlDocument Load()
        {
            var doc = new XmlDocument();
            if (File.Exists(_path))
                doc.Load(_path);
            else
                doc.AppendChild(doc.CreateElement(RootName));

            return doc;
        }

        private static XmlElement GetOrAdd(XmlDocument doc, XmlElement parent, string name)
        {
            XmlElement child = parent[name];
            if (child == null)
                child = (XmlElement)parent.AppendChild(doc.CreateElement(name));

            return child;
        }
    }
}
