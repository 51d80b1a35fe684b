/*
 * Sends GETs, posts and multipart uploads to miner CGIs through HttpWebRequest, using the caller's
 * credential and timeout. Posts go through CreatePost, which picks JSON or form encoding from the
 * content type, and then WriteBody, which sets the length and writes the bytes. Answers that are
 * read go through GetResponseString, which decodes them as UTF-8 and disposes the response.
 * Nothing is caught here, so timeouts and error statuses surface as WebException.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace STUCommonLib
{
    /// <summary>
    /// Requests to the miners' CGIs. Errors throw: the callers catch and log them.
    /// </summary>
    public class HttpRequestHelper
    {
        /// <summary>
        /// Posts the fields as JSON, or as a form when contentType says
        /// application/x-www-form-urlencoded, and answers the body.
        /// </summary>
        public static string postJson(string url, Dictionary<string, string> dic, int timeout, NetworkCredential credential, bool keepAlive = false, string contentType = "application/json")
        {
            HttpWebRequest request = CreatePost(url, dic, timeout, credential, contentType);
            request.KeepAlive = keepAlive;
            return GetResponseString((HttpWebResponse)request.GetResponse());
        }

        /// <summary>
        /// Posts the fields as JSON and answers the status without reading a body: the miner
        /// may change its address first.
        /// </summary>
        public static string postJsonNoResponse(string url, Dictionary<string, string> dic, int timeout, NetworkCredential credential)
        {
            HttpWebRequest request = CreatePost(url, dic, timeout, credential, "application/json");
            // The body is never read; the answer is the status enum's name, such as "OK".
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                return response.StatusCode.ToString();
        }

        public static string getJson(string url, int timeout, NetworkCredential credential)
        {
            return GetResponseString(CreateGetHttpResponse(url, timeout, null, null, credential));
        }

        /// <summary>
        /// multipart/form-data upload of the items, answers the body.
        /// </summary>
        public static string upgrade_firmware(string url, NetworkCredential credential, List<FormItemModel> items, int timeout)
        {
            // The boundary is the tick count in hex after four dashes; a part whose bytes
            // contained it would end early for the server.
            string boundary = "----" + DateTime.Now.Ticks.ToString("x");
            // The whole body is built in memory so its length is known before sending, which holds
            // a firmware file fully in memory.
            MemoryStream body = new MemoryStream();
            foreach (FormItemModel item in items)
            {
                string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + item.Key + "\"";
                // A text item gets a blank line and then its Value; a file item gets a filename
                // and an octet-stream type instead, and its Value is not sent.
                head += item.FileContent == null ? "\r\n\r\n" + item.Value
                    : "; filename=\"" + item.FileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                byte[] bytes = Encoding.UTF8.GetBytes(head);
                body.Write(bytes, 0, bytes.Length);
                // The stream is copied from its current position and then disposed, so the same
                // items can't be uploaded twice.
                if (item.FileContent != null)
                    using (item.FileContent)
                        item.FileContent.CopyTo(body);
                body.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            // The closing delimiter ends in two dashes; an empty list gives a body of only this
            // line.
            byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
            body.Write(end, 0, end.Length);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = timeout;
            request.Credentials = credential;
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            WriteBody(request, body.ToArray());
            return GetResponseString((HttpWebResponse)request.GetResponse());
        }

        /// <summary>
        /// A null timeout keeps HttpWebRequest's 100-second default; a null userAgent or cookies
        /// leaves them unset.
        /// </summary>
        public static HttpWebResponse CreateGetHttpResponse(string url, int? timeout, string userAgent, CookieCollection cookies, NetworkCredential credential)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Credentials = credential;
            if (timeout.HasValue)
                request.Timeout = timeout.Value;
            if (userAgent != null)
                request.UserAgent = userAgent;
            if (cookies != null)
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }
            return (HttpWebResponse)request.GetResponse();
        }

        public static string GetResponseString(HttpWebResponse response)
        {
            // Both are disposed even if reading throws, and the text is decoded as UTF-8 whatever
            // charset the server names.
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static HttpWebRequest CreatePost(string url, Dictionary<string, string> dic, int timeout, NetworkCredential credential, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = timeout;
            request.Credentials = credential;
            request.ContentType = contentType;
            // A form body escapes each key and value and turns null into empty, so {a: "x y", b:
            // null} gives a=x%20y&b=; any other content type is sent as a flat JSON object.
            string body = contentType.StartsWith("application/x-www-form-urlencoded")
                ? string.Join("&", dic.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")))
                : JsonConvert.SerializeObject(dic);
            WriteBody(request, Encoding.UTF8.GetBytes(body));
            return request;
        }

        private static void WriteBody(HttpWebRequest request, byte[] data)
        {
            // ContentLength has to be set before the request stream is opened; closing the stream
            // ends the upload.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
        }
    }
}
