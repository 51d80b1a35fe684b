/*
 * Resets one miner on POST. A posted miner whose status is set and is neither "Failed" nor "无" is
 * passed to MinerHelper.cgminer_api_reset_miner, and that call's string result is returned.
 * Otherwise the reply is an empty string.
 */
using Newtonsoft.Json;
using STUCommonLib;
using STUCommonLib.Bean;
using System.Web.Http;

namespace MinerMonitorApp
{
    public class ResetMinerController : ApiController
    {
        [HttpPost]
        public string Post([FromBody]object obj)
        {
            MinerController_PostJson json = JsonConvert.DeserializeObject<MinerController_PostJson>(obj.ToString());
            MinerStatus minerStatus = json.data;
            if (minerStatus.Status != null && !minerStatus.Status.Equals("Failed") && !minerStatus.Status.Equals("无"))
            {

                string res_str = MinerHelper.cgminer_api_reset_miner(ref minerStatus);
                return res_str;
            }

            return "";
        }
    }
}
