using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using static ProgramFixture;

/// <summary>
/// IpHub over SignalR, the miners' UDP reports and the IP setter.
/// </summary>
[Collection("program")]
public class IpReportTests
{
    private class Client : IDisposable
    {
        public readonly HubConnection Connection = new HubConnection("http://localhost:3030/");
        public readonly IHubProxy Hub;
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();

        public Client()
        {
            Hub = Connection.CreateHubProxy("IpHub");
            // Joining ip and mac with a comma gives the same text as a report, so Received can
            // match a broadcast against the report string.
            Hub.On<string, string>("broadcastMessage", (ip, mac) => Messages.Add(ip + "," + mac));
            // Waiting here means a Client is connected before any test invokes a hub method or
            // expects a broadcast.
            Connection.Start(new LongPollingTransport()).Wait();
        }

        /// <summary>
        /// Whether a broadcast that starts with text arrives within 3 s.
        /// </summary>
        public bool Received(string text)
        {
            // Each TryTake waits only for the time left until the deadline, clamped at zero
            // because a negative timeout other than -1 ms throws; for example, a broadcast that
            // does not match arriving after 1 s is dropped and the next wait is about 2 s.
            var end = DateTime.Now.AddSeconds(3);
            while (Messages.TryTake(out string message, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
                if (message.StartsWith(text))
                    return true;
            return false;
        }

        public void Dispose()
        {
            Connection.Stop();
        }
    }

    /// <summary>
    /// Sends a report to the listener and answers its reply, or null when none comes.
    /// </summary>
    private static string Report(string text)
    {
        // Port 0 lets the system pick a free local port, and the program's reply comes back to
        // that port.
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            udp.Client.ReceiveTimeout = 2000;
            // text.Length can serve as the byte count because ASCII encoding gives one byte per
            // character.
            udp.Send(Encoding.ASCII.GetBytes(text), text.Length, new IPEndPoint(IPAddress.Loopback, 14235));
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                // With ReceiveTimeout at 2000, Receive throws a SocketException after 2 s of
                // silence, and that becomes null.
                return Encoding.ASCII.GetString(udp.Receive(ref from));
            }
            catch (SocketException)
            {
                return null;
            }
        }
    }

    private static int Listed(string ip)
    {
        return JArray.Parse(Get("api/IPSetterInit")).Count(m => (string)m["IP"] == ip);
    }

    [Fact]
    public void ListenBroadcastsReportsAndQueuesTheMinerOnce()
    {
        using (var first = new Client())
        using (var second = new Client())
        {
            // Only first invokes Listen, yet second must receive the broadcast too, so the
            // broadcast goes to every connection of the hub.
            first.Hub.Invoke("Listen").Wait();
            Assert.Equal("AA:BB:CC:DD:EE:01", Report("127.0.0.2,AA:BB:CC:DD:EE:01"));
            Assert.True(first.Received("127.0.0.2,AA:BB:CC:DD:EE:01"));
            Assert.True(second.Received("127.0.0.2,AA:BB:CC:DD:EE:01"));
            // The same report is sent twice, yet the IP must appear in the list only once.
            Assert.Equal("AA:BB:CC:DD:EE:01", Report("127.0.0.2,AA:BB:CC:DD:EE:01"));
            Assert.Equal(1, Listed("127.0.0.2"));
        }
    }

    [Fact]
    public void ReportsWithoutACommaOrWithABadMacAreDropped()
    {
        using (var client = new Client())
        {
            client.Hub.Invoke("Listen").Wait();
            // A space instead of the comma, and then a MAC with only five groups: neither may get
            // a reply, a broadcast or a place in the list.
            Assert.Null(Report("127.0.0.5 AA:BB:CC:DD:EE:05"));
            Assert.Null(Report("127.0.0.5,AA:BB:CC:DD:EE"));
            Assert.False(client.Received("127.0.0.5"));
            Assert.Equal(0, Listed("127.0.0.5"));
        }
    }

    [Fact]
    public void CloseStopsListeningUntilTheNextListen()
    {
        using (var client = new Client())
        {
            client.Hub.Invoke("Listen").Wait();
            client.Hub.Invoke("Close").Wait();
            // After Close, the report gets no reply within Report's 2 s timeout.
            Assert.Null(Report("127.0.0.6,AA:BB:CC:DD:EE:06"));
            client.Hub.Invoke("Listen").Wait();
            Assert.Equal("AA:BB:CC:DD:EE:06", Report("127.0.0.6,AA:BB:CC:DD:EE:06"));

            // A Listen while another program holds the port listens to nothing; the next one does.
            client.Hub.Invoke("Close").Wait();
            // ExclusiveAddressUse and a bind to 14235 hold the port, so the Listen inside this
            // block cannot take it; the sleep keeps it held for a second after Listen returns, and
            // the socket is freed before the next Close and Listen.
            using (var holder = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
            {
                holder.Bind(new IPEndPoint(IPAddress.Any, 14235));
                client.Hub.Invoke("Listen").Wait();
                Thread.Sleep(1000);
            }
            client.Hub.Invoke("Close").Wait();
            client.Hub.Invoke("Listen").Wait();
            Assert.Equal("AA:BB:CC:DD:EE:06", Report("127.0.0.6,AA:BB:CC:DD:EE:06"));
        }
    }

    [Fact]
    public void TestSendReachesEveryClient()
    {
        using (var first = new Client())
        using (var second = new Client())
        {
            // second invokes TestSend, and first must get the fixed broadcast too.
            second.Hub.Invoke("TestSend").Wait();
            Assert.True(first.Received("192.168.0.59,00:8f:41:9e:2a:03"));
            Assert.True(second.Received("192.168.0.59,00:8f:41:9e:2a:03"));
        }
    }

    [Fact]
    public void TheIpSetterSetsTheMinersNetwork()
    {
        string miner = "{\"IP\":\"127.0.0.3\",\"Mac\":\"AA:BB:CC:DD:00:03\",\"AimIp\":\"127.0.0.30\",\"AimNetmask\":\"255.0.0.0\",\"AimGateway\":\"127.0.0.1\",\"AimDnsServer\":\"127.0.0.1\"}";
        Assert.Equal("OK", (string)JArray.Parse(Post("api/IPSetterInit", "{\"data\":[" + miner + "]}"))[0]["Status"]);
        var info = JObject.Parse(MinerCgi("127.0.0.3", "get_system_info.cgi"));
        Assert.Equal("127.0.0.30", (string)info["ipaddress"]);
        Assert.Equal("255.0.0.0", (string)info["_stu_conf_netmask"]);
    }
}
