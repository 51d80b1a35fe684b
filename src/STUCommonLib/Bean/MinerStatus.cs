/*
 * Carries one miner's status as display text: identity, rates with separate unit strings,
 * frequencies, temperatures, fans and three pool and worker slots. Elapsed_Second is the only
 * property that is not a string, and Power is a public field set through set_Power rather than a
 * property.
 */
namespace STUCommonLib.Bean
{
    /// <summary>
    /// 矿机状态
    /// </summary>
    public class MinerStatus
    {
        public string IP { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public string Mac { get; set; }
        public string Version { get; set; }
        public string MinerVersion { get; set; }
        public string Position { get; set; }
        public string Unit { get; set; }
        public string Hashrate5S { get; set; }
        public string Hashrate5SUnit { get; set; }
        /// <summary>
        /// Each rate sits beside a unit string; ValueCheckHelper.CalcUnit answers that kind of
        /// pair, for example 450000 MH/s becomes 450 with "G".
        /// </summary>
        public string HashrateAvg { get; set; }
        public string HashrateAvgUnit { get; set; }
        public string Hashrate5S_A { get; set; }
        public string Hashrate5S_A_Unit { get; set; }
        public string Hashrate5S_B { get; set; }
        public string Hashrate5S_B_Unit { get; set; }
        public string Hashrate5S_C { get; set; }
        public string Hashrate5S_C_Unit { get; set; }
        public string Freq { get; set; }
        public string Freq2 { get; set; }
        public string Freq3 { get; set; }
        public string Temp { get; set; }
        public string Temp2 { get; set; }
        public string Temp3 { get; set; }
        public string TempNum { get; set; }
        public string MinerCoinType { get; set; }
        public string FanNum { get; set; }
        public string FanSpeed { get; set; }
        public string FanSpeed2 { get; set; }
        public string HW { get; set; }
        public string Elapsed { get; set; }
        /// <summary>
        /// The only int here, so it can be compared or summed without parsing text, unlike Elapsed.
        /// </summary>
        public int Elapsed_Second { get; set; }
        public string Pool1 { get; set; }
        public string Pool2 { get; set; }
        public string Pool3 { get; set; }
        public string Worker1 { get; set; }
        public string Worker2 { get; set; }
        public string Worker3 { get; set; }

        /// <summary>
        /// The power unit reported by the miner's system info.
        /// </summary>
        public string Power;

        /// <summary>
        /// Only assigns the field; any string, null included, is kept unchanged.
        /// </summary>
        public void set_Power(string power)
        {
            Power = power;
        }
    }
}
