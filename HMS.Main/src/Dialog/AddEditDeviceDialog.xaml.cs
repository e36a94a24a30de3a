using System;
using System.Net;
using System.Windows;
using HMS.Main.Settings;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.wpf;

namespace HMS.Main.Dialog
{
    /// <summary>
    /// Adds a device, or edits the one given, and stores it; DialogResult is true when the user
    /// confirmed, false when cancelled.
    /// </summary>
    public partial class AddEditDeviceDialog : Window
    {
        /// <summary>
        /// The device being edited; null when adding.
        /// </summary>
        private readonly RemoteDeviceSetting _device;

        public AddEditDeviceDialog()
        {
            InitializeComponent();
        }

        public AddEditDeviceDialog(RemoteDeviceSetting device)
            : this()
        {
            _device = device;
            Title = "Edit device";
            nameBox.Text = device.Name;
            ipBox.Text = device.IP_Address;
            allowedBox.IsChecked = device.IsAllowed;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var name = nameBox.Text.Trim();
            if (name.Length == 0)
            {
                WPFMessageBox.Show(this, Internationalization.Error_Empty_Name_Msg, Internationalization.Error_Empty_Name, MessageBoxButton.OK, MessageBoxImage.Warning);
                nameBox.Focus();
                return;
            }

            // The host knows a client by the address in its usual form, so that form is stored.
            IPAddress address;
            if (!IPAddress.TryParse(ipBox.Text.Trim(), out address))
            {
                WPFMessageBox.Show(this, "Please enter an IP address, e.g. 192.168.0.10.", Internationalization.Error, MessageBoxButton.OK, MessageBoxImage.Warning);
                ipBox.Focus();
                return;
            }

            try
            {
                var device = _device;
                if (device == null)
                {
                    device = new RemoteDeviceSetting(name, address.ToString());
                }
                else
                {
                    // The address may change, and the device is stored under its address.
                    RemoteDeviceSetting.Remove(device);
                    device.Name = name;
                    device.IP_Address = address.ToString();
                }
                device.IsAllowed = allowedBox.IsChecked == true;
                RemoteDeviceSetting.AppendDevice(device);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("AddEditDeviceDialog.OkButton_Click(); the device could not be stored", ex);
            }

            DialogResult = true;
        }
    }
}
