using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace MinerMonitorApp
{
    public class IPHelper
    {
        public static string getLocalIP()
        {
            string host_name = Dns.GetHostName(); //获取主机名称

            var ipAddress = Dns.GetHostAddresses(host_name).Where(i => i.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToList();
            string _gateway = GetGateWay();
            if (!_gateway.Equals(""))
            {
                _gateway = _gateway.Substring(0, _gateway.LastIndexOf('.') + 1);
                IPAddress address = ipAddress.Where(item => item.ToString().StartsWith(_gateway)).FirstOrDefault();
                return address == null ? "127.0.0.1" : address.ToString();
            }
            return ipAddress.FirstOrDefault()?.ToString() ?? "127.0.0.1";
        }

        /// <summary>
        /// GetGateway 获取网关ip
        /// </summary>
        /// <returns></returns>
        private static string GetGateWay()
        {
            string strGateway = "";
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
           
            foreach (NetworkInterface n in adapters)
            {
                IPInterfaceProperties ipProperties = n.GetIPProperties();
                GatewayIPAddressInformationCollection gc = ipProperties.GatewayAddresses;
                foreach (GatewayIPAddressInformation gipa in gc)
                {
                    if (IsPingIP( gipa.Address.ToString()) )
                    {
                        strGateway = gipa.Address.ToString();
                        break;
                    }
                }
                // The inner break only leaves the gateway loop, so this check also stops scanning
                // further adapters.
                if (strGateway.Length > 0)
                {
                    break;
                }
            }
            return strGateway;
        }

        public static bool IsPingIP(string strIP)
        {
            try
            {
                Ping pingSender = new Ping();
                PingReply response = pingSender.Send(strIP, 1000);
                pingSender.Dispose();
                // Any exception, such as an unparsable address or a send failure, is treated as
                // unreachable.
                return response.Status == IPStatus.Success;
            }
            catch
            {
                return false;
            }
        }

    }
}
