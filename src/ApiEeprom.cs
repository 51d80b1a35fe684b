/*
 * Exposes a miner's EEPROM through the api/Eeprom route. GET passes the ip query value to
 * MinerHelper.cgminer_api_get_eeprominfo and wraps the result as a JSON response with
 * HttpResponseJsonHelp.TransJSON. POST reads the body into an EepromController_PostJson and hands
 * it, with the ip, to MinerHelper.cgminer_api_set_eeprominfo, answering that call's string as is.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Web.Http;

namespace MinerMonitorApp
{
    /// <summary>
    /// 矿机EEPROM读写 (Miner Testing)
    /// </summary>
    public class EepromController : ApiController
    {
        /// <summary>
        /// GET: api/Eeprom?ip=
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage Get(string ip)
        {
            return HttpResponseJsonHelp.TransJSON(MinerHelper.cgminer_api_get_eeprominfo(ip));
        }

        /// <summary>
        /// POST: api/Eeprom?ip=
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post(string ip, [FromBody]object obj)
        {
            // Web API binds the body to an untyped object, so its JSON text is deserialized again
            // into the eleven string fields; any key the body lacks stays null.
            var _post = JsonConvert.DeserializeObject<EepromController_PostJson>(obj.ToString());
            return MinerHelper.cgminer_api_set_eeprominfo(ip, _post);
        }
    }

    /// <summary>
    /// EEPROM post的json
    /// </summary>
    public class EepromController_PostJson
    {
        public string aging_test_time { get; set; }
        public string miner_type { get; set; }
        public string test_mode { get; set; }
        public string pmbus { get; set; }
        public string chip_info { get; set; }
        public string pcb_info { get; set; }
        public string chip_num { get; set; }
        public string board_status { get; set; }
        public string bin_type { get; set; }
        public string spi_bus { get; set; }
        public string maintain { get; set; }
    }
}
