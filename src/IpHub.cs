using Microsoft.AspNet.SignalR;

namespace MinerMonitorApp
{

    /// <summary>
    /// 
    /// </summary>
    public class IpHub : Hub
    {
        /// <summary>
        /// Static because SignalR makes a new hub instance for each call. All callers share one
        /// listener.
        /// </summary>
        private static IPListenHelper iplisten = null;

        // Listen and Close of different hub instances share iplisten.
        private static readonly object iplistenLock = new object();

        /// <summary>
        /// 
        /// </summary>
        public IpHub() : base()
        {
            lock (iplistenLock)
            {
                if (iplisten == null)
                {
                    iplisten = new IPListenHelper();
                }
            }
        }

        /// <summary>
        /// 监听本地ip发送变化
        /// </summary>
        public void Listen()
        {
            lock (iplistenLock)
            {
                // A Close since this instance was made has dropped the listener.
                if (iplisten == null)
                {
                    iplisten = new IPListenHelper();
                }
                // Each reported address is recorded for IPSetterInitController and pushed to every
                // connected client.
                iplisten.Run((ip, mac) => {
                    // 放入初始化任务中
                    IPSetterInitController.addIp(ip, mac, "", "", "");
                    Clients.All.broadcastMessage(ip, mac);
                });
            }
        }

        /// <summary>
        /// 关闭ip监听
        /// </summary>
        public void Close()
        {
            lock (iplistenLock)
            {
                if (iplisten != null)
                {
                    iplisten.Stop();
                    // Setting it to null lets the next Listen or the next new hub build a fresh
                    // listener.
                    iplisten = null;
                }
            }
        }

        /// <summary>
        /// 测试
        /// </summary>
        public void TestSend()
        {
            string ip = "192.168.0.59";
            string mac = "00:8f:41:9e:2a:03";
            Clients.All.broadcastMessage(ip, mac);
        }
    }
}
