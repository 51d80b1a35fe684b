/*
 * Polls and controls mining devices on the local network through two channels: authenticated HTTP
 * requests to CGI endpoints, and JSON command text sent over a raw TCP socket by
 * send_cgminer_command. The status methods first query the system-info endpoint, where a timeout
 * or empty reply means Lost. They then issue socket commands and pull fields out of the replies
 * with regular expressions and Json.NET into a MinerStatus. Control methods each send one request
 * and return the raw reply or store it in a Status field. Most failures are caught, logged and
 * turned into a Failed status, and the stop flag lets an instance poll return early.
 */
using Beginor.Owin.StaticFile;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using STUCommonLib;
using STUCommonLib.Bean;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.IO.Ports;
namespace MinerMonitorApp
{
    /// <summary>
    /// Instance state is only the stop flag. The two polling methods that check it, plus
    /// check_version and elapsed_to_time, are instance members; every other member is static.
    /// </summary>
    class MinerHelper
    {
        public static Dictionary<info_enum, string> info_links;
        public enum info_enum
        {
            sys_info = 0,
            miner_info = 1
        }
        static MinerHelper()
        {
            info_links = new Dictionary<info_enum, string>() 
            { 
                {info_enum.sys_info, "/cgi-bin/get_system_info.cgi"},
                {info_enum.miner_info, "/cgi-bin/get_miner_conf.cgi"}
            };
        }

        /// <summary>
        /// inet_addr turns a dotted IPv4 string into the 32-bit network-order value that SendARP
        /// takes as its destination.
        /// </summary>
        [DllImport("ws2_32.dll", CharSet = CharSet.Ansi)]
        private static extern int inet_addr(string cp);
        /// <summary>
        /// SendARP writes the resolved hardware address bytes into pMacAddr and their count into
        /// PhyAddrLen. getRemoteMac passes 0 as the source address.
        /// </summary>
        [DllImport("IPHLPAPI.dll")]
        private static extern int SendARP(Int32 DestIP, Int32 SrcIP, ref Int64 pMacAddr, ref Int32 PhyAddrLen);

        public MinerHelper()
        {

        }
        /// <summary>
        /// Read by the two instance polling methods on entry, and by cgminer_api_stats_miner again
        /// after its socket commands. stop sets it and start clears it, so a poll that is already
        /// past its last check runs to completion.
        /// </summary>
        private bool isStop = false;

        public void stop()
        {
            isStop = true;
        }

        public void start()
        {
            isStop = false;
        }

