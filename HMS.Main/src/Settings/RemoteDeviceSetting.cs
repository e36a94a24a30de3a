using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using HomeMedia_Main;

namespace HMS.Main.Settings
{
    /// <summary>
    /// A client device of the service, kept by its IP address in info\devices.xml. A change of
    /// IsAllowed on a stored device is saved at once. The static members read or write the file
    /// under one lock, since the host asks from its own threads; each read gives new objects.
    /// </summary>
    public class RemoteDeviceSetting
    {
        private static readonly object _lock = new object();

        private bool _isAllowed;
        /// <summary>
        /// True while this object stands for a device in the file.
        /// </summary>
        private bool _stored;

        public RemoteDeviceSetting(string hostName, string ipAddress)
        {
            Name = hostName;
            IP_Address = ipAddress;
            LastAccess = DateTime.Now.ToShortDateString();
        }

        public string Name { get; internal set; }

        public string IP_Address { get; internal set; }

        /// <summary>
        /// The day of the last request, as DateTime.ToShortDateString gives it.
        /// </summary>
        public string LastAccess { get; private set; }

        public bool IsAllowed
        {
            get { return _isAllowed; }
            set
            {
                if (_isAllowed == value)
                    return;

                _isAllowed = value;
                if (_stored)
                    Store(this, false);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}), {2}", Name, IP_Address, LastAccess);
        }

        #region Stored devices

        private static string FilePath
        {
            get { return Path.Combine(GlobalSettings.INFO_FOLDER, "devices.xml"); }
        }

        public static void GetDeviceList(out List<RemoteDeviceSetting> list)
        {
            lock (_lock)
            {
                list = Load();
            }
        }

        /// <summary>
        /// The stored device of this IP address, null when there is none.
        /// </summary>
        public static RemoteDeviceSetting GetDeviceFor(string ipAddress)
        {
            lock (_lock)
            {
                return Load().FirstOrDefault(d => d.IP_Address == ipAddress);
            }
        }

        /// <summary>
        /// Stores the device; it takes the place of a stored device of the same IP address.
        /// </summary>
        public static void AppendDevice(RemoteDeviceSetting device)
        {
            Store(device, true);
        }

        /// <summary>
        /// Sets the last access to today and saves it.
        /// </summary>
        public static void ChangeLastAccessDate(RemoteDeviceSetting device)
        {
            device.LastAccess = DateTime.Now.ToShortDateString();
            Store(device, false);
        }

        public static void Remove(RemoteDeviceSetting device)
        {
            lock (_lock)
            {
                var list = Load();
                list.RemoveAll(d => d.IP_Address == device.IP_Address);
                Save(list);
                device._stored = false;
            }
        }

        /// <summary>
        /// Writes the device in the place of the stored one of its IP address; appends it when
        /// there is none and append is true.
        /// </summary>
        private static void Store(RemoteDeviceSetting device, bool append)
        {
            lock (_lock)
            {
                var list = Load();
                int index = list.FindIndex(d => d.IP_Address == device.IP_Address);
                if (index >= 0)
                    list[index] = device;
                else if (append)
                    list.Add(device);
                else
                    return;

                Save(list);
                device._stored = true;
            }
        }

        private static List<RemoteDeviceSetting> Load()
        {
            var list = new List<RemoteDeviceSetting>();
            if (!File.Exists(FilePath))
                return list;

            foreach (var element in XDocument.Load(FilePath).Root.Elements("device"))
            {
                var device = new RemoteDeviceSetting((string)element.Attribute("name"), (string)element.Attribute("ip"));
                device._isAllowed = (bool?)element.Attribute("allowed") ?? false;
                device.LastAccess = (string)element.Attribute("lastaccess") ?? string.Empty;
                device._stored = true;
                list.Add(device);
            }
            return list;
        }

        private static void Save(List<RemoteDeviceSetting> list)
        {
            Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);
            new XElement("devices", list.Select(d => new XElement("device",
                new XAttribute("name", d.Name ?? string.Empty),
                new XAttribute("ip", d.IP_Address ?? string.Empty),
                new XAttribute("allowed", d.IsAllowed),
                new XAttribute("lastaccess", d.LastAccess ?? string.Empty)))).Save(FilePath);
        }

        #endregion
    }
}
