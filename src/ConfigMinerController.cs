/*
 * Web API endpoint that points a miner's first three pools at the pool settings saved for a chosen
 * coin. Post reads the posted miner status and coin and fetches the miner's current config as JSON
 * through MinerHelper. GetPoolInfo looks up the coin's entry in the pool XML file at Command.path,
 * and Post overwrites url, user and pass of pools 0 to 2 before handing the JSON back to
 * MinerHelper to apply. set_worker builds each user name from that pool's posted suffix mode. When
 * the status check fails or no entry matches the coin, the reply has an empty Status and the
 * miner's IP.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using STUCommonLib;
using STUCommonLib.Bean;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Xml;

namespace MinerMonitorApp
{
    public class ConfigMinerController : ApiController
    {
        public class ConfigMinerController_PostJson  
        {
            public MinerStatus data { get; set; }
            public string coin { get; set; }

            public string p1suff { get; set; }
            public string p2suff { get; set; }
            public string p3suff { get; set; }
        }
        [HttpPost]
        public HttpResponseMessage Post([FromBody]object obj)
        {
            ConfigMinerController_PostJson post_json = JsonConvert.DeserializeObject<ConfigMinerController_PostJson>(obj.ToString());
            MinerStatus minerStatus = post_json.data;
            string poolcoin = post_json.coin;
            // Only a miner whose status is set and is neither "Failed" nor "无" is configured.
            if (minerStatus.Status != null && !minerStatus.Status.Equals("Failed") && !minerStatus.Status.Equals("无"))
            {

                JObject jobj = MinerHelper.get_miner_info(MinerHelper.info_enum.miner_info, minerStatus.IP, Const.Miner_User, Const.Miner_Password);

                PoolInfo pool = GetPoolInfo(poolcoin);

                if (pool != null)
                {

                    // Assumes the fetched config has at least three pools, since indexing a
                    // shorter list throws. Each miner's current user is passed to set_worker as
                    // the value to keep for an unknown suffix mode.
                    jobj["pools"][0]["url"] = pool.Pool1.Trim(' ');
                    jobj["pools"][0]["user"] = set_worker(pool.Worker1.Trim(' '), post_json.p1suff, minerStatus.IP, jobj["pools"][0]["user"].ToString());
                    jobj["pools"][0]["pass"] = pool.Pwd1.Trim(' ');

                    jobj["pools"][1]["url"] = pool.Pool2.Trim(' ');
                    jobj["pools"][1]["user"] = set_worker(pool.Worker2.Trim(' '), post_json.p2suff, minerStatus.IP, jobj["pools"][1]["user"].ToString());
                    jobj["pools"][1]["pass"] = pool.Pwd2.Trim(' ');

                    jobj["pools"][2]["url"] = pool.Pool3.Trim(' ');
                    jobj["pools"][2]["user"] = set_worker(pool.Worker3.Trim(' '), post_json.p3suff, minerStatus.IP, jobj["pools"][2]["user"].ToString());
                    jobj["pools"][2]["pass"] = pool.Pwd3.Trim(' ');

                    MinerStatus newMinerStatus = MinerHelper.cgminer_api_config_miner(ref minerStatus, jobj, poolcoin);

                    return HttpResponseJsonHelp.TransJSON(newMinerStatus);
                }
            }


            return HttpResponseJsonHelp.TransJSON(new MinerController_ResJson() { Status = "", IP = minerStatus.IP });
        }

        private PoolInfo GetPoolInfo(string coin)
        {
            List<PoolInfo> pool_list = new List<PoolInfo>();
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources referenced by the XML file are not fetched
            // while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(Command.path);
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Pool");

            foreach (XmlNode node in nodeList)
            {
                XmlElement ele = (XmlElement)node;
                PoolInfo p = new PoolInfo()
                {
                    Coin = ele.GetAttribute("coin"),
                    Pool1 = ele.GetAttribute("pool1"),
                    Pool2 = ele.GetAttribute("pool2"),
                    Pool3 = ele.GetAttribute("pool3"),
                    Worker1 = ele.GetAttribute("worker1"),
                    Worker2 = ele.GetAttribute("worker2"),
                    Worker3 = ele.GetAttribute("worker3"),
                    Pwd1 = ele.GetAttribute("pwd1"),
                    Pwd2 = ele.GetAttribute("pwd2"),
                    Pwd3 = ele.GetAttribute("pwd3"),
                };
                pool_list.Add(p);
            }
            // Returns null when no Pool element has this coin, and throws when two or more do.
            return pool_list.SingleOrDefault(p => p.Coin == coin);
        }

        private string set_worker(string info,string poolsuffix, string ip ,string defVal)
        {

            if (poolsuffix.Equals("none")) return info;
            else if (poolsuffix.Equals("ip"))
            {
                string[] ips = ip.Split('.');
                if (ips.Length > 2)
                {
                    return info + ips[ips.Length - 2] + "." + ips[ips.Length - 1];
                }
                else
                {

                    // An address with one or two dot-separated parts appends only the last part,
                    // e.g. "miner" gives info + "miner".
                    return info + ips[ips.Length - 1];
                }
            }
            else return defVal;

        }
    }
}
