using System.Collections.Generic;

namespace STUCommonLib.Bean
{
    /// <summary>
    /// The JSON of get_eeprom.cgi: the miner's mac and its board's fields in dev0.
    /// </summary>
    public class EepromInfo
    {
        public string mac { get; set; }
        public Dictionary<string, string> dev0 { get; set; }
        public string IP { get; set; }
        public string Status { get; set; }
        public string Position { get; set; }
        public MinerStatus miner { get; set; }
    }
}
