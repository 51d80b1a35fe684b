// Stand-in for the mining machines and the remote-setting login server; not the devices' own
// software. Each miner answers on its loopback address: the HTTP CGIs on port 80 (Basic auth with
// the given user:password, anything else 401) and the JSON command API on TCP 4028. Its figures
// follow its state: the stored conf and the time since its last start.
//   mono MinerStandIn.exe root:root 127.0.0.2=StuU1000 127.0.0.3=StuH8 [--login 127.0.0.1:3001=user:pwd]
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace MinerStandIn
{
    public class Program
    {
        static void Main(string[] args)
        {
            Start(args);
            Console.WriteLine("MinerStandIn running");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts the miners and the login server named in args, then returns.
        /// </summary>
        public static void Start(string[] args)
        {
            // The listeners finish their requests on pool threads: keep enough of them ready
            // when the host process has many of its own waiting.
            ThreadPool.SetMinThreads(64, 64);
            string[] account = args[0].Split(':');
            for (int i = 1; i < args.Length; i++)
            {
                string[] pair = args[i].Split('=');
                if (args[i] == "--login")
                {
                    pair = args[++i].Split('=');
                    Serve("http://" + pair[0] + "/", AuthenticationSchemes.Anonymous, new LoginServer(pair[1]).Answer);
                    continue;
                }
                var miner = new Miner(pair[0], pair[1], account[0], account[1]);
                Serve("http://" + pair[0] + ":80/", AuthenticationSchemes.Anonymous, miner.Answer);
                var listener = new TcpListener(IPAddress.Parse(pair[0]), 4028);
                listener.Start();
                Loop(() => miner.Command(listener.AcceptTcpClient()));
            }
        }

        private static void Serve(string prefix, AuthenticationSchemes schemes, Func<HttpListenerContext, string> answer)
        {
            var listener = new HttpListener { AuthenticationSchemes = schemes };
            listener.Prefixes.Add(prefix);
            listener.Start();
            Loop(() =>
            {
                HttpListenerContext context = listener.GetContext();
                new Thread(() =>
                {
                    string body = answer(context);
                    if (body != null)
                    {
                        byte[] data = Encoding.UTF8.GetBytes(body);
                        context.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    context.Response.Close();
                }).Start();
            });
        }

        /// <summary>
        /// Runs the step over and over on a thread of its own.
        /// </summary>
        private static void Loop(Action step)
        {
            new Thread(() => { while (true) step(); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The fields of a JSON or form body.
        /// </summary>
        public static Dictionary<string, string> Fields(string body, string contentType)
        {
            if ((contentType ?? "").StartsWith("application/x-www-form-urlencoded"))
            {
                var form = HttpUtility.ParseQueryString(body);
                return form.AllKeys.ToDictionary(k => k, k => form[k]);
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(body) ?? new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// GET /login?user=&amp;pwd= answers the miner CGI that gives the miner's settings for its
    /// pair, and 404 for any other.
    /// </summary>
    class LoginServer
    {
        private readonly string account;

        public LoginServer(string account)
        {
            this.account = account;
        }

        public string Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            if (context.Request.Url.AbsolutePath == "/login" && query["user"] + ":" + query["pwd"] == account)
                return "get_miner_conf.cgi";
            context.Response.StatusCode = 404;
            return null;
        }
    }

    class Miner
    {
        private readonly string ip, type, user, password, mac;
        private DateTime started = DateTime.Now;
        private Dictionary<string, string> conf = DefaultConf();
        private readonly Dictionary<string, string> network = new Dictionary<string, string>();
        private readonly Dictionary<string, string> eeprom = new Dictionary<string, string>();
        private const string CompileTime = "Tue Mar  5 14:02:11 CST 2019";

        public Miner(string ip, string type, string user, string password)
        {
            this.ip = ip;
            this.type = type;
            this.user = user;
            this.password = password;
            byte[] b = IPAddress.Parse(ip).GetAddressBytes();
            mac = string.Format("AA:BB:CC:DD:{0:X2}:{1:X2}", b[2], b[3]);
            foreach (string key in new[] { "aging_test_time", "miner_type", "test_mode", "pmbus", "chip_info", "pcb_info", "chip_num", "board_status", "bin_type", "spi_bus", "maintain" })
                eeprom[key] = "";
            eeprom["miner_type"] = type;
        }

        private static Dictionary<string, string> DefaultConf()
        {
            var c = new Dictionary<string, string>();
            for (int i = 1; i <= 3; i++)
            {
                c["_stu_pool" + i + "url"] = "stratum+tcp://pool" + i + ".example:3333";
                c["_stu_pool" + i + "user"] = "default.worker" + i;
                c["_stu_pool" + i + "pw"] = "x";
            }
            c["_stu_freq1"] = "320"; c["_stu_freq2"] = "320"; c["_stu_freq3"] = "320"; c["_stu_freq4"] = "320";
            c["_stu_fan_customize_value"] = "70";
            c["_stu_workvolt"] = "1"; c["_stu_startvol"] = "4"; c["_stu_pllstart"] = "250"; c["_stu_pllstep"] = "2";
            c["_stu_hc"] = "false"; c["_stu_coin"] = "btc";
            return c;
        }

        private int Elapsed => (int)(DateTime.Now - started).TotalSeconds;

        private string Conf(string key) => conf.TryGetValue(key, out string v) ? v : "";

        /// <summary>
        /// The hash rate in MH/s of a board: its frequency times 15000.
        /// </summary>
        private double BoardMhs(int board) => double.Parse(Conf("_stu_freq" + board)) * 15000;

        public string Answer(HttpListenerContext context)
        {
            // The login is checked here, not by the listener: Mono's listener answering a request with
            // no login itself can leave the waiting GetContext without its wake-up.
            if (context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)))
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"miner\"");
                return null;
            }
            string body = new StreamReader(context.Request.InputStream, Encoding.GetEncoding("ISO-8859-1")).ReadToEnd();
            lock (this)
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/cgi-bin/get_system_info.cgi":
                        // Apart from type, MAC and address, these values are fixed here: the power
                        // unit is always APW-1800 and both versions carry one compile time, unlike
                        // a real miner, which reports its own.
                        var info = new Dictionary<string, string>(network)
                        {
                            ["minertype"] = type,
                            ["macaddr"] = mac,
                            ["stu_hwid"] = "HW" + mac.Replace(":", ""),
                            ["ipaddress"] = network.TryGetValue("_stu_conf_ipaddress", out string aim) ? aim : ip,
                            ["system_kernel_version"] = "Linux 4.9.0 " + CompileTime,
                            ["system_filesystem_version"] = CompileTime,
                            ["stu_power"] = "APW-1800"
                        };
                        return JsonConvert.SerializeObject(info);
                    case "/cgi-bin/get_miner_conf.cgi":
                        return new JObject
                        {
                            ["pools"] = new JArray(Enumerable.Range(1, 3).Select(i => new JObject
                            {
                                ["url"] = Conf("_stu_pool" + i + "url"),
                                ["user"] = Conf("_stu_pool" + i + "user"),
                                ["pass"] = Conf("_stu_pool" + i + "pw")
                            })),
                            ["pll0"] = Conf("_stu_freq1"), ["pll1"] = Conf("_stu_freq2"), ["pll2"] = Conf("_stu_freq3"), ["pll3"] = Conf("_stu_freq4"),
                            ["fan0"] = Conf("_stu_fan_customize_value"), ["workvolt"] = Conf("_stu_workvolt"), ["startvol"] = Conf("_stu_startvol"),
                            ["pllstart"] = Conf("_stu_pllstart"), ["pllstep"] = Conf("_stu_pllstep"),
                            ["enable-hc"] = Conf("_stu_hc") == "true", ["coin"] = Conf("_stu_coin")
                        }.ToString(Formatting.None);
                    case "/cgi-bin/set_miner_conf.cgi":
                        foreach (var field in Program.Fields(body, context.Request.ContentType))
                            conf[field.Key] = field.Value;
                        return "SUCCESS";
                    case "/cgi-bin/reboot.cgi":
                        // A reboot here only restarts the clock behind the elapsed time, the
                        // 15-minute rate and the accepted count; a real miner stops answering
                        // while it restarts.
                        started = DateTime.Now;
                        return "SUCCESS";
                    case "/cgi-bin/reset_conf.cgi":
                        conf = DefaultConf();
                        started = DateTime.Now;
                        return "SUCCESS";
                    case "/cgi-bin/upgrade_new.cgi":
                    case "/cgi-bin/upgrade_power.cgi":
                        // Only checks that a non-empty firmware part arrived; nothing is installed
                        // and no reported version changes.
                        return FirmwareArrived(body, context.Request.ContentType) ? "SUCCESS" : "FAILED";
                    case "/cgi-bin/set_network_conf.cgi":
                        // The fields are stored and the target address shows in get_system_info,
                        // but this listener keeps its address, unlike a real miner, which moves to
                        // the new one.
                        foreach (var field in Program.Fields(body, context.Request.ContentType))
                            network[field.Key] = field.Value;
                        return "SUCCESS";
                    case "/cgi-bin/get_eeprom.cgi":
                        return JsonConvert.SerializeObject(new { mac, dev0 = eeprom });
                    case "/cgi-bin/set_eeprom.cgi":
                        foreach (var field in Program.Fields(body, context.Request.ContentType))
                            eeprom[field.Key.Replace("_stu_", "")] = field.Value;
                        return "SUCCESS";
                }
            context.Response.StatusCode = 404;
            return null;
        }

        /// <summary>
        /// True when the multipart body holds a "firmware" part with content.
        /// </summary>
        private static bool FirmwareArrived(string body, string contentType)
        {
            int boundaryAt = (contentType ?? "").IndexOf("boundary=");
            int part = body.IndexOf("name=\"firmware\"");
            if (boundaryAt < 0 || part < 0)
                return false;
            int start = body.IndexOf("\r\n\r\n", part) + 4;
            int end = body.IndexOf("\r\n--" + contentType.Substring(boundaryAt + 9), start);
            return start >= 4 && end > start;
        }

        /// <summary>
        /// One JSON command on port 4028: one reply, then close.
        /// </summary>
        public void Command(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] buffer = new byte[1024];
                int read = stream.Read(buffer, 0, buffer.Length);
                string command;
                try { command = (string)JObject.Parse(Encoding.ASCII.GetString(buffer, 0, read))["command"]; }
                catch (JsonException) { command = ""; }
                string reply;
                lock (this)
                    reply = Reply(command);
                byte[] data = Encoding.ASCII.GetBytes(reply);
                stream.Write(data, 0, data.Length);
            }
        }

        private string Reply(string command)
        {
            string status = "\"STATUS\":[{\"STATUS\":\"S\",\"When\":" + DateTimeOffset.Now.ToUnixTimeSeconds() + ",\"Code\":0,\"Msg\":\"" + command + "\"}]";
            // Rates follow the set frequencies rather than measured work: 320 on each of three
            // boards gives 3 × 4800000 = 14400000 MH/s.
            double total = BoardMhs(1) + BoardMhs(2) + BoardMhs(3);
            // The last 15 minutes' rate grows to the full rate in the first 15 minutes after a start.
            double recent = Math.Min(1, Elapsed / 900.0);
            switch (command)
            {
                case "pools":
                    var pools = Enumerable.Range(1, 3).Select(i => "{\"POOL\":" + (i - 1) + ",\"URL\":" + JsonConvert.ToString(Conf("_stu_pool" + i + "url"))
                        + ",\"Status\":\"Alive\",\"User\":" + JsonConvert.ToString(Conf("_stu_pool" + i + "user")) + "}");
                    return "{" + status + ",\"POOLS\":[" + string.Join(",", pools) + "],\"id\":1}";
                case "stats":
                    // The device's reply: two STATS objects with no comma between them.
                    return "{" + status + ",\"STATS\":[{\"CGMiner\":\"4.9.0\",\"Miner\":\"1.0.0\",\"CompileTime\":\"" + CompileTime + "\",\"Type\":\"" + type + "\"}"
                        + "{\"STATS\":0,\"ID\":\"STU0\",\"Elapsed\":" + Elapsed + ",\"Calls\":0}],\"id\":1}";
                case "summary":
                    // Fan speeds are the set fan value times 60, plus 60 more for the second fan:
                    // 70 gives 4200 and 4260.
                    int fan = int.Parse(Conf("_stu_fan_customize_value")) * 60;
                    return "{" + status + ",\"SUMMARY\":[{\"Elapsed\":" + Elapsed + ",\"MHS av\":" + total.ToString("F2") + ",\"MHS 15m\":" + (total * recent).ToString("F2")
                        + ",\"Miner type\":\"" + Conf("_stu_coin").ToUpper() + "\",\"Fan Num\":2,\"Fan1\":" + fan + ",\"Fan2\":" + (fan + 60)
                        + ",\"Device Hardware%\":0.0002,\"Accepted\":" + Elapsed / 10 + "}],\"id\":1}";
                case "devs":
                    // Board temperatures are fixed at 56, 57 and 58 rather than measured.
                    var devs = Enumerable.Range(1, 3).Select(i => "{\"ASC\":" + (i - 1) + ",\"Name\":\"STU\",\"ID\":" + (i - 1) + ",\"Enabled\":\"Y\",\"Status\":\"Alive\",\"Temperature\":" + (55 + i)
                        + ",\"MHS av\":" + BoardMhs(i).ToString("F2") + ",\"MHS 15m\":" + (BoardMhs(i) * recent).ToString("F2") + ",\"Frequency\":" + Conf("_stu_freq" + i) + "}");
                    return "{" + status + ",\"DEVS\":[" + string.Join(",", devs) + "],\"id\":1}";
            }
            return "{\"STATUS\":[{\"STATUS\":\"E\",\"Code\":14,\"Msg\":\"Invalid command\"}],\"id\":1}";
        }
    }
}
