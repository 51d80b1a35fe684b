/*
 * Pairs a warning's name with its on or off switch.
 */
namespace STUCommonLib
{
    /// <summary>
    /// 预警开关
    /// </summary>
    public class WarningStatusConf
    {
        public string Name { get; set; }
        public bool Status { get; set; }
    }
}
