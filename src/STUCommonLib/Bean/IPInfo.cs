namespace STUCommonLib.Bean
{
    /// <summary>
    /// An IP range: block "192.168.1", addresses Start to End.
    /// </summary>
    public class IPInfo
    {
        public string Block { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public bool Selected { get; set; }
    }
}
