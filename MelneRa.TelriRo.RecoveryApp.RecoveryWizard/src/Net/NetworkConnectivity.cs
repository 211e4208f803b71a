using System.Net.NetworkInformation;

namespace MelneRa.TelriRo.RecoveryApp.Net
{
    /// <summary>
    /// Whether the machine has a working network connection.
    /// </summary>
    public class NetworkConnectivity
    {
        /// <summary>
        /// True when a network interface other than loopback or tunnel is up.
        /// </summary>
        public bool IsInternetConnected
        {
            get
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return false;
                }
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus == OperationalStatus.Up &&
                        ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
