/*
 * Reads and replaces the coin pool list kept in the XML file at Command.path. Get turns each Pool
 * element into a PoolInfo and returns the list as JSON. Post deserializes a posted list, empties
 * the PoolList element, writes one Pool element per entry and saves the file. Entries left out of
 * the posted data are therefore dropped. ConfigMinerController reads the same file, so saved
 * changes affect later pool configuration.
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
    public class PoolController : ApiController
    {
        /// <summary>
        /// Web API creates a controller per request; the Clear in Get still empties this list
        /// before it is filled.
        /// </summary>
        private List<PoolInfo> pool_list = new List<PoolInfo>();

        [HttpGet]
        public HttpResponseMessage Get()
        { 
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(Command.path);
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Pool");
            pool_list.Clear();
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

            return HttpResponseJsonHelp.TransJSON(pool_list);
        }


        [HttpPost]
        public string Post([FromBody] object obj)
        {
            PoolController_PostJson pool_json = JsonConvert.DeserializeObject<PoolController_PostJson>(obj.ToString());

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(Command.path);

            // Only the first PoolList element is rewritten; if there is none, the indexer yields
            // null and RemoveAll throws.
            XmlNode root_node = xmlDoc.GetElementsByTagName("PoolList")[0];
            // RemoveAll drops the element's attributes as well as every existing Pool child.
            root_node.RemoveAll();


            foreach (PoolInfo p in pool_json.data)
            {
                XmlElement pool_node = xmlDoc.CreateElement("Pool");
                pool_node.SetAttribute("coin", p.Coin);
                pool_node.SetAttribute("pool1", p.Pool1);
                pool_node.SetAttribute("pool2", p.Pool2);
                pool_node.SetAttribute("pool3", p.Pool3);
                pool_node.SetAttribute("worker1", p.Worker1);
                pool_node.SetAttribute("worker2", p.Worker2);
                pool_node.SetAttribute("worker3", p.Worker3);
                pool_node.SetAttribute("pwd1", p.Pwd1);
                pool_node.SetAttribute("pwd2", p.Pwd2);
                pool_node.SetAttribute("pwd3", p.Pwd3);
                root_node.AppendChild(pool_node);
                
            }

            //主动保存更改
            xmlDoc.Save(Command.path);


            // Returns plain text "success"; load or save failures surface as exceptions rather
            // than another return value.
            return "success" ;
        }
    }

    public class PoolController_PostJson  
    {
        public List<PoolInfo> data { get; set; }
    }
}