        /// <summary>
        /// Fills only Worker1–Worker3, each from the User field that follows the URL of pool 0, 1
        /// or 2 in the pools reply. A pool missing from the reply leaves its worker as an empty
        /// string. The catch rethrows, so any failure, including the empty-reply exception, reaches
        /// the caller as an exception rather than as a status.
        /// </summary>
        private static MinerStatus cgminer_api_stats_miner_worker(ref MinerStatus miner)
        {
            string ip = miner.IP;
            try
            {
                //pools
                string pool_recvStr = send_cgminer_command(ip, "{\"command\":\"pools\"}");

                // send_cgminer_command returns "" only when the device closed the connection
                // without sending anything. An "Error" reply passes this check and simply yields
                // no regex matches.
                if (pool_recvStr.Equals(""))
                    throw new Exception("StuMonitorLog is rebooting");

                // The lazy ".*?" between URL and User stops at the first User field after that
                // pool's URL. The "." does not cross line breaks.
                Regex pool_regex0 = new Regex("\"POOL\":0,\"URL\":\"(.*?)\",.*?\"User\":\"(.*?)\"");
                Regex pool_regex1 = new Regex("\"POOL\":1,\"URL\":\"(.*?)\",.*?\"User\":\"(.*?)\"");
                Regex pool_regex2 = new Regex("\"POOL\":2,\"URL\":\"(.*?)\",.*?\"User\":\"(.*?)\"");
                Match pool_match0 = pool_regex0.Match(pool_recvStr);
                Match pool_match1 = pool_regex1.Match(pool_recvStr);
                Match pool_match2 = pool_regex2.Match(pool_recvStr);

                #region worker

                miner.Worker1 = pool_match0.Groups[2].ToString();
                miner.Worker2 = pool_match1.Groups[2].ToString();
                miner.Worker3 = pool_match2.Groups[2].ToString();

                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return miner;
        }

        /// <summary>
        /// Builds a full status record for one device and returns the same object it was given, or
        /// returns it untouched when stop is set. First an HTTP system-info request supplies the
        /// version, power and MAC fallback. Then four socket commands run: pools, stats, summary
        /// and devs. From these come type, build date, hashrates, per-board frequency and
        /// temperature, fans, hardware error rate, uptime and pools. Status ends as Lost (no HTTP
        /// reply), Failed (socket error, a type not starting with "Stu", or any exception), or
        /// Success.
        /// </summary>
        public MinerStatus cgminer_api_stats_miner(ref MinerStatus miner)
        {
            MinerStatus retMiner = null;
            if (!isStop)
            {
                MinerSystemInfo system_info = null;
                string pool_recvStr = "";
                string summary_recvStr = "";
                string status_recvStr = "";
                string devs_recvStr = "";
                string ip = miner.IP;

                #region system
                // Credentials come from Const. cgminer_api_set_password updates the password there
                // after a successful change, so each call uses the current value.
                NetworkCredential nc = new NetworkCredential(Const.Miner_User, Const.Miner_Password);
                int searchTimeout = 1000;
                try
                {
                    int.TryParse(System.Configuration.ConfigurationManager.AppSettings["searchTimeout"], out searchTimeout);
                    // The URL is built directly here, though it matches the sys_info entry in
                    // info_links.
                    string httpRecvS = NetworkHelper.GetHttpUrl_Time("http://" + ip + "/cgi-bin/get_system_info.cgi", nc, searchTimeout);
                    // The searchTimeout app setting overrides the 1000 ms default. A missing or
                    // invalid setting leaves searchTimeout at 0, because TryParse writes 0 on
                    // failure. A timeout or an empty reply marks the miner Lost and ends the
                    // query there.
                    if (httpRecvS.Equals("timeout") || (httpRecvS.Equals("") && httpRecvS.Length <= 0))
                    {
                        retMiner = miner;
                        retMiner.Status = Const.Miner_Status_Lost;
                        return retMiner;
                    }
                    // system_info starts as an empty object. When the device answers with a
                    // {"success":false reply, the later reads of macaddr and stu_hwid see whatever
                    // an empty MinerSystemInfo holds.
                    system_info = new MinerSystemInfo();
                    if (!httpRecvS.StartsWith("{\"success\":false"))
                    {
                        // Only a reply that is not an error object is deserialized. A malformed
                        // body throws into the catch and makes the poll Failed.
                        system_info = Newtonsoft.Json.JsonConvert.DeserializeObject<MinerSystemInfo>(httpRecvS);
                        miner.MinerVersion = system_info.system_kernel_version;
                        miner.set_Power(system_info.get_stu_power());
                    }
                    #endregion

                    #region miner
                    // The four commands run one after another, each on its own connection with a
                    // 3000 ms connect wait and the receive timeout from Const. An unresponsive
                    // device can therefore hold this call for several seconds.
                    pool_recvStr = send_cgminer_command(ip, "{\"command\":\"pools\"}");
                    status_recvStr = send_cgminer_command(ip, "{\"command\":\"stats\"}");
                    summary_recvStr = send_cgminer_command(ip, "{\"command\":\"summary\"}");
                    devs_recvStr = send_cgminer_command(ip, "{\"command\":\"devs\"}");
                    // "Error" from any command means the socket connect, send or receive failed.
                    // If system info returned a kernel version, the HTTP side answered. In that
                    // case MAC, type, build date from the filesystem version and position are
                    // still recorded, and the status is reset from Failed to Lost.
                    if (pool_recvStr.Equals("Error") ||
                        summary_recvStr.Equals("Error") ||
                        status_recvStr.Equals("Error") ||
                        devs_recvStr.Equals("Error"))
                    {
                        miner.Status = Const.Miner_Status_Failed;
                        retMiner = miner;
                        if (system_info != null && system_info.system_kernel_version != null)
                        {
                            miner.Mac = system_info.macaddr;
                            miner.Type = system_info.minertype;
                            miner.Status = Const.Miner_Status_Lost;
                            // The filesystem version text is parsed as a build timestamp, the same
                            // way as CompileTime below. The result is either eight-digit yyyyMMdd
                            // text or Const.Miner_Version_Unknown.
                            miner.Version = check_version(system_info.system_filesystem_version, "CST");
                            miner.Position = StuIPReport.getInstance.GetPositionFromMac(miner.Mac);
                        }

                        return retMiner;
                    }

                    
                    // Second stop check, after the slow socket phase. A stop request here returns
                    // the record with only the HTTP-derived fields updated.
                    if (isStop)
                    {
                        retMiner = miner;
                        return retMiner;
                    }
                    // An empty reply, meaning the connection closed with no data, is turned into
                    // an exception. The catch converts it to Failed and logs the message "recvStr
                    // is null".
                    if (pool_recvStr.Equals("") ||
                       summary_recvStr.Equals("") ||
                       status_recvStr.Equals("") ||
                       devs_recvStr.Equals(""))
                        throw new Exception("recvStr is null");




                    // Inserts a comma just after the second closing brace of the stats reply,
                    // before it is parsed. Trace: if the first "}" is at 10 and the second at 25,
                    // the comma goes in at 26. With only one brace, the second IndexOf returns -1,
                    // so index becomes 0 and the comma lands at the start, which makes the parse
                    // below throw.
                    var index = status_recvStr.IndexOf("}") + 1;
                    index = status_recvStr.IndexOf("}", index) + 1;
                    status_recvStr = status_recvStr.Insert(index, ",");


                    // A parse failure here throws into the catch. A malformed stats reply
                    // therefore makes the whole poll Failed, even though the fields below are read
                    // by regex.
                    JObject joVer = JsonConvert.DeserializeObject<JObject>(status_recvStr);

                    // These patterns run on the comma-inserted text. Each captures lazily up to
                    // the next quote or comma, and a missing key yields an empty group rather than
                    // an exception.
                    Match typeMatch = new Regex("\"Type\":\"(.*?)\"").Match(status_recvStr);
                    Match minerVersionMatch = new Regex("\"CompileTime\":\"(.*?)\"").Match(status_recvStr);
                    Match Elapsed = new Regex("\"Elapsed\":(.*?),").Match(status_recvStr);


                    // The devs reply is parsed as JSON because the per-board blocks below index
                    // into its DEVS array by position.
                    JObject job = JsonConvert.DeserializeObject<JObject>(devs_recvStr);
                    #region Hashrate
                    // Summary values are captured as raw text up to the next comma. Numbers arrive
                    // bare, while quoted strings keep their quotes until Replace("\"", "") strips
                    // them further down.
                    Match hashrate5S_Match = new Regex("\"MHS 15m\":(.*?),").Match(summary_recvStr);
                    Match hashrateAvg_Match = new Regex("\"MHS av\":(.*?),").Match(summary_recvStr);
                    Match coinType_Match = new Regex("\"Miner type\":(.*?),").Match(summary_recvStr);
                    Match hw_match = new Regex("\"Device Hardware%\":(.*?),").Match(summary_recvStr);
                    string build_time = minerVersionMatch.Groups[1].ToString();
                    string dateStr = string.Empty;

                    // The compile time is trimmed on both ends and converted to yyyyMMdd text by
                    // check_version. An unrecognised time zone or a parse error gives
                    // Const.Miner_Version_Unknown.
                    dateStr = check_version(build_time.TrimStart().TrimEnd(), dateStr);

                    #endregion

                    #region macaddress
                   // ARP gives the MAC as seen on the local segment. If that is empty or all
                   // zeros, which getRemoteMac produces when ARP finds nothing, the
                   // device-reported macaddr is used, then its stu_hwid, then Const.Miner_Unknown.
                   string mac = getRemoteMac(ip);
                    if (mac.Equals("") || mac.Trim(' ').Length <= 0 || mac.TrimStart(' ').TrimEnd(' ').Equals("00:00:00:00:00:00"))
                     mac = system_info.macaddr;

                    if (mac.Equals(""))
                        mac = system_info.stu_hwid;
                    if (!mac.Equals(""))
                        miner.Mac = mac;
                    else
                        miner.Mac = Const.Miner_Unknown;
                    #endregion
                    if (!dateStr.Equals(""))
                        miner.Version = dateStr;
                    else
                        miner.Version = Const.Miner_Unknown;
                    #region pool
                    // Same pool patterns as cgminer_api_stats_miner_worker. Pools 0–2 map to
                    // Pool1–Pool3 and Worker1–Worker3 further down.
                    Match pool0 = new Regex("\"POOL\":0,\"URL\":\"(.*?)\",.*?\"User\":\"(.*?)\"").Match(pool_recvStr);
                    Match pool1 = new Regex("\"POOL\":1,\"URL\":\"(.*?)\",.*?\"User\":\"(.*?)\"").Match(pool_recvStr);
                    Match pool2 = new Regex("\"POOL\":2,\"URL\":\"(.*?)\",.*?\"User\":\"(.*?)\"").Match(pool_recvStr);
                    #endregion

                    #region type
                    // Type must start with "Stu" once leading spaces are dropped. Any other device
                    // is reported as Failed with a null Type, and none of the later fields are
                    // filled.
                    miner.Type = typeMatch.Groups[1].ToString();
                    if (miner.Type == null || miner.Type.Equals(""))
                        miner.Type = Const.Miner_Type_Unknown;
                    if (!miner.Type.TrimStart(' ').StartsWith("Stu"))
                    {
                        miner.Type = null;
                        miner.Status = Const.Miner_Status_Failed;
                        retMiner = miner;
                        return retMiner;
                    }
                    // Unit comes from Command.type_rule for types listed there and defaults to "H"
                    // otherwise.
                    if (!Command.type_rule.ContainsKey(miner.Type))
                        miner.Unit = "H";
                    else
                        miner.Unit = Command.type_rule[miner.Type].Unit;
                    #endregion
                    // The position lookup keys on the MAC chosen above, so the result depends on
                    // the ARP, macaddr and stu_hwid fallback order.
                    miner.Position = StuIPReport.getInstance.GetPositionFromMac(miner.Mac);

                    #region devs
                    #region new
                    // asc is both the array index and the expected ASC value, and it advances only
                    // when an entry matches. Entries must therefore be in ascending ASC order, but
                    // a missing board is tolerated. Trace: with ASC "0" then "2", the first block
                    // takes index 0 and asc becomes 1. Index 1 holds "2", so the second block is
                    // skipped and the third fills Freq3/Temp3. TempNum ends as "3" even though
                    // only two boards were read.
                    int asc = 0;
                    string unit = "";
                    // If DEVS is missing, the cast gives null and reading Count throws into the
                    // catch, so the poll is Failed.
                    int devs_count = ((JContainer)job["DEVS"]).Count;
                    if ((asc < devs_count) && job["DEVS"][asc]["ASC"].ToString().Equals("0"))
                    {
                        // An empty MHS text gets Const.Miner_Unknown, while any other non-numeric
                        // text makes Convert.ToDecimal throw into the catch. The display text
                        // joins the scaled value, the unit prefix from CalcUnit and "H/s".
                        miner.Hashrate5S_A = job["DEVS"][asc]["MHS 15m"].ToString();
                        if (miner.Hashrate5S_A.Equals(""))
                            miner.Hashrate5S_A_Unit = Const.Miner_Unknown;
                        else
                        {
                            decimal calc_value = ValueCheckHelper.CalcUnit(Convert.ToDecimal(miner.Hashrate5S_A), out unit);
                            miner.Hashrate5S_A_Unit = calc_value + unit + "H/s";
                        }
                        miner.Freq = job["DEVS"][asc]["Frequency"].ToString();
                        miner.TempNum = "1";
                        miner.Temp = job["DEVS"][asc]["Temperature"].ToString();
                        asc++;
                    }
                    if ((asc < devs_count) && job["DEVS"][asc]["ASC"].ToString().Equals("1"))
                    {
                        miner.Hashrate5S_B = job["DEVS"][asc]["MHS 15m"].ToString();
                        if (miner.Hashrate5S_B.Equals(""))
                            miner.Hashrate5S_B_Unit = Const.Miner_Unknown;
                        else
                        {
                            decimal calc_value = ValueCheckHelper.CalcUnit(Convert.ToDecimal(miner.Hashrate5S_B), out unit);
                            miner.Hashrate5S_B_Unit = calc_value + unit + "H/s";
                        }
                        miner.Freq2 = job["DEVS"][asc]["Frequency"].ToString();
                        miner.TempNum = "2";
                        miner.Temp2 = job["DEVS"][asc]["Temperature"].ToString();
                        asc++;
                    }
                    if ((asc < devs_count) && job["DEVS"][asc]["ASC"].ToString().Equals("2"))
                    {
                        miner.Hashrate5S_C = job["DEVS"][asc]["MHS 15m"].ToString();
                        if (miner.Hashrate5S_C.Equals(""))
                            miner.Hashrate5S_C_Unit = Const.Miner_Unknown;
                        else
                        {
                            decimal calc_value = ValueCheckHelper.CalcUnit(Convert.ToDecimal(miner.Hashrate5S_C), out unit);
                            miner.Hashrate5S_C_Unit = calc_value + unit + "H/s";
                        }

                        miner.Freq3 = job["DEVS"][asc]["Frequency"].ToString();
                        miner.TempNum = "3";
                        miner.Temp3 = job["DEVS"][asc]["Temperature"].ToString();
                    }
                    #endregion
                    #endregion
                    // Hashrate5S is read from the summary's "MHS 15m" field, and HashrateAvg from
                    // "MHS av". Each keeps the raw number and adds a scaled display string, or
                    // Unknown when empty.
                    miner.Hashrate5S = hashrate5S_Match.Groups[1].ToString().Replace("\"", "");
                    if (!miner.Hashrate5S.Equals(""))
                    {
                        decimal calc_value = ValueCheckHelper.CalcUnit(Convert.ToDecimal(miner.Hashrate5S), out unit);
                        miner.Hashrate5SUnit = calc_value + unit + "H/s";
                    }
                    else
                        miner.Hashrate5SUnit = Const.Miner_Unknown;

                    miner.HashrateAvg = hashrateAvg_Match.Groups[1].ToString().Replace("\"", "");
                    if (!miner.HashrateAvg.Equals(""))
                    {
                        decimal calc_value = ValueCheckHelper.CalcUnit(Convert.ToDecimal(miner.HashrateAvg), out unit);
                        miner.HashrateAvgUnit = calc_value + unit + "H/s";
                    }
                    else
                        miner.HashrateAvgUnit = Const.Miner_Unknown;

                    miner.MinerCoinType = coinType_Match.Groups[1].ToString().Replace("\"", "");
                    if (miner.MinerCoinType.Equals(""))
                        miner.MinerCoinType = Const.Miner_Unknown;

                    // Fan count and the first two fan speeds come from the summary. A missing
                    // field becomes Const.Miner_Unknown rather than an empty string.
                    Match fan_Num = new Regex("\"Fan Num\":(.*?),").Match(summary_recvStr);
                    Match fanSpeed_Match = new Regex("\"Fan1\":(.*?),").Match(summary_recvStr);
                    Match fanSpeed2_Match = new Regex("\"Fan2\":(.*?),").Match(summary_recvStr);
                    if (!fan_Num.Groups[1].ToString().Equals(""))
                        miner.FanNum = fan_Num.Groups[1].ToString().Replace("\"", "");
                    else
                        miner.FanNum = Const.Miner_Unknown;

                    if (!fanSpeed_Match.Groups[1].ToString().Equals(""))
                        miner.FanSpeed = fanSpeed_Match.Groups[1].ToString().Replace("\"", "");
                    else
                        miner.FanSpeed = Const.Miner_Unknown;

                    if (!fanSpeed2_Match.Groups[1].ToString().Equals(""))
                        miner.FanSpeed2 = fanSpeed2_Match.Groups[1].ToString().Replace("\"", "");
                    else
                        miner.FanSpeed2 = Const.Miner_Unknown;

                    #region HW
                    // HW keeps the matched text as is, without the quote stripping applied to the
                    // fan and hashrate fields.
                    if (!hw_match.Groups[1].ToString().Equals(""))
                        miner.HW = hw_match.Groups[1].ToString();
                    else
                        miner.HW = Const.Miner_Unknown;
                    #endregion
                    #region Elapsed
                    // Elapsed holds seconds of uptime; elapsed_to_time renders it as text and
                    // Elapsed_Second keeps the number. A missing or non-integer value makes
                    // Convert.ToInt32 throw, which sends the poll to the catch as Failed.
                    if (!elapsed_to_time(Elapsed.Groups[1].ToString()).Equals(""))
                    {
                        miner.Elapsed = elapsed_to_time(Elapsed.Groups[1].ToString());
                        miner.Elapsed_Second = Convert.ToInt32(Elapsed.Groups[1].ToString());
                    }
                    else
                    {
                        miner.Elapsed = Const.Miner_Unknown;
                        miner.Elapsed_Second = 0;
                    }
                    #endregion
                    if (!pool0.Groups[1].ToString().Equals(""))
                        miner.Pool1 = pool0.Groups[1].ToString();
                    else
                        miner.Pool1 = Const.Miner_Unknown;
                    if (!pool0.Groups[2].ToString().Equals(""))
                        miner.Worker1 = pool0.Groups[2].ToString();
                    else
                        miner.Worker1 = Const.Miner_Unknown;

                    if (!pool1.Groups[1].ToString().Equals(""))
                        miner.Pool2 = pool1.Groups[1].ToString();
                    else
                        miner.Pool2 = Const.Miner_Unknown;
                    if (!pool1.Groups[2].ToString().Equals(""))
                        miner.Worker2 = pool1.Groups[2].ToString();
                    else
                        miner.Worker2 = Const.Miner_Unknown;

                    if (!pool2.Groups[1].ToString().Equals(""))
                        miner.Pool3 = pool2.Groups[1].ToString();
                    else
                        miner.Pool3 = Const.Miner_Unknown;
                    if (!pool2.Groups[2].ToString().Equals(""))
                        miner.Worker3 = pool2.Groups[2].ToString();
                    else
                        miner.Worker3 = Const.Miner_Unknown;
                    // Status is set last, so only a run that gets here without an exception ends
                    // as Success.
                    if (!pool_recvStr.Equals(""))
                        miner.Status = Const.Miner_Status_Success;
                    else
                        miner.Status = Const.Miner_Status_Others;
                    retMiner = miner;
                    #endregion
                }
                catch (Exception ex)
                {
                    // Any exception in the HTTP or socket phase lands here. The record keeps
                    // whatever fields were set before the throw and is marked Failed, and the IP
                    // and the exception message go to the log.
                    miner.Status = Const.Miner_Status_Failed;
                    retMiner = miner;
                    Log.getInstance().write("cgminer_api_stats_miner Error : " + ip, "all");
                    Log.getInstance().write(ex.Message, "all");
                    return retMiner;
                }
            }
            else
                retMiner = miner;
            return retMiner;
        }

        /// <summary>
        /// Lighter poll for periodic monitoring. It builds a fresh MinerStatus holding only the IP,
        /// status and two summary hashrates, and does not modify the caller's object. When stop is
        /// set, that caller's object is returned instead. The 1500 ms system-info request serves
        /// only as a liveness check; its content is not parsed.
        /// </summary>
        public MinerStatus cgminer_api_stats_miner_monitor(MinerStatus miner)
        {
            MinerStatus retMiner = null;
            if (!isStop)
            {
                retMiner = new MinerStatus();
                string ip = miner.IP;
                string summary_recvStr = "";
                NetworkCredential nc = new NetworkCredential(Const.Miner_User, Const.Miner_Password);
                retMiner.IP = ip;
                try
                {
                    string httpRecvS = NetworkHelper.GetHttpUrl_Time("http://" + ip + "/cgi-bin/get_system_info.cgi", nc, 1500);
                    // An empty or "timeout" reply means Lost. After that, a single summary socket
                    // command decides between Failed and Success.
                    if (httpRecvS.Length <= 0 || httpRecvS.Equals("timeout"))
                    {
                        retMiner.Status = Const.Miner_Status_Lost;
                        return retMiner;
                    }
                    summary_recvStr = send_cgminer_command(ip, "{\"command\":\"summary\"}");
                    if (summary_recvStr.Equals("") || summary_recvStr.Equals("Error"))
                    {
                        retMiner.Status = Const.Miner_Status_Failed;
                        return retMiner;
                    }
                    // Same regex extraction and CalcUnit formatting as the full poll. A
                    // non-numeric value makes Convert.ToDecimal throw, and the catch reports the
                    // device as Failed.
                    Match hashrate5S_Match = new Regex("\"MHS 15m\":(.*?),").Match(summary_recvStr);
                    Match hashrateAvg_Match = new Regex("\"MHS av\":(.*?),").Match(summary_recvStr);
                    string unit = "";
                    retMiner.Hashrate5S = hashrate5S_Match.Groups[1].ToString().Replace("\"", "");
                    if (!retMiner.Hashrate5S.Equals(""))
                    {
                        decimal calc_value = ValueCheckHelper.CalcUnit(Convert.ToDecimal(retMiner.Hashrate5S), out unit);
                        retMiner.Hashrate5SUnit = calc_value + unit + "H/s";
                    }
                    else
                        retMiner.Hashrate5SUnit = Const.Miner_Unknown;
                    retMiner.HashrateAvg = hashrateAvg_Match.Groups[1].ToString().Replace("\"", "");
                    if (!retMiner.HashrateAvg.Equals(""))
                    {
                        decimal calc_value = ValueCheckHelper.CalcUnit(Convert.ToDecimal(retMiner.HashrateAvg), out unit);
                        retMiner.HashrateAvgUnit = calc_value + unit + "H/s";
                    }
                    retMiner.Status = Const.Miner_Status_Success;

                }
                catch (Exception ex)
                {
                    retMiner.Status = Const.Miner_Status_Failed;
                    Log.getInstance().write("cgminer_api_stats_miner_monitor Error : " + ip, "all");
                    Log.getInstance().write(ex.Message,"all");
                    return retMiner;
                }
            }
            else
                retMiner = miner;
            return retMiner;
        }

        /// <summary>
        /// Static poll that sets only Version, Type, Position and Status. It queries just pools and
        /// stats, with no HTTP request and no stop check. Position relies on miner.Mac already
        /// being set by the caller, because this method does not resolve it.
        /// </summary>
        public static MinerStatus cgminer_api_stats_miner_upgrade_search(ref MinerStatus miner)
        {
            string pool_recvStr = "";
            string status_recvStr = "";
            string ip = miner.IP;
            try
            {
                #region miner
                pool_recvStr = send_cgminer_command(ip, "{\"command\":\"pools\"}");
                status_recvStr = send_cgminer_command(ip, "{\"command\":\"stats\"}");
                if (pool_recvStr.Equals("Error") ||
                    status_recvStr.Equals("Error"))
                {
                    miner.Status = Const.Miner_Status_Failed;
                    return miner;
                }
                if (pool_recvStr.Equals("") ||
                   status_recvStr.Equals(""))
                    throw new Exception("recvStr is null");




                // Same comma insertion as in cgminer_api_stats_miner. Here the text is never
                // parsed as JSON, so the change only affects the regex input.
                var index = status_recvStr.IndexOf("}") + 1;
                index = status_recvStr.IndexOf("}", index) + 1;
                status_recvStr = status_recvStr.Insert(index, ",");
                Match typeMatch = new Regex("\"Type\":\"(.*?)\"").Match(status_recvStr);
                Match minerVersionMatch = new Regex("\"CompileTime\":\"(.*?)\"").Match(status_recvStr);

                #region version
                string build_time = minerVersionMatch.Groups[1].ToString();
                string dateStr = string.Empty;
                // static_check_version repeats check_version's conversion so that it can be called
                // from this static method.
                dateStr = static_check_version(build_time.TrimStart().TrimEnd(), dateStr);
                if (!dateStr.Equals(""))
                    miner.Version = dateStr;
                else
                    miner.Version = Const.Miner_Unknown;
                #endregion

                #region type
                miner.Type = typeMatch.Groups[1].ToString();
                if (miner.Type == null || miner.Type.Equals(""))
                    miner.Type = Const.Miner_Type_Unknown;
                // A device whose type does not start with "Stu" is rejected with a null Type and
                // Failed, as in the full poll.
                if (!miner.Type.TrimStart(' ').StartsWith("Stu"))
                {
                    miner.Type = null;
                    miner.Status = Const.Miner_Status_Failed;
                    return miner;
                }
                #endregion
                miner.Position = StuIPReport.getInstance.GetPositionFromMac(miner.Mac);

                if (!pool_recvStr.Equals(""))
                    miner.Status = Const.Miner_Status_Success;
                else
                    miner.Status = Const.Miner_Status_Others;
                #endregion
            }
            catch (Exception ex)
            {
                miner.Status = Const.Miner_Status_Failed;
                Log.getInstance().write("cgminer_api_stats_miner_upgrade_search Error : " + ip, "all");
                Log.getInstance().write(ex.Message, "all");
                return miner;
            }
            return miner;
        }

        /// <summary>
        /// Reads minertype from the system-info endpoint and picks a parameter builder from it. It
        /// writes the coin choice into conf, modifying the caller's JObject. The builder's output
        /// is then posted to set_miner_conf.cgi with a 20 s timeout, and the raw reply becomes
        /// miner.Status. If any step throws, including the system-info call, the exception is only
        /// logged and Status keeps its previous value.
        /// </summary>
        public static MinerStatus cgminer_api_config_miner(ref MinerStatus miner, JObject conf, string coinType)
        {
            string user = Const.Miner_User;
            string pwd = Const.Miner_Password;
            string httpRecvS = "";
            try
            {
                string type = get_miner_info(info_enum.sys_info, miner.IP, user, pwd)["minertype"].ToString();
                miner_type Inst = null;
                // Any minertype containing "H8" uses the belbevikMinerH8 builder, with the
                // lower-cased coin name under _stu_coin. Every other type uses belbevikMinerU1000,
                // with enable-hc true only for coin "hc" in any letter case.
                if (type.Contains("H8"))
                {
                    Inst = new belbevikMinerH8(type, user, pwd);
                    conf["_stu_coin"] = coinType.ToLower();

                }
                else
                {
                    Inst = new belbevikMinerU1000(type, user, pwd);
                    conf["enable-hc"] = coinType.ToLower().Equals("hc") ? true : false;
                }

                // Expect100Continue is a process-wide ServicePointManager setting, so turning it
                // off here also applies to every later HTTP request in the application. With it
                // off, request bodies go out without waiting for a 100 Continue reply.
                ServicePointManager.Expect100Continue = false;
                NetworkCredential nc = new NetworkCredential(user, pwd);
                httpRecvS = HttpRequestHelper.postJson("http://" + miner.IP + "/cgi-bin/set_miner_conf.cgi", Inst.set_parm(conf), 20 * 1000, nc);

                miner.Status = httpRecvS;
            }
            catch (Exception ex)
            {
                Log.getInstance().write(ex.ToString(), "all");
            }
            return miner;
        }

        /// <summary>
        /// The system-info request runs first, so if the device cannot answer it, the exception
        /// skips the reboot request entirely. The reboot call has a 200 ms timeout, and the method
        /// returns its raw reply, or "" when any step throws.
        /// </summary>
        public static string cgminer_api_reboot_miner(ref MinerStatus miner)
        {
            #region private data
            string ip = miner.IP;
            string user = Const.Miner_User;
            string pwd = Const.Miner_Password;
            string szFromData = "";
            #endregion

            try
            {
                string type = get_miner_info(info_enum.sys_info, ip, user, pwd)["minertype"].ToString();

                ServicePointManager.Expect100Continue = false;
                NetworkCredential nc = new NetworkCredential(user, pwd);
                szFromData = HttpRequestHelper.getJson("http://" + ip + "/cgi-bin/reboot.cgi", 200, nc);
            }
            catch (Exception ex)
            {
                Log.getInstance().write(ex.ToString(), "all");

            }
            return szFromData;
        }

        /// <summary>
        /// With isopen true, the form field _stu_led=1 is posted url-encoded; with false, a plain
        /// GET goes to the same endpoint. A reply of "SUCCESS", or one starting with "ok", means
        /// Success and anything else Failed. If the request throws, Status is left as it was and
        /// only the log records the error.
        /// </summary>
        public static MinerStatus cgminer_api_indicator_miner(ref MinerStatus miner, bool isopen = false)
        {
            MinerStatus retMiner;
            string ip = miner.IP;
            string user = Const.Miner_User;
            string pwd = Const.Miner_Password;
            string szFromData = "";
            try
            {
                NetworkCredential nc = new NetworkCredential(user, pwd);
                if (isopen)
                    szFromData = HttpRequestHelper.postJson("http://" + ip + "/cgi-bin/ctl_led.cgi", new Dictionary<string, string> { { "_stu_led", "1" } }, 1500, nc, true, "application/x-www-form-urlencoded");
                else
                    szFromData = HttpRequestHelper.getJson("http://" + ip + "/cgi-bin/ctl_led.cgi", 1500, nc);
                if (szFromData.Equals("SUCCESS") || szFromData.StartsWith("ok"))
                    miner.Status = Const.Miner_Status_Success;
                else
                    miner.Status = Const.Miner_Status_Failed;
            }
            catch (Exception ex)
            {
                Log.getInstance().write(ex.ToString(), "all");
            }
            retMiner = miner;
            return retMiner;
        }

        /// <summary>
        /// Calls reset_conf.cgi with a 200 ms timeout and returns the raw reply, or "" if the
        /// request throws.
        /// </summary>
        public static string cgminer_api_reset_miner(ref MinerStatus miner)
        {
            #region private data
            string ip = miner.IP;
            string user = Const.Miner_User;
            string pwd = Const.Miner_Password;
            string szFromData = "";

            #endregion

            try
            {
                ServicePointManager.Expect100Continue = false;
                NetworkCredential nc = new NetworkCredential(user, pwd);
                szFromData = HttpRequestHelper.getJson("http://" + ip + "/cgi-bin/reset_conf.cgi", 200, nc);
            }
            catch (Exception ex)
            {
                Log.getInstance().write(ex.ToString(), "all");

            }
            return szFromData;
        }

        /// <summary>
        /// Posts the static addressing values built by get_network_parm from the record's Aim
        /// properties, and stores whatever postJsonNoResponse returns in Status. On an exception,
        /// Status stays unchanged and a log line carries the IP and message.
        /// </summary>
        public static MinerIP cgminer_api_set_network(ref MinerIP minerIP)
        {
            #region private data
            string user = Const.Miner_User;
            string pwd = Const.Miner_Password;
            string szFromData = "";

            #endregion
            try
            {
                ServicePointManager.Expect100Continue = false;
                NetworkCredential nc = new NetworkCredential(user, pwd);
                szFromData = HttpRequestHelper.postJsonNoResponse("http://" + minerIP.IP + "/cgi-bin/set_network_conf.cgi", get_network_parm(minerIP), Const.Network_OutTime, nc);

                minerIP.Status = szFromData;

            }
            catch (Exception ex)
            {
                Log.getInstance().write(string.Format("StuMonitorLog {0} set network failed,"
                     + ex.Message, minerIP.IP), "all");
            }
            return minerIP;
        }

        /// <summary>
        /// Posts the same six network fields as a static setup, but with nettype DHCP and empty
        /// address, mask, gateway and DNS values. Returns the reply, or "" on failure.
        /// </summary>
        public static string cgminer_api_reset_dhcp(string minerip)
        {
            #region private data
            string user = Const.Miner_User;
            string pwd = Const.Miner_Password;
            string retStr = "";
            #endregion
            try
            {
                ServicePointManager.Expect100Continue = false;
                NetworkCredential nc = new NetworkCredential(user, pwd);

                retStr = HttpRequestHelper.postJsonNoResponse("http://" + minerip + "/cgi-bin/set_network_conf.cgi",
                    new
                    Dictionary<string, string>{
                        {"_stu_conf_nettype","DHCP"},
                        {"_stu_conf_hostname","stuMiner"},
                        {"_stu_conf_ipaddress","" },
                        {"_stu_conf_netmask","" },
                        {"_stu_conf_gateway","" },
                        {"_stu_conf_dnsservers","" }


                    }, Const.Network_OutTime, nc);


            }
            catch (Exception ex)
            {
                Log.getInstance().write(string.Format("StuMonitorLog {0} set network dhcp failed,"
                    + ex.Message, minerip), "all");
            }
            return retStr;

        }


        /// <summary>
        /// Both passwords are URL-escaped, with null becoming empty, and sent as query parameters;
        /// new_pw_ctrl repeats the new one. The request authenticates with currentPwd, not
        /// Const.Miner_Password. A reply of "SUCCESS" in any letter case saves "user:newPwd" to the
        /// linkAccount app setting and to Const.Miner_Password, so later requests in this process
        /// use the new password. Returns "ip|reply", with an empty reply on failure.
        /// </summary>
        public static string cgminer_api_set_password(string ip, string currentPwd, string newPwd)
        {
            string szFromData = "";
            string currentPwdArg = Uri.EscapeDataString(currentPwd ?? string.Empty);
            string newPwdArg = Uri.EscapeDataString(newPwd ?? string.Empty);
            string getcmd = "http://" + ip + "/cgi-bin/passwd.cgi?current_pw=" + currentPwdArg + "&new_pw=" + newPwdArg + "&new_pw_ctrl=" + newPwdArg;
            try
            {
                ServicePointManager.Expect100Continue = false;
                NetworkCredential nc = new NetworkCredential(Const.Miner_User, currentPwd);
                szFromData = HttpRequestHelper.getJson(getcmd, 2000, nc);
                if (szFromData.ToUpper().Equals("SUCCESS"))
                {
                    AppConfigHelper.UpdateAppSettings("linkAccount", Const.Miner_User + ":" + newPwd);
                    Const.Miner_Password = newPwd;
                }
            }
            catch (Exception ex)
            {
                Log.getInstance().write(ex.ToString(), "all");
            }
            return ip + "|" + szFromData;
        }

        /// <summary>
        /// The firmware file is opened from the firmware folder under the application start-up path
        /// before the try block, so a missing file throws to the caller rather than being logged.
        /// After an upload reply of "SUCCESS", reset_conf.cgi is called when is_config_save is
        /// false and reboot.cgi when true. The upload reply becomes miner.Status, and an exception
        /// leaves Status unchanged.
        /// </summary>
        public static MinerStatus cgminer_api_upgrade_miner(ref MinerStatus miner, string filename, bool is_config_save)
        {
            string ip = miner.IP;
            string user = Const.Miner_User;
            string pwd = Const.Miner_Password;
            string retStr = string.Empty;
            string upload_path = string.Empty;
            string file = System.Windows.Forms.Application.StartupPath + "\\firmware\\";
            string filePath = file + filename;
            List<FormItemModel> listItem = new List<FormItemModel>(){
                         new FormItemModel{  Key = "firmware",
                                                Value = "",
                                                FileName = filename,
                                                FileContent = System.IO.File.OpenRead(filePath)
                                            }
                         };

            try
            {

                ServicePointManager.Expect100Continue = false;
                NetworkCredential nc = new NetworkCredential(user, pwd);
                upload_path = "http://" + ip + "/cgi-bin/upgrade_new.cgi";
                // upgrade_firmware receives the one-item form, with the file stream under the key
                // "firmware", and Const.Upgrade_OutTime as its timeout.
                retStr = HttpRequestHelper.upgrade_firmware(upload_path, nc, listItem, Const.Upgrade_OutTime);
                if (retStr.Equals("SUCCESS"))
                {
                    if (!is_config_save)
                        HttpRequestHelper.getJson("http://" + ip + "/cgi-bin/reset_conf.cgi", 2000, nc);
                    else
                        HttpRequestHelper.getJson("http://" + ip + "/cgi-bin/reboot.cgi", 2000, nc);
                }
                miner.Status = retStr;
            }
            catch (Exception ex)
            {

                Log.getInstance().write(string.Format("StuMonitorLog {0} upgrade failed,"
                    + ex.Message, miner.IP), "all");

            }
            return miner;
        }

        /// <summary>
        /// Same flow as cgminer_api_upgrade_miner, except that the upload goes to
        /// upgrade_power.cgi.
        /// </summary>
        public static MinerStatus cgminer_api_upgrade_miner_power(ref MinerStatus miner, string filename, bool is_config_save)
        {
            string ip = miner.IP;
            string user = Const.Miner_User;
            string pwd = Const.Miner_Password;
            string retStr = string.Empty;
            string upload_path = string.Empty;
            string file = System.Windows.Forms.Application.StartupPath + "\\firmware\\";
            string filePath = file + filename;
            List<FormItemModel> listItem = new List<FormItemModel>(){
                         new FormItemModel{  Key = "firmware",
                                                Value = "",
                                                FileName = filename,
                                                FileContent = System.IO.File.OpenRead(filePath)
                                            }
                         };

            try
            {

                ServicePointManager.Expect100Continue = false;
                NetworkCredential nc = new NetworkCredential(user, pwd);
                upload_path = "http://" + ip + "/cgi-bin/upgrade_power.cgi";
                retStr = HttpRequestHelper.upgrade_firmware(upload_path, nc, listItem, Const.Upgrade_OutTime);
                if (retStr.Equals("SUCCESS"))
                {
                    if (!is_config_save)
                        HttpRequestHelper.getJson("http://" + ip + "/cgi-bin/reset_conf.cgi", 2000, nc);
                    else
                        HttpRequestHelper.getJson("http://" + ip + "/cgi-bin/reboot.cgi", 2000, nc);
                }
                miner.Status = retStr;
            }
            catch (Exception ex)
            {

                Log.getInstance().write(string.Format("StuMonitorLog {0} upgrade failed,"
                    + ex.Message, miner.IP), "all");

            }
            return miner;
        }

        /// <summary>
        /// Returns err_code from get_power.cgi. Returns -1 when the request or the JSON parse
        /// throws, or when the reply deserializes to null, as an empty body does.
        /// </summary>
        public static int cgminer_api_get_miner_power_errorcode(string ip)
        {
            string power_info_link = "http://" + ip + "/cgi-bin/get_power.cgi";
            NetworkCredential nc = new NetworkCredential(Const.Miner_User, Const.Miner_Password);
            try
            {
                string httpRecvS = NetworkHelper.GetHttpUrl_Time(power_info_link, nc, 1500);

                Power power = JsonConvert.DeserializeObject<Power>(httpRecvS);
                if (power != null)
                    return power.err_code;
            }
            catch (Exception ex)
            {
                Log.getInstance().write("cgminer_api_get_miner_power_errorcode Error : " + ip, "all");
                Log.getInstance().write(ex.Message, "all");

            }
            return -1;
        }

        /// <summary>
        /// IP and Success are set only when the reply contains a dev0 section; otherwise the object
        /// keeps the Status it was deserialized with. Position is looked up from the reported mac.
        /// On an exception the result is a Failed EepromInfo, reusing the deserialized object if
        /// one had been produced.
        /// </summary>
        public static EepromInfo cgminer_api_get_eeprominfo(string ip)
        {
            EepromInfo retEprom = null;
            NetworkCredential nc = new NetworkCredential(Const.Miner_User, Const.Miner_Password);

            try
            {
                #region v1
                string getcmd = "http://" + ip + "/cgi-bin/get_eeprom.cgi";
                string httpRecvS = NetworkHelper.GetHttpUrl_Time(getcmd, nc, 1500);
                retEprom = JsonConvert.DeserializeObject<EepromInfo>(httpRecvS);
                if (retEprom != null && retEprom.dev0 != null)
                {
                    retEprom.IP = ip;
                    retEprom.Status = Const.Miner_Status_Success;
                }
                retEprom.Position = StuIPReport.getInstance.GetPositionFromMac(retEprom.mac);
                #endregion

            }
            catch (Exception ex)
            {
                if (retEprom == null)
                    retEprom = new EepromInfo();
                retEprom.Status = Const.Miner_Status_Failed;
                Log.getInstance().write("cgminer_api_get_eeprominfo Error : " + ip, "all");
                Log.getInstance().write(ex.Message, "all");

            }
            return retEprom;
        }

        /// <summary>
        /// Queries the system-info endpoint, honouring the searchTimeout setting, and fills IP, mac
        /// and Position; Position here holds the MAC itself, not a lookup. A timeout or empty reply
        /// returns an EepromInfo whose nested miner record is Lost. A {"success":false reply leaves
        /// the result null, and an exception gives a Failed EepromInfo.
        /// </summary>
        public static EepromInfo cgminer_api_get_eeprominfo_testing(string ip)
        {
            EepromInfo retEprom = null;
            NetworkCredential nc = new NetworkCredential(Const.Miner_User, Const.Miner_Password);
            int searchTimeout = 1000;
            try
            {
                int.TryParse(System.Configuration.ConfigurationManager.AppSettings["searchTimeout"], out searchTimeout);
                string httpRecvS = NetworkHelper.GetHttpUrl_Time("http://" + ip + "/cgi-bin/get_system_info.cgi", nc, searchTimeout);
                if (httpRecvS.Equals("timeout") || (httpRecvS.Equals("") && httpRecvS.Length <= 0))
                {
                    retEprom = new EepromInfo { miner = new MinerStatus() };
                    retEprom.miner.Status = Const.Miner_Status_Lost;
                    return retEprom;
                }
                MinerSystemInfo system_info = new MinerSystemInfo();
                if (!httpRecvS.StartsWith("{\"success\":false"))
                {
                    retEprom = new EepromInfo();
                    system_info = Newtonsoft.Json.JsonConvert.DeserializeObject<MinerSystemInfo>(httpRecvS);
                    retEprom.IP = system_info.ipaddress;
                    retEprom.Position = system_info.macaddr;
                    retEprom.mac = system_info.macaddr;

                }
            }
            catch (Exception ex)
            {
                if (retEprom == null)
                    retEprom = new EepromInfo();
                retEprom.Status = Const.Miner_Status_Failed;
                Log.getInstance().write("cgminer_api_get_eeprominfo_testing Error : " + ip, "all");
                Log.getInstance().write(ex.Message, "all");
            }
            return retEprom;
        }
        /// <summary>
        /// Returns the raw get_olde2p.cgi reply, or "" when the request throws.
        /// </summary>
        public static string cgminer_api_get_eeprom_old2p(string ip)
        {
            string retData = "";
            NetworkCredential nc = new NetworkCredential(Const.Miner_User, Const.Miner_Password);

            try
            {
                string getcmd = "http://" + ip + "/cgi-bin/get_olde2p.cgi";
                string httpRecvS = NetworkHelper.GetHttpUrl_Time(getcmd, nc, 1500);
                retData = httpRecvS;

            }
            catch (Exception ex)
            {
                Log.getInstance().write("cgminer_api_get_eeprom_old2p Error : " + ip, "all");
                Log.getInstance().write(ex.Message, "all");

            }
            return retData;
        }
        /// <summary>
        /// Sends the eleven EEPROM fields as a url-encoded form with a 10 s timeout and returns the
        /// raw reply. On an exception it returns Const.Miner_Status_Failed in place of a reply.
        /// </summary>
        public static string cgminer_api_set_eeprominfo(string ip, EepromController_PostJson eeprom)
        {
            #region private data

            string user = Const.Miner_User;
            string pwd = Const.Miner_Password;
            string szFromData = string.Empty;
            #endregion

            ServicePointManager.Expect100Continue = false;
            NetworkCredential nc = new NetworkCredential(user, pwd);
            try
            {

                szFromData = HttpRequestHelper.postJson("http://" + ip + "/cgi-bin/set_eeprom.cgi",
                    new Dictionary<string, string>()
                        {
                            {"_stu_aging_test_time",eeprom.aging_test_time},
                            {"_stu_miner_type",eeprom.miner_type},
                            {"_stu_test_mode",eeprom.test_mode},
                            {"_stu_pmbus",eeprom.pmbus},
                            {"_stu_chip_info",eeprom.chip_info},
                            {"_stu_pcb_info",eeprom.pcb_info},
                            {"_stu_chip_num",eeprom.chip_num},
                            {"_stu_board_status",eeprom.board_status},
                            {"_stu_bin_type",eeprom.bin_type},
                            {"_stu_spi_bus",eeprom.spi_bus},
                            {"_stu_maintain",eeprom.maintain}
                        }
                    , 10000, nc,false,"application/x-www-form-urlencoded");

            }
            catch (Exception)
            {
                szFromData = Const.Miner_Status_Failed;
                Log.getInstance().write("cgminer_api_set_eeprominfo Error : " + ip, "all");

            }
            return szFromData;
        }

        /// <summary>
        /// Fetches one info_links endpoint and parses the body as a JObject. Nothing is caught
        /// here: network errors and non-JSON bodies propagate to the configure and reboot methods,
        /// which handle them in their own catch blocks.
        /// </summary>
        public static JObject get_miner_info(info_enum infos, string ip, string user, string pwd)
        {
            ServicePointManager.Expect100Continue = false;
            NetworkCredential nc = new NetworkCredential(user, pwd);
            HttpWebResponse httpResponse = HttpRequestHelper.CreateGetHttpResponse("http://" + ip + info_links[infos], null, null, null, nc);
            return JsonConvert.DeserializeObject<JObject>(HttpRequestHelper.GetResponseString(httpResponse));
        }

        /// <summary>
        /// Builds the six form fields for a static network setup. Nettype and hostname are fixed;
        /// address, mask, gateway and DNS come from the Aim properties.
        /// </summary>
        private static Dictionary<string, string> get_network_parm(MinerIP minerIP)
        {
            Dictionary<string, string> parms = new Dictionary<string, string>{
                {"_stu_conf_nettype","Static" },
                {"_stu_conf_hostname","stuMiner" },
                {"_stu_conf_ipaddress",minerIP.AimIp },
                {"_stu_conf_netmask",minerIP.AimNetmask },
                {"_stu_conf_gateway",minerIP.AimGateway},
                {"_stu_conf_dnsservers",minerIP.AimDnsServer }};
            return parms;
        }
        /// <summary>
        /// Converts a build timestamp into yyyyMMdd text. Only the CST, EST and EDT suffixes are
        /// recognised; any other text, or a parse failure, returns Const.Miner_Version_Unknown.
        /// Double spaces are collapsed first because a single-digit day may be padded with an extra
        /// space. The "d" specifier accepts one or two digits.
        /// </summary>
        private string check_version(string time, string version)
        {
            string resver = version;
            try
            {
                if (!(time.IndexOf("CST") == -1))
                {
                    // en-US culture makes the day and month abbreviations parse whatever the
                    // machine's language.
                    DateTime dt = DateTime.ParseExact(time.Replace("  ", " "), "ddd MMM d HH:mm:ss CST yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                    // "/" in a custom format stands for the current culture's date separator.
                    // Where that separator is "-", the split below falls back to '-'. If it is
                    // neither, only one part comes out and the formatted date is returned as is.
                    resver = dt.ToString("yyyy/MM/dd");
                }
                else if (!(time.IndexOf("EST") == -1))
                {
                    DateTime dt = DateTime.ParseExact(time.Replace("  ", " "), "ddd MMM d HH:mm:ss EST yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                    resver = dt.ToString("yyyy/MM/dd");
                }
                else if (!(time.IndexOf("EDT") == -1))
                {
                    DateTime dt = DateTime.ParseExact(time.Replace("  ", " "), "ddd MMM d HH:mm:ss EDT yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                    resver = dt.ToString("yyyy/MM/dd");
                }
                else
                {
                    resver = Const.Miner_Version_Unknown;
                    return resver;
                }
                string[] verstrs = resver.Split('/');
                if (verstrs != null && verstrs.Length < 2)
                    verstrs = resver.Split('-');
                if (verstrs != null && verstrs.Length > 2)
                {
                    // yyyy/MM/dd already yields two-digit month and day, so the padding only acts
                    // on shorter parts. Joining parts of 4, 2 and 2 digits gives an eight-digit
                    // string.
                    if (verstrs[2].Length == 1)
                        verstrs[2] = "0" + verstrs[2];
                    if (verstrs[1].Length == 1)
                        verstrs[1] = "0" + verstrs[1];
                    resver = verstrs[0] + verstrs[1] + verstrs[2];
                }
            }
            catch (Exception ex)
            {
                resver = Const.Miner_Version_Unknown;
                Log.getInstance().write("check_version error---:" + ex.Message,"all");
            }
            return resver;
        }
        /// <summary>
        /// Same conversion as check_version, made static so that
        /// cgminer_api_stats_miner_upgrade_search can call it without an instance.
        /// </summary>
        public static string static_check_version(string time, string version)
        {
            string resver = version;
            try
            {
                if (!(time.IndexOf("CST") == -1))
                {
                    DateTime dt = DateTime.ParseExact(time.Replace("  ", " "), "ddd MMM d HH:mm:ss CST yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                    resver = dt.ToString("yyyy/MM/dd");
                }
                else if (!(time.IndexOf("EST") == -1))
                {
                    DateTime dt = DateTime.ParseExact(time.Replace("  ", " "), "ddd MMM d HH:mm:ss EST yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                    resver = dt.ToString("yyyy/MM/dd");
                }
                else if (!(time.IndexOf("EDT") == -1))
                {
                    DateTime dt = DateTime.ParseExact(time.Replace("  ", " "), "ddd MMM d HH:mm:ss EDT yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                    resver = dt.ToString("yyyy/MM/dd");
                }
                else
                {
                    resver = Const.Miner_Version_Unknown;
                    return resver;
                }
                string[] verstrs = resver.Split('/');
                if (verstrs != null && verstrs.Length < 2)
                    verstrs = resver.Split('-');
                if (verstrs != null && verstrs.Length > 2)
                {
                    if (verstrs[2].Length == 1)
                        verstrs[2] = "0" + verstrs[2];
                    if (verstrs[1].Length == 1)
                        verstrs[1] = "0" + verstrs[1];
                    resver = verstrs[0] + verstrs[1] + verstrs[2];
                }
            }
            catch (Exception ex)
            {
                resver = Const.Miner_Version_Unknown;
                Log.getInstance().write("check_version error---:" + ex.Message, "all");
            }
            return resver;
        }




        /// <summary>
        /// Resolves an IPv4 address to its hardware address with an ARP request and formats it as
        /// six colon-separated uppercase hex pairs. SendARP's return code is ignored, so a failed
        /// lookup leaves macAddr at 0 and yields all-zero pairs. Only an exception returns "".
        /// </summary>
        public static string getRemoteMac(string ip)
        {
            string mac = "";
            try
            {
                //成功返回0
                Int32 intAddr = inet_addr(ip);
                Int64 macAddr = 0;

                Int32 len = 6;

                SendARP(intAddr, 0, ref macAddr, ref len);

                // SendARP writes the address bytes into the low end of the Int64, so on a
                // little-endian machine the first byte is the least significant. The loop reverses
                // the hex pairs to restore byte order. Trace: bytes 01 02 03 04 05 06 give the
                // value 0x060504030201 and the hex text "060504030201", which becomes
                // "01:02:03:04:05:06".
                string HexT = Convert.ToString(macAddr, 16).PadLeft(12, '0');

                mac = HexT.Substring(0, 2).ToUpper();

                for (int i = 2; i < HexT.Length; i += 2)
                {
                    mac = HexT.Substring(i, 2).ToUpper() + ":" + mac;
                }

                return mac;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Formats a seconds count as days, hours, minutes and seconds, skipping any larger unit
        /// that is zero. Trace: 90061 = 86400 + 3600 + 60 + 1 gives "1d1h1m1s", and 3605 gives
        /// "1h5s". Non-numeric input counts as 0 and gives "0s". The seconds part is always
        /// appended, so the result is never empty.
        /// </summary>
        private string elapsed_to_time(string group)
        {
            int timebase, tmp;
            string ret = string.Empty;
            if (!int.TryParse(group, out timebase))
                timebase = 0;
            if (timebase / 86400 != 0)
            {
                tmp = timebase / 86400;
                ret += tmp.ToString() + "d";
                timebase = timebase % 86400;
            }
            if (timebase / 3600 != 0)
            {
                tmp = timebase / 3600;
                ret += tmp.ToString() + "h";
                timebase = timebase % 3600;
            }
            if (timebase / 60 != 0)
            {
                tmp = timebase / 60;
                ret += tmp.ToString() + "m";
                timebase = timebase % 60;
            }
            ret += timebase.ToString() + "s";
            return ret;
        }

        /// <summary>
        /// Sends one ICMP echo with a 500 ms timeout and a 32-byte payload, with the DontFragment
        /// flag set. Any exception counts as unreachable.
        /// </summary>
        private static bool TestNetConnectivity(string strIP)
        {
            bool bResult;
            try
            {
                Ping ping = new Ping();

                PingOptions pingOptions = new PingOptions
                {
                    DontFragment = true
                };
                byte[] buffer = Encoding.ASCII.GetBytes("testtesttesttesttesttesttesttest");

                PingReply reply = ping.Send(strIP, 500, buffer, pingOptions);
                ping.Dispose();
                bResult = (reply.Status == IPStatus.Success);
            }
            catch
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Opens a fresh TCP connection to Const.Miner_Connect_Port for each command, sends the
        /// ASCII command text without a terminator, and reads until the device closes the
        /// connection. Returns "Error" if the connect does not finish within 3000 ms or if any step
        /// throws. Returns "" when the device closes without sending data.
        /// </summary>
        private static string send_cgminer_command(string IP, string cmd)
        {
            Socket socket = null;
            string recvStr = "";
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                IAsyncResult connResult = socket.BeginConnect(IP, Const.Miner_Connect_Port, null, null);
                connResult.AsyncWaitHandle.WaitOne(3000, true);

                // IsCompleted is also true when the connect finished with a failure such as a
                // refused connection. In that case the Send below throws and the catch returns
                // "Error".
                if (!connResult.IsCompleted)
                {
                    socket.Close();
                    return "Error";
                }
                byte[] buffer = Encoding.ASCII.GetBytes(cmd);
                socket.Send(buffer, buffer.Length, SocketFlags.None);

                socket.ReceiveTimeout = Const.Miner_Receive_Timeout;
                //Poll socket for reception and wait till TimedOut.

                byte[] buf = new byte[Const.Miner_Receive_Bytes];
                // Receive returns 0 only when the peer closes the connection. A device that keeps
                // the socket open past Const.Miner_Receive_Timeout makes Receive throw, which
                // discards the data already read and returns "Error". Chunks are decoded as ASCII
                // and appended in arrival order.
                int readBytes = 0;
                while (true)
                {
                    readBytes = socket.Receive(buf, buf.Length, SocketFlags.None);
                    if (readBytes <= 0) break;
                    recvStr += Encoding.ASCII.GetString(buf, 0, readBytes);

                }
                socket.Close();
            }
            catch (Exception)
            {
                socket?.Close();
                return "Error";
            }
            return recvStr;
        }



        /// <summary>
        /// Pings up to iTestTimes times and returns true at the first success. The loop makes
        /// iTestTimes - 1 attempts, pausing WaitSecond * 100 ms after each failure, and one final
        /// attempt follows outside it. Trace: iTestTimes 3 and WaitSecond 5 give up to three pings,
        /// with 500 ms pauses after the first two. An iTestTimes of 1 or less gives a single ping.
        /// </summary>
        public static bool TestNetConnected(string strIP, int WaitSecond, int iTestTimes)
        {
            for (int i = 0; i < iTestTimes - 1; i++)
            {
                if (!TestNetConnectivity(strIP))
                {
                    Thread.Sleep(WaitSecond * 100);
                }
                else
                {
                    return true;
                }
            }
            return TestNetConnectivity(strIP);
        }
    }
}
