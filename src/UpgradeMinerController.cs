/*
 * Upgrades one miner using a posted file name. Post reads the miner status, file name,
 * keep-settings flag and type. For a miner whose status is set and is not "Failed" or "无", a
 * non-empty file name goes to the power upgrade when type is "power" and to the general upgrade
 * otherwise. The resulting MinerStatus is returned. An empty file name or a rejected status gives
 * an empty Status with the IP.
 */
using Newtonsoft.Json;
using STUCommonLib;
using STUCommonLib.Bean;
using System;
using System.Net.Http;
using System.Web.Http;

namespace MinerMonitorApp
{
    public class UpgradeMinerController : ApiController
    {
        [HttpPost]
        public HttpResponseMessage Post([FromBody]object obj)
        {
            UpgradeMinerController_PostJson json = JsonConvert.DeserializeObject<UpgradeMinerController_PostJson>(obj.ToString());
            MinerStatus minerStatus = json.data;
            string versionfile = json.filename;
            bool hasKeepsetting = json.keepsetting;
            string type = json.type;

            MinerStatus newMinerStatus = new MinerStatus();
            if (minerStatus.Status != null && !minerStatus.Status.Equals("Failed") && !minerStatus.Status.Equals("无"))
            {
                // A null file name throws here, and a null type throws at the next comparison.
                if (versionfile.Length > 0)
                {
                    if(type.Equals("power"))newMinerStatus = MinerHelper.cgminer_api_upgrade_miner_power(ref minerStatus, versionfile, hasKeepsetting);
                    else newMinerStatus = MinerHelper.cgminer_api_upgrade_miner(ref minerStatus, versionfile, hasKeepsetting);
                }
                else
                {
                    return HttpResponseJsonHelp.TransJSON(new MinerController_ResJson() { Status = "", IP = minerStatus.IP });
                }
                return HttpResponseJsonHelp.TransJSON(newMinerStatus);
            }
            return HttpResponseJsonHelp.TransJSON(new MinerController_ResJson() { Status = "", IP = minerStatus.IP });
         
        }
    }

    /// <summary>
    /// Shape of the upgrade request body; keepsetting defaults to false when the JSON omits it.
    /// </summary>
    public class UpgradeMinerController_PostJson  
    {
        public MinerStatus data { get; set; }
        public string filename { get; set; }
        public bool keepsetting { get; set; }
        public string type { get; set; }
    }
}
