using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace QuameNex.Common
{
    public static class PublicMethod
    {
        public static int GetInt(object obj, int defaultValue = 0)
        {
            return ConvertHelper.ToInt32(obj, defaultValue);
        }

        public static bool GetBool(object obj)
        {
            return ConvertHelper.ToBool(obj, false);
        }

        /// <summary>
        /// 客户端IP：无 Web 上下文，取本机第一个可用的 IPv4 地址
        /// </summary>
        public static string GetClientIP()
        {
            try
            {
                // Skips interfaces that are down and loopback interfaces, then takes the first
                // IPv4 unicast address in enumeration order. With several adapters, the pick
                // depends on that order.
                var addr = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return addr != null ? addr.ToString() : "127.0.0.1";
            }
            catch
            {
                return "127.0.0.1";
            }
        }

        /// <summary>
        /// 设备是否在线：TCP 连接设备端口（"ip:port"，不带端口时为人脸机 HTTP 端口 8090），超时 1 秒
        /// </summary>
        public static bool IsOnline(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip)) return false;
            string host = ip.Trim();
            int port = 8090;
            int i = host.LastIndexOf(':');
            if (i > 0 && int.TryParse(host.Substring(i + 1), out int p))
            {
                port = p;
                host = host.Substring(0, i);
            }
            try
            {
                using (var client = new TcpClient())
                {
                    // Wait(1000) returns false on timeout, giving false. A refused connection
                    // faults the task, so Wait throws and the catch below returns false.
                    return client.ConnectAsync(host, port).Wait(1000) && client.Connected;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
