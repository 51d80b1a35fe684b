using System.IO;
using System.Net;

namespace STUCommonLib
{
    public class NetworkHelper
    {
        public static string GetHttpUrl_Time(string url)
        {
            return GetHttpUrl_Time(url, null, 5000);
        }

        /// <summary>
        /// GET that answers the body as text, "timeout" on a timeout, the status code of an HTTP
        /// error answer ("404"), and "" when no answer came.
        /// </summary>
        public static string GetHttpUrl_Time(string url, NetworkCredential credential, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = timeout;
            request.Credentials = credential;
            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.Timeout)
                    return "timeout";
                if (ex.Response is HttpWebResponse error)
                    using (error)
                        return ((int)error.StatusCode).ToString();
                return "";
            }
        }
    }
}
