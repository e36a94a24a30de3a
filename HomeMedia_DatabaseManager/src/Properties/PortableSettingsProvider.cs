using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace HomeMedia_DatabaseManager.Properties
{
    /// <summary>
    /// Keeps the user settings in one file beside the program (ApplicationName.settings), so the
    /// program can be moved with its settings. Each value is stored as its serialized text, so
    /// StringCollection values are kept as their XML.
    /// </summary>
    public class PortableSettingsProvider : SettingsProvider
    {
        private static readonly object Sync = new object();

        public override string ApplicationName
        {
            get { return "HomeMedia_DatabaseManager"; }
            set { }
        }

        public override string Name
        {
            get { return "PortableSettingsProvider"; }
        }

        /// <summary>
        /// The settings file beside the program.
        /// </summary>
        public string SettingsFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ApplicationName + ".settings"); }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(string.IsNullOrEmpty(name) ? Name : name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var stored = Load();
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                var element = stored.Elements("setting").FirstOrDefault(e => (string)e.Attribute("name") == property.Name);
                // A setting not in the file keeps its default value
                if (element != null)
                    value.SerializedValue = element.Value;
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            lock (Sync)
            {
                var stored = Load();
                foreach (SettingsPropertyValue value in collection)
                {
                    // A value neither read nor set keeps what the file has
                    if (!value.IsDirty && !value.Deserialized)
                        continue;
                    stored.Elements("setting").Where(e => (string)e.Attribute("name") == value.Name).Remove();
                    var serialized = value.SerializedValue;
                    if (serialized != null)
                        stored.Add(new XElement("setting", new XAttribute("name", value.Name), serialized.ToString()));
                }
                new XDocument(stored).Save(SettingsFile);
            }
        }

        /// <summary>
        /// The settings element of the file; empty when there is no readable file.
        /// </summary>
        private XElement Load()
        {
            lock (Sync)
            {
                try
                {
                    if (File.Exists(SettingsFile))
                        return XDocument.Load(SettingsFile).Root;
                }
                catch (System.Xml.XmlException ex)
                {
                    HomeMedia_Main.logging.ErrorLogger.Log("PortableSettingsProvider.Load(); the settings file could not be read, the defaults are used", ex);
                }
                return new XElement("settings");
            }
        }
    }
}
