namespace STUCommonLib.Bean
{
    /// <summary>
    /// The JSON of get_power.cgi.
    /// </summary>
    public class Power
    {
        public int err_code { get; set; }
    }
}
