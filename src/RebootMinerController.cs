/*
 * Reboots one miner on POST. The body is read as MinerController_PostJson. A miner whose status is
 * set and is neither "Failed" nor "无" goes to MinerHelper.cgminer_api_reboot_miner, and that
 * call's string result is returned. For any other miner the reply is an empty string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using STUCommonLib;
using STUCommonLib.Bean;
using System.Net.Http;
using System.Web.Http;

namespace MinerMonitorApp
{
    public class RebootMinerController : ApiController
    {
        [HttpPost]
        public string Post([FromBody]object obj)
        {
            MinerController_PostJson post_json = JsonConvert.DeserializeObject<MinerController_PostJson>(obj.ToString());
            MinerStatus minerStatus = post_json.data;
           
            if (minerStatus.Status != null && !minerStatus.Status.Equals("Failed") && !minerStatus.Status.Equals("无"))
            {


                string res_str = MinerHelper.cgminer_api_reboot_miner(ref minerStatus);
                return res_str;
            }

            return "";
        }
    }
}
