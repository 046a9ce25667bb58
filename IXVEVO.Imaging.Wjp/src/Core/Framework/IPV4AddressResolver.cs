using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    public class IPV4AddressResolver
    {
        /// <summary>
        /// Return local machine non-loopback IPV4 address.
        /// If there is no IPV4 address, return null;
        /// If this computer has multiple IPV4 addresses, return the first one.
        /// Ex. Vista with IPV6 would normally have two addresses. One for IPV4 and one for IPV6
        /// This method will try to find an address that is IPV4(InterNetwork)
        /// If there is not an IPV4 address, return null.
        /// </summary>
        /// <returns>string of local IPV4 address</returns>
        public static IPAddress GetLocalIPv4Address()
        {
            // Interfaces are scanned in the order returned here and the first match wins. On a
            // multi-homed machine, that order decides the result.
            NetworkInterface[] nwIfaceArray = NetworkInterface.GetAllNetworkInterfaces();
            if (nwIfaceArray == null || nwIfaceArray.Length == 0)
            {
                return null;
            }

            foreach (NetworkInterface nwIface in nwIfaceArray)
            {
                // Interfaces that are not up are skipped, even if they hold an IPv4 address.
                if (nwIface.OperationalStatus == OperationalStatus.Up)
                {
                    // filter out network interfaces that do not support IPv4 addresses
                    if (nwIface.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        IPInterfaceProperties props = nwIface.GetIPProperties();
                        if ( props.UnicastAddresses != null)
                        {
                            foreach (UnicastIPAddressInformation unicastIPAddressInfo in props.UnicastAddresses)
                            {
                                // InterNetwork means IPv4. IPv6 entries on the same interface, and
                                // loopback addresses, are passed over.
                                if (unicastIPAddressInfo.Address.AddressFamily == AddressFamily.InterNetwork &&
                                    !IPAddress.IsLoopback(unicastIPAddressInfo.Address))
                                {
                                    return unicastIPAddressInfo.Address;
                                }
                            }
                        }
                    }
                }
            }

            // Returns null when no up interface has an IPv4 unicast address, so callers must
            // handle null.
            return null;
        }
    }
}
