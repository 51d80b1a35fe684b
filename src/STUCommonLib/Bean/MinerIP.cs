namespace STUCommonLib.Bean
{
    /// <summary>
    /// A miner that reported its address, and the network it is to be given.
    /// </summary>
    public class MinerIP
    {
        public string IP { get; set; }
        public string Mac { get; set; }
        public bool Selected { get; set; }
        public string Status { get; set; }
        public string AimIp { get; set; }
        public string AimNetmask { get; set; }
        public string AimGateway { get; set; }
        public string AimDnsServer { get; set; }
    }
}
