/*
 * Fills the dialog once, in the constructor: the service port from the application settings and
 * one row per network interface, read from the live adapter data when the dialog opens.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;

namespace HMS.Main.Dialog
{
    /// <summary>
    /// Shows the server's network interfaces with their addresses and the port of the service,
    /// which a client needs to connect.
    /// </summary>
    public partial class NetworkInformationDialog : Window
    {
        public NetworkInformationDialog()
        {
            InitializeComponent();

            portBlock.Text = string.Format("{0}: {1}", Internationalization.Port_Service, Properties.Settings.Default.PORT);
            try
            {
                // Each row is an anonymous object for the list's bindings. All unicast addresses,
                // IPv4 and IPv6 alike, go into one comma-separated string. The MAC is two hex
                // digits per byte joined by hyphens, and is empty for an interface that has none.
                interfaceList.ItemsSource = NetworkInterface.GetAllNetworkInterfaces().Select(nic => new
                {
                    Name = nic.Name,
                    Status = nic.OperationalStatus.ToString(),
                    Addresses = string.Join(", ", nic.GetIPProperties().UnicastAddresses.Select(a => a.Address.ToString())),
                    Mac = BitConverter.ToString(nic.GetPhysicalAddress().GetAddressBytes())
                }).ToList();
            }
            catch (Exception ex)
            {
                // A failure is only logged; the dialog still opens with the port and an empty
                // list.
                ErrorLogger.Log("NetworkInformationDialog(); the network interfaces could not be read", ex);
            }
        }
    }
}
