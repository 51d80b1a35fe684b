/*
 * Properties are named after the get_system_info.cgi keys so the JSON maps by name; stu_power is a
 * plain field that get_stu_power only reads back.
 */
namespace STUCommonLib.Bean
{
    /// <summary>
    /// The JSON of get_system_info.cgi.
    /// </summary>
    public class MinerSystemInfo
    {
        public string minertype { get; set; }
        public string macaddr { get; set; }
        public string stu_hwid { get; set; }
        public string ipaddress { get; set; }
        public string system_kernel_version { get; set; }
        public string system_filesystem_version { get; set; }
        public string stu_power;

        public string get_stu_power()
        {
            return stu_power;
        }
    }
}
