/*
 * Manages two network lists. IPController keeps scan ranges in the XML file at Command.path: GET
 * reloads every IP element into the shared Command.ip_list and returns it, and POST rewrites the
 * IPList element from the posted ranges. IPSetterInitController holds the miners added through
 * addIp in a static, locked list and returns them on GET. On POST it passes each posted miner to
 * MinerHelper to set its network and echoes the posted list.
 */
using Newtonsoft.Json;
using STUCommonLib;
using STUCommonLib.Bean;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Xml;

namespace MinerMonitorApp
{
    /// <summary>
    /// ip管理
    /// </summary>
    public class IPController : ApiController
    {
        /// <summary>
        /// 
        /// </summary>
        public IPController()
        {
        }

        /// <summary>
        /// 获取ip列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage Get()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the file are not fetched
            // during loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(Command.path);//加载XML文件 
            XmlNodeList childIp = xmlDoc.GetElementsByTagName("IP");//取出节点列表集合 

            // The shared list is emptied first, so repeated GETs reflect the file instead of
            // piling up entries.
            Command.ip_list.Clear();
            //添加ip断列信息
            foreach (XmlNode item in childIp)
            {
                XmlElement ip = (XmlElement)item;
                // bool.Parse accepts only "True" or "False" in any letter case; a missing or
                // different selected attribute throws and fails the request.
                Command.ip_list.Add(new IPInfo
                {
                    Block = ip.GetAttribute("block"),
                    Start = ip.GetAttribute("start"),
                    End = ip.GetAttribute("end"),
                    Selected = bool.Parse(ip.GetAttribute("selected"))
                });
            }

            return HttpResponseJsonHelp.TransJSON(Command.ip_list);
        }

        /// <summary>
        /// 保存ip设置
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post([FromBody]object obj)
        {
            var _post = JsonConvert.DeserializeObject<IPController_PostJson>(obj.ToString());
            List<IPInfo> iplist = _post.data;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(Command.path);//加载Xml文件  
            // Only the first IPList element is rewritten; RemoveAll drops its existing children
            // and attributes, so the file ends up with exactly the posted ranges, in posted order.
            XmlNode node = xmlDoc.GetElementsByTagName("IPList")[0];
            node.RemoveAll();
            //添加ip断列信息
            foreach (IPInfo item in iplist)
            {
                XmlElement ip = xmlDoc.CreateElement("IP");
                ip.SetAttribute("block", item.Block);
                ip.SetAttribute("start", item.Start);
                ip.SetAttribute("end", item.End);
                // bool.ToString writes "True" or "False", which the GET path parses back.
                ip.SetAttribute("selected", item.Selected.ToString());
                node.AppendChild(ip);
            }
            // Nothing reaches disk until Save, so an exception while building the elements leaves
            // the file as it was.
            xmlDoc.Save(Command.path);
            return "success";
        }

        /// <summary>
        /// 设置ip
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        public void Put(int id, [FromBody]string value)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="id"></param>
        public void Delete(int id)
        {
        }
    }

    /// <summary>
    /// iplist控制
    /// </summary>
    public class IPController_PostJson
    {
        /// <summary>
        /// 
        /// </summary>
        public List<IPInfo> data { get; set; }
    }

    /// <summary>
    /// ip初始化设置: the miners that reported their address (IpHub.Listen)
    /// </summary>
    public class IPSetterInitController : ApiController
    {
        /// <summary>
        /// The list is static so it outlives each per-request controller instance; every access
        /// locks on the list itself.
        /// </summary>
        private static List<MinerIP> miner_list = new List<MinerIP>();

        /// <summary>
        /// 放入初始化任务, once by IP
        /// </summary>
        public static void addIp(string ip, string mac, string aimIp, string aimNetmask, string aimGateway)
        {
            lock (miner_list)
            {
                // Entries are unique by IP: a later report for the same IP is ignored, and the
                // first MAC and targets are kept.
                if (!miner_list.Exists(x => x.IP == ip))
                    miner_list.Add(new MinerIP { IP = ip, Mac = mac, Selected = true, AimIp = aimIp, AimNetmask = aimNetmask, AimGateway = aimGateway });
            }
        }

        /// <summary>
        /// GET: api/IPSetterInit
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage Get()
        {
            // The lock is held during serialization, so addIp cannot change the list
            // mid-enumeration.
            lock (miner_list)
                return HttpResponseJsonHelp.TransJSON(miner_list);
        }

        /// <summary>
        /// POST: api/IPSetterInit, sets each miner's network
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage Post([FromBody]object obj)
        {
            var _post = JsonConvert.DeserializeObject<IPSetterInitController_PostJson>(obj.ToString());
            // Posted miners go to the helper one at a time, in list order; the response is built
            // from the posted list after every call returns.
            foreach (MinerIP item in _post.data)
            {
                MinerIP minerIP = item;
                MinerHelper.cgminer_api_set_network(ref minerIP);
            }
            return HttpResponseJsonHelp.TransJSON(_post.data);
        }
    }

    /// <summary>
    /// ip初始化设置post的json
    /// </summary>
    public class IPSetterInitController_PostJson
    {
        /// <summary>
        /// 
        /// </summary>
        public List<MinerIP> data { get; set; }
    }
}
