/*
 * Handles a remote-setting POST for one miner. It asks the configured login server to check the
 * posted user and password. If that answer is not "404" and the posted address is IPv4, it POSTs
 * to the miner's cgi-bin path named by the answer, using fixed miner credentials. The miner's
 * reply is returned as JSON, or an empty string when either check fails.
 */
using Newtonsoft.Json;
using STUCommonLib;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Web.Http;

namespace MinerMonitorApp
{
    /// <summary>
    /// 远程设置
    /// </summary>
    public class RemoteSettingController : ApiController
    {
        /// <summary>
        /// POST: api/RemoteSetting
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage Post([FromBody]object obj)
        {
            // The body must wrap its fields in a data member; its string form is parsed again into
            // the typed wrapper.
            var _post = JsonConvert.DeserializeObject<RemoteSettingController_PostJson>(obj.ToString());
            var _json = _post.data;

            // 按用户名和密码登录
            var loginResult = NetworkHelper.GetHttpUrl_Time($"http://{AppConfigHelper.GetAppSettingKey("loginServer")}/login?user={_json.user}&pwd={_json.pwd}");
            string postResult = "";
            // Both checks gate the miner call: a hostname or an IPv6 address fails TryParse or the
            // family test, and a login answer of "404", after trimming spaces, is treated as
            // failure.
            if (IPAddress.TryParse(_json.addr, out IPAddress minerAddress) && minerAddress.AddressFamily == AddressFamily.InterNetwork && !loginResult.Trim(' ').Equals("404")) {
                //phpcgi需要验证用户名和密码
                NetworkCredential _cre = new NetworkCredential(Const.Miner_User, Const.Miner_Password);
                // The login server's reply text becomes the cgi-bin script name on the miner.
                postResult = HttpRequestHelper.postJson($"http://{minerAddress}" + $"/cgi-bin/{loginResult}", new Dictionary<string, string>(), 3000, _cre, true);
            }

            return HttpResponseJsonHelp.TransJSON(postResult);
        }
    }

    /// <summary>
    /// post的json
    /// </summary>
    public class RemoteSettingController_PostJson
    {
        /// <summary>
        /// 
        /// </summary>
        public RemoteSettingController_JSON data { get; set; }
    }

    /// <summary>
    /// post里面的json
    /// </summary>
    public class RemoteSettingController_JSON
    {
        /// <summary>
        /// 
        /// </summary>
        public string addr { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public string user { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public string pwd { get; set; }
    }
}
