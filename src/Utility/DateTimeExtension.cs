using System;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Utility
{
    public static class DateTimeExtension
    {
        public static DateTime GetNetworkTime()
        {
            // The NTP query runs only when IsRoot is 1. Otherwise, and on any failure, local time
            // is returned.
            bool isRoot = PlayerPrefs.GetInt("IsRoot", 0) == 1;
            if (!isRoot)
            {
                return DateTime.Now;
            }
            Socket socket = null;
            try
            {
                const string ntpServer = "pool.ntp.org";

                // NTP message size - 16 bytes of the digest (RFC 2030)
                var ntpData = new byte[48];

                //Setting the Leap Indicator, Version Number and Mode values
                ntpData[0] = 0x1B; //LI = 0(no warning), VN = 3(IPv4 only), Mode = 3(Client Mode)

                // Resolve server address
                IPAddress[] addresses = Dns.GetHostEntry(ntpServer).AddressList;

                //The UDP port number assigned to NTP is 123
                var ipEndPoint = new IPEndPoint(addresses[0], 123);

                //NTP uses UDP
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                // The 500ms limits bound this blocking call, which runs on the caller's thread.
                socket.SendTimeout   = 500;
                socket.ReceiveTimeout = 500;
                socket.Connect(ipEndPoint);
                socket.Send(ntpData);
                socket.Receive(ntpData);
                socket.Close();

                //bitwise OR must be used instead of addition
                var intPart = (ulong) ntpData[40] << 24 | (ulong) ntpData[41] << 16 | (ulong) ntpData[42] << 8 | ntpData[43];
                var fractPart = (ulong) ntpData[44] << 24 | (ulong) ntpData[45] << 16 | (ulong) ntpData[46] << 8 | ntpData[47];
                // The integer part is whole seconds since 1900. The fraction is a share of 2^32.
                // For example, intPart 1 with fractPart 0x80000000 gives 1500 ms.
                var milliseconds = intPart * 1000 + fractPart * 1000 / 0x100000000L;
                
                // Returns UTC from the server, while the fallback paths return local time.
                return new DateTime(1900, 1, 1).AddMilliseconds((long)milliseconds);
            }
            catch(Exception e)
            {
                Logger.Log(e.Message);
                if (socket != null) socket.Close();
                return DateTime.Now;
            }
        }
    }
}
