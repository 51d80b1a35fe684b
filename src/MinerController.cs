/*
 * Reports one miner's status over HTTP GET. Get first checks reachability with
 * MinerHelper.TestNetConnected and, on failure, returns a MinerStatus holding only the IP and the
 * failed status. Otherwise the shared static MinerHelper fills the status in place. The two small
 * classes are JSON shapes that the other miner controllers deserialize and return.
 */
using STUCommonLib;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using STUCommonLib.Bean;

namespace MinerMonitorApp
{
    public class MinerController : ApiController
    {

        private static MinerHelper minerHelp;
        static MinerController()
        {
            minerHelp = new MinerHelper();
        }

        [HttpGet]
        public HttpResponseMessage Get(string ip)
        {

            MinerStatus ms = new MinerStatus();
            ms.IP = ip;

            if (!MinerHelper.TestNetConnected(ip, 1, 1))
            {
                ms.Status = Const.Miner_Status_Failed;
                return HttpResponseJsonHelp.TransJSON(ms);
            }

            minerHelp.cgminer_api_stats_miner(ref ms);

            return HttpResponseJsonHelp.TransJSON(ms);
        }
      
    }

    public class MinerController_PostJson  
    {
        public MinerStatus data { get; set; } 
    }

    public class MinerController_ResJson  
    {
        public string Status { get; set; }
        public string IP { get; set; }

    }
}
