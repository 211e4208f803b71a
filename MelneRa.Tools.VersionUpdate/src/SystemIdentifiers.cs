using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Management;

namespace MelneRa.Tools.VersionUpdate {
	static class SystemIdentifiers
	{
		/// <summary>
		/// Each value appears in its own modal message box, so the call returns only after every
		/// box has been dismissed.
		/// </summary>
		public static void GetSystemIdentifiers() {
			//get the IP address
			String strHostName = Dns.GetHostName();
			IPHostEntry hostname;
			IPAddress[] ipaddress = Dns.GetHostAddresses(strHostName);
			// Shows only the first entry of the address list. An empty list throws
			// IndexOutOfRangeException.
			String sIPAddress = Dns.GetHostByName(strHostName).AddressList[0].ToString();
			System.Windows.MessageBox.Show("myIP = " + sIPAddress);

			String strIpAddress = "?";
			hostname = Dns.GetHostEntry(Dns.GetHostName());

			foreach (System.Net.IPAddress myIPAddress in hostname.AddressList) {
				// Only IPv4 addresses are shown, one box each. strIpAddress ends up holding the
				// last one, or "?" if there is none.
				if (myIPAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
					strIpAddress = myIPAddress.ToString();
					System.Windows.MessageBox.Show("Local IP address is: " + strIpAddress);
				}
			}

			//get the processor information
			ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");
			foreach (ManagementObject queryObj in searcher.Get()) {
				// WMI properties that come back null are joined as empty text.
				MessageBox.Show("Manufacturer: " + queryObj["Manufacturer"] + "\nNumber of Cores: " + queryObj["NumberOfCores"] +
					"\nProcessor ID: " + queryObj["ProcessorId"] + "\nArchitecture: " + queryObj["Architecture"]);
			}

			//get the On-Board devices
			ManagementObjectSearcher searcher2 = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OnBoardDevice");
			foreach (ManagementObject queryObj in searcher2.Get()) {
				MessageBox.Show("On Board Devices: " + "\nManufacturer: " + queryObj["Manufacturer"]);
				MessageBox.Show("On Board Devices: " + "\nName: " + queryObj["Name"]);
			}

			//get the DiskDrive devices
			ManagementObjectSearcher searcher3 = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
			foreach (ManagementObject queryObj in searcher3.Get()) {
				MessageBox.Show("Disk Drive Device ID:\nManufacturer: " + queryObj["Manufacturer"]);
				// Name and Description are skipped when null, but Manufacturer is always shown.
				if (queryObj["Name"] != null) {
					MessageBox.Show("Disk Drive Device ID:\nName: " + queryObj["Name"]);
				}
				if (queryObj["Description"] != null) {
					MessageBox.Show("Disk Drive Device ID:\nDescription: " + queryObj["Description"]);
				}
			}

			//Get network information
			NetworkInterface[] netAdapters = NetworkInterface.GetAllNetworkInterfaces();
			foreach (NetworkInterface adapter in netAdapters) {
				IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
				MessageBox.Show("adapter desc: " + adapter.Description);
				GatewayIPAddressInformationCollection addresses = adapterProperties.GatewayAddresses;
				System.Net.NetworkInformation.PhysicalAddress physAddr = adapter.GetPhysicalAddress();
				// Adapters without a hardware address, such as loopback, give an empty string.
				String asMacAddress = physAddr.ToString();
				MessageBox.Show("mac address: " + asMacAddress);
			}
		}
	}
}
