using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Modules.Helpers
{
    [ComVisible(true)]
    public static class IpHelper
    {
        /// <summary>
        /// Validates if an IPv4 address is valid and correct.
        /// </summary>
        /// <param name="ip">The IPv4 address to be validated.</param>
        /// <returns>True if the IPv4 address is valid, false otherwise.</returns>
        public static bool ValidateIPv4(string ip)
        {
            // Four dot-separated parts, each 0 to 255; byte.TryParse also accepts leading zeros
            // such as "010".
            return ip?.Split('.').Length == 4 && ip.Split('.').All(x => byte.TryParse(x, out _));
        }

        /// <summary>
        /// Validates if a given IP address is a valid IPv6 address.
        /// </summary>
        /// <param name="ipAddress">The IP address to be validated.</param>
        /// <returns>True if the IP address is a valid IPv6 address; otherwise, false.</returns>
        public static bool ValidateIPv6(string ipAddress)
        {
            var isParsed = IPAddress.TryParse(ipAddress, out var address);
            // TryParse accepts IPv4 too, so the address family check is what rejects IPv4.
            return isParsed && address.AddressFamily == AddressFamily.InterNetworkV6;
        }
    }
}
