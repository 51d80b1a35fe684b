/*
 * Holds a coin's three pool slots, slot n being Pooln with Workern and Pwdn; nothing checks that a
 * slot is complete.
 */
namespace STUCommonLib.Bean
{
    /// <summary>
    /// The pool set of a coin.
    /// </summary>
    public class PoolInfo
    {
        public string Coin { get; set; }
        public string Pool1 { get; set; }
        public string Pool2 { get; set; }
        public string Pool3 { get; set; }
        public string Worker1 { get; set; }
        public string Worker2 { get; set; }
        public string Worker3 { get; set; }
        public string Pwd1 { get; set; }
        public string Pwd2 { get; set; }
        public string Pwd3 { get; set; }
    }
}
