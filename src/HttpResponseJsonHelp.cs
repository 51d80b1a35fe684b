/*
 * Serializes any object with Json.NET into a UTF-8 application/json response with the default 200
 * status. Every controller here that returns HttpResponseMessage builds its reply with it.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;

namespace MinerMonitorApp
{
    public class HttpResponseJsonHelp
    {
        public static HttpResponseMessage TransJSON(object val)
        {
            string jsonStr = JsonConvert.SerializeObject(val);
            var response = new HttpResponseMessage { Content = new StringContent(jsonStr, Encoding.UTF8, "application/json") };
            return response;
        }
    }
}
