/*
 * Exposes a list of warning switches stored as JSON in the application's conf folder. GET reads
 * the whole list from that file and returns it, and POST replaces the file with the posted list.
 * The monitor and WeChat alert controllers declare no actions.
 */
using Newtonsoft.Json;
using STUCommonLib;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace MinerMonitorApp
{
    /// <summary>
    /// 预警监控
    /// </summary>
    public class WarningMonitorController : ApiController
    {

    }

    /// <summary>
    /// 预警开关控制
    /// </summary>
    public class WarningStatusController : ApiController
    {

        /// <summary>
        /// The path is resolved against the application base directory rather than the working
        /// directory, so it does not depend on how the host is started.
        /// </summary>
        private string warningStatusFile = AppDomain.CurrentDomain.BaseDirectory + @"conf\warningStatusConf.json";

        /// <summary>
        /// GET: api/WarningStatus
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage Get()
        {
            var dirFileInfo = warningStatusFile;
            var _list = JsonHelper.ReadJson<List<WarningStatusConf>>(dirFileInfo);

            return HttpResponseJsonHelp.TransJSON(_list);
        }

        /// <summary>
        /// POST: api/WarningStatus
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post([FromBody]object obj)
        {
            var _post = JsonConvert.DeserializeObject<WarningStatusController_PostJson>(obj.ToString());

            // A body without a data member leaves the file untouched and answers "fail"; an empty
            // list is still written.
            if (_post.data != null)
            {
                JsonHelper.WriteJson<List<WarningStatusConf>>(warningStatusFile, _post.data);

                return "success";
            }

            return "fail";
        }
    }

    /// <summary>
    /// 预警状态控制post的json
    /// </summary>
    public class WarningStatusController_PostJson
    {
        /// <summary>
        /// 
        /// </summary>
        public List<WarningStatusConf> data { get; set; }
    }

    /// <summary>
    /// 
    /// </summary>
    public class WechatAlertController : ApiController
    {

    }
}
