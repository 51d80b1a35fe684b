/*
 * Receives ASCII datagrams of the form "IP,MAC" on UDP port 14235 on a background thread, checks
 * both parts with regular expressions, stores each unseen IP once and echoes the MAC back to the
 * sender before reporting the pair through callbackFunc. Run starts the listener only while
 * is_detect is false. Stop clears the loop flag and closes the shared socket, which makes the
 * blocking receive throw so the loop can end. get_iplist returns the very list the listener thread
 * appends to.
 */
using Newtonsoft.Json;
using STUCommonLib.Bean;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;

namespace MinerMonitorApp
{
    public class IPListenHelper
    {
        private Socket socket;
        public Action<String, String> callbackFunc;
        private Boolean thread_run = false;
        public Boolean is_detect = false;
        private List<MinerIP> miner_list = new List<MinerIP>();
        public IPListenHelper() { }
        public void Run(Action<String, String> func)
        {
            if (!this.is_detect)
            {
                this.callbackFunc = func;
                Thread t = new Thread(this.ThreadMain);
                t.IsBackground = true;
                this.thread_run = true;
                t.Start();
                this.is_detect = true;
            }
        }
        public void Stop()
        {
            this.thread_run = false;
            this.is_detect = false;
            if (this.socket != null)
                this.socket.Close();
        }
        public List<MinerIP> get_iplist()
        {
            return miner_list;
        }
        private void ThreadMain()
        {
            String IP="";
            String MAC="";
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, 14235);
            // The socket is stored in the field so Stop can close it from another thread, while
            // the local copy lets the loop notice a replacement.
            Socket socket = this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReuseAddress, true);
            try
            {
                socket.Bind(localEP);
            }
            catch (Exception e)
            {
                // Another program holds the port: the socket is released and this listener ends;
                // Close and Listen try again.
                STUCommonLib.Log.getInstance(null, "log").write(e.ToString(), "all");
                socket.Close();
                return;
            }
            // A thread whose socket a later Run has replaced ends here too.
            while (this.thread_run && socket == this.socket)
            {
                try
                {
                    Byte[] data = new Byte[1024];
                    EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    int dataLen = socket.ReceiveFrom(data, ref remote);

                    string message = Encoding.ASCII.GetString(data, 0, dataLen);
                    string[] split_m = message.Split(new Char[] {','});
                    IP = split_m[0];
                    MAC = split_m[1];


                    MinerIP obj = new MinerIP() { IP = IP, Mac = MAC, Selected = true };
                    if (islegal(obj))
                    {
                        // isNotRepeat returns true only when no listed entry has the same IP, so
                        // entries are unique by IP and a new MAC for a known IP is not stored.
                        if (isNotRepeat(obj))
                        {
                            this.miner_list.Add(obj);
                        }
                        // The reply and the callback happen for every legal message, repeats of a
                        // known IP included, and the callback runs on this listener thread.
                        data = Encoding.ASCII.GetBytes(MAC);
                        socket.SendTo(data, data.Length, SocketFlags.None, remote);
                        this.callbackFunc.Invoke(IP, MAC);
                    }
                }
                catch (Exception e)
                {
                    // Also reached when Stop closes the socket during ReceiveFrom; the loop
                    // condition then ends the thread.
                    STUCommonLib.Log.getInstance(null, "log").write(e.ToString(), "all");
                }
            }
            socket.Close();
        }
        private bool islegal(MinerIP minerIP)
        {
            String pattern_ip = @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$";
            // Six hex pairs whose five separators are each '/', whitespace, ':' or '-' chosen
            // independently, so "aa-bb:cc dd/ee:ff" passes and "aabbccddeeff" fails.
            String pattern_mac = @"^([0-9a-fA-F]{2})(([/\s:-][0-9a-fA-F]{2}){5})$";
            Regex check_ip = new Regex(pattern_ip);
            Regex check_mac = new Regex(pattern_mac);
            return check_ip.IsMatch(minerIP.IP) && check_mac.IsMatch(minerIP.Mac);
        }

        private bool isNotRepeat(MinerIP minerIP)
        {
            foreach (MinerIP obj in miner_list)
            {
                if (obj.IP.Equals(minerIP.IP))
                {
                   return false;
                }
            }
            return true;
        }
    }
}
