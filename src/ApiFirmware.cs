using Newtonsoft.Json.Linq;
using STUCommonLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace MinerMonitorApp
{
    /// <summary>
    /// 固件列表配置
    /// </summary>
    public class FirmwareListConfig
    {
        /// <summary>
        /// 
        /// </summary>
        public List<FirmwareFieldConfig> list;
    }


    /// <summary>
    /// 固件字段配置
    /// </summary>
    public class FirmwareFieldConfig
    {
        /// <summary>
        /// 
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string filename { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public bool islink { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string url { get; set; }
    }

    /// <summary>
    /// 用于实现固件类型
    /// </summary>
    class miner_type
    {
        //固件类型名
        public string type_name;
        //用户名
        public string user;
        //密码
        public string pwd;
        //参数
        public Dictionary<string, string> parm = new Dictionary<string, string>();

        /// <summary>
        /// 抽象构造函数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="user"></param>
        /// <param name="pwd"></param>
        public miner_type(string name, string user, string pwd)
        {
            type_name = name;
            this.user = user;
            this.pwd = pwd;
        }

        /// <summary>
        /// 抽象参数设置函数
        /// </summary>
        /// <param name="conf"></param>
        /// <returns></returns>
        public virtual Dictionary<string, string> set_parm(JObject conf)
        {
            //公共参数
            parm["_stu_pool1url"] = conf["pools"][0]["url"].ToString();
            // All three pool entries, at indexes 0 to 2, must carry url, user and pass. A missing
            // one throws here and leaves the keys already set in parm changed.
            parm["_stu_pool1user"] = conf["pools"][0]["user"].ToString();
            parm["_stu_pool1pw"] = conf["pools"][0]["pass"].ToString();
            parm["_stu_pool2url"] = conf["pools"][1]["url"].ToString();
            parm["_stu_pool2user"] = conf["pools"][1]["user"].ToString();
            parm["_stu_pool2pw"] = conf["pools"][1]["pass"].ToString();
            parm["_stu_pool3url"] = conf["pools"][2]["url"].ToString();
            parm["_stu_pool3user"] = conf["pools"][2]["user"].ToString();
            parm["_stu_pool3pw"] = conf["pools"][2]["pass"].ToString();

            // A JSON true becomes "True" as text and is lowercased to "true". An absent key gives
            // "false".
            if (conf["enable-hc"] != null)
                parm["_stu_hc"] = conf["enable-hc"].ToString().ToLower();
            else
                parm["_stu_hc"] = "false";
            // A missing key becomes "" rather than keeping a subclass default. For example, the
            // U1000 default "_stu_pllstart" of "250" turns into "" when conf has no "pllstart".
            parm["_stu_pllstart"] = conf["pllstart"] == null ? "" : conf["pllstart"].ToString();
            parm["_stu_pllstep"] = conf["pllstep"] == null ? "" : conf["pllstep"].ToString();
            // pll0 to pll3 fill _stu_freq1 to _stu_freq4 in that order.
            parm["_stu_freq1"] = conf["pll0"] == null ? "" : conf["pll0"].ToString();
            parm["_stu_freq2"] = conf["pll1"] == null ? "" : conf["pll1"].ToString();
            parm["_stu_freq3"] = conf["pll2"] == null ? "" : conf["pll2"].ToString();
            parm["_stu_freq4"] = conf["pll3"] == null ? "" : conf["pll3"].ToString();
            parm["_stu_fan_customize_value"] = conf["fan0"] == null ? "" : conf["fan0"].ToString();

            parm["_stu_workvolt"] = conf["workvolt"] == null ? "" : conf["workvolt"].ToString();
            parm["_stu_startvol"] = conf["startvol"] == null ? "" : conf["startvol"].ToString();
            // Returns the same dictionary held in parm, so changes by the caller show up in this
            // object.
            return parm;
        }
    }

    /// <summary>
    /// U1000固件类型
    /// </summary>
    class belbevikMinerU1000 : miner_type
    {
        /// <summary>
        /// Keys are labels with an M suffix. Values keep only the whole part, cut off rather than
        /// rounded: "416.67M" maps to "416", not "417".
        /// </summary>
        public Dictionary<string, string> freq = new Dictionary<string, string>
        {
            { "100.00M", "100" },
            { "125.00M", "125" },
            { "150.00M", "150" },
            { "175.00M", "175" },
            { "200.00M", "200" },
            { "225.00M", "225" },
            { "250.00M", "250" },
            { "275.00M", "275" },
            { "300.00M", "300" },
            { "325.00M", "325" },
            { "350.00M", "350" },
            { "375.00M", "375" },
            { "400.00M", "400" },
            { "404.17M", "404" },
            { "406.25M", "406" },
            { "408.33M", "408" },
            { "412.50M", "412" },
            { "416.67M", "416" },
            { "418.75M", "418" },
            { "420.83M", "420" },
            { "425.00M", "425" },
            { "429.17M", "429" },
            { "431.25M", "431" },
            { "433.33M", "433" },
            { "437.50M", "437" },
            { "441.67M", "441" },
            { "443.75M", "443" },
            { "445.83M", "445" },
            { "450.00M", "450" },
            { "454.17M", "454" },
            { "456.25M", "456" },
            { "458.33M", "458" },
            { "462.50M", "462" },
            { "466.67M", "466" },
            { "468.75M", "468" },
            { "470.83M", "470" },
            { "475.00M", "475" },
            { "479.17M", "479" },
            { "481.25M", "481" },
            { "483.33M", "483" },
            { "487.50M", "487" },
            { "491.67M", "491" },
            { "493.75M", "493" },
            { "495.83M", "495" },
            { "500.00M", "500" },
            { "504.17M", "504" },
            { "506.25M", "506" },
            { "508.33M", "508" },
            { "512.50M", "512" },
            { "516.67M", "516" },
            { "518.75M", "518" },
            { "520.83M", "520" },
            { "525.00M", "525" },
            { "529.17M", "529" },
            { "531.25M", "531" },
            { "533.33M", "533" },
            { "537.50M", "537" },
            { "543.75M", "543" },
            { "550.00M", "550" },
            { "556.25M", "556" },
            { "562.50M", "562" },
            { "568.75M", "568" },
            { "575.00M", "575" },
            { "581.25M", "581" },
            { "587.50M", "587" },
            { "593.75M", "593" },
            { "600.00M", "600" },
            { "606.25M", "606" },
            { "612.50M", "612" },
            { "618.75M", "618" },
            { "625.00M", "625" },
            { "631.25M", "631" },
            { "637.50M", "637" },
            { "643.75M", "643" },
            { "650.00M", "650" },
            { "656.25M", "656" },
            { "662.50M", "662" },
            { "668.75M", "668" },
            { "675.00M", "675" },
            { "681.25M", "681" },
            { "687.50M", "687" },
            { "693.75M", "693" },
            { "700.00M", "700" },
            { "706.25M", "706" },
            { "712.50M", "712" },
            { "718.75M", "718" },
            { "725.00M", "725" },
            { "731.25M", "731" },
            { "737.50M", "737" },
            { "743.75M", "743" },
            { "750.00M", "750" },
            { "756.25M", "756" },
            { "762.50M", "762" },
            { "768.75M", "768" },
            { "775.00M", "775" },
            { "781.25M", "781" },
            { "787.50M", "787" },
            { "793.75M", "793" },
            { "800.00M", "800" },
            { "812.50M", "812" },
            { "825.00M", "825" },
            { "837.50M", "837" },
            { "850.00M", "850" },
            { "862.50M", "862" },
            { "875.00M", "875" },
            { "887.50M", "887" },
            { "900.00M", "900" },
            { "912.50M", "912" },
            { "925.00M", "925" },
            { "937.50M", "937" },
            { "950.00M", "950" },
            { "962.50M", "962" },
            { "975.00M", "975" },
            { "987.50M", "987" },
            { "1000.00M", "1000" },
        };

        /// <summary>
        /// U1000构造函数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="user"></param>
        /// <param name="pwd"></param>
        public belbevikMinerU1000(string name, string user, string pwd) : base(name, user, pwd)
        {
            //添加默认的参数
            //U1000特定参数
            parm = new Dictionary<string, string>
            {
                { "_stu_pool1url", "solo.mining.example:3333" },
                { "_stu_pool1user", "demouser_1" },
                { "_stu_pool1pw", "123" },
                { "_stu_pool2url", "stratum.mining.example:3333" },
                { "_stu_pool2user", "demouser_1" },
                { "_stu_pool2pw", "123" },
                { "_stu_pool3url", "stratum.f2pool.com:3333" },
                { "_stu_pool3user", "demouser.2" },
                { "_stu_pool3pw", "123" },
                { "_stu_nobeeper", "false" },
                { "_stu_notempoverctrl", "false" },
                { "_stu_fan_customize_value", "100" },
                { "_stu_freq1", "320" },
                { "_stu_freq2", "450" },
                { "_stu_freq3", "480" },
                { "_stu_freq4", "500" },
                { "_stu_workvolt", "1" },
                { "_stu_startvol", "4" },
                { "_stu_pllstart", "250" },
                { "_stu_pllstep", "2" },
            };
        }
    }

    /// <summary>
    /// H8固件类型
    /// </summary>
    class belbevikMinerH8 : miner_type
    {
        /// <summary>
        /// H8构造函数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="user"></param>
        /// <param name="pwd"></param>
        public belbevikMinerH8(string name, string user, string pwd) : base(name, user, pwd)
        {
        }

        /// <summary>
        /// H8参数: 公共参数与币种
        /// </summary>
        /// <param name="conf"></param>
        /// <returns></returns>
        public override Dictionary<string, string> set_parm(JObject conf)
        {
            // The base call sets the shared pool, frequency and voltage keys first. conf must also
            // hold "_stu_coin", or the next line throws after those keys are already set.
            base.set_parm(conf);
            parm["_stu_coin"] = conf["_stu_coin"].ToString();
            return parm;
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class FirmwareController : ApiController
    {
        /// <summary>
        /// Uploaded files and firmlist.json share this folder. If it is missing, writing an upload
        /// throws and Post returns "fail".
        /// </summary>
        private static string uploadPath = AppDomain.CurrentDomain.BaseDirectory + @"firmware\";

        private static FirmwareListConfig firmwareJson = null;

        private static string firmFullname = uploadPath + "firmlist.json";

        // Requests run at the same time: the list and its file change under this lock.
        private static readonly object firmwareLock = new object();

        /// <summary>
        /// Runs once per application domain, before the first request reaches this controller.
        /// </summary>
        static FirmwareController()
        {
            firmwareJson = JsonHelper.ReadJson<FirmwareListConfig>(firmFullname);

            // When ReadJson yields null, an empty list is used, so later Exists, Add and Remove
            // calls always have a list.
            if (firmwareJson == null)
            {
                firmwareJson = new FirmwareListConfig
                {
                    list = new List<FirmwareFieldConfig>()
                };
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage Get()
        {
            lock (firmwareLock)
            {
                // Reads the file again on every GET, so edits made outside the app show up. A null
                // read keeps the list in memory.
                firmwareJson = JsonHelper.ReadJson<FirmwareListConfig>(firmFullname) ?? firmwareJson;

                return HttpResponseJsonHelp.TransJSON(firmwareJson);
            }
        }

        /// <summary>
        /// 上传固件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<string> Post()
        {
            // Only multipart/form-data is accepted. Any other body gets 415 before anything is
            // read.
            if (!Request.Content.IsMimeMultipartContent("form-data"))
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            // Every part is held in memory before it is written to disk.
            MultipartMemoryStreamProvider provider = new MultipartMemoryStreamProvider();
            try
            {
                await Request.Content.ReadAsMultipartAsync(provider);
                foreach (var item in provider.Contents)
                {
                    // Parts without a file name, such as plain form fields, are skipped. Quotes
                    // are stripped and Path.GetFileName keeps only the last segment, so
                    // "a\b.upgrade" is stored as "b.upgrade".
                    if (item.Headers.ContentDisposition.FileName != null)
                    {
                        //文件名
                        var filename = Path.GetFileName(item.Headers.ContentDisposition.FileName.Replace("\"", ""));
                        //文件名
                        string newFileName = uploadPath + filename;

                        // The file is written before the list check. Uploading a name that is
                        // already listed replaces its bytes but leaves its entry as it is.
                        Stream ms = item.ReadAsStreamAsync().Result;
                        using (BinaryReader br = new BinaryReader(ms))
                        {
                            byte[] data = br.ReadBytes((int)ms.Length);
                            File.WriteAllBytes(newFileName, data);
                        }
                        //通过检测固件文件名获取对应的类型
                        //Label38_Ant-bch-v3.0.22-W17.upgrade
                        //Label43_Dcr-v3.0.3.upgrade
                        string[] _type = filename.Split('_');//用下划线分隔,首个分割取type
                        // The type is the second '_' segment.
                        // "Label38_Ant-bch-v3.0.22-W17.upgrade" gives
                        // "Ant-bch-v3.0.22-W17.upgrade", and "a_b_c" gives "b". A name with no
                        // underscore gets type "".
                        if (_type.Length <= 1)
                            _type = new string[] { "", "" };

                        //保存至固件列表中
                        lock (firmwareLock)
                        {
                            // Entries are unique by exact, case-sensitive filename. The JSON file
                            // is rewritten only when an entry is added.
                            if (!firmwareJson.list.Exists(x => x.filename == filename))
                            {
                                firmwareJson.list.Add(new FirmwareFieldConfig()
                                {
                                    filename = filename,
                                    type = _type[1]
                                });
                                JsonHelper.WriteJson(firmFullname, firmwareJson);
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure returns "fail", even after earlier parts of the same request were
                // saved. Files already written stay on disk.
                STUCommonLib.Log.getInstance().write(ex.Message);
                return "fail";
            }
            return "success";
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="name"></param>
        [HttpDelete]
        public string Delete(string name)
        {
            lock (firmwareLock)
            {
                // Post adds a name only once, so at most one entry matches. SingleOrDefault would
                // throw if two entries shared a name.
                var field = firmwareJson.list.SingleOrDefault(x => x.filename == name);
                if (field != null)
                {
                    // Only the list entry is removed. The uploaded file stays in the folder.
                    firmwareJson.list.Remove(field);
                    JsonHelper.WriteJson(firmFullname, firmwareJson);

                    return "success";
                }

                return "fail";
            }
        }
    }
}
