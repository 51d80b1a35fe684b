namespace STUCommonLib.Bean
{
    /// <summary>
    /// The rule of a miner type (Command.type_rule).
    /// </summary>
    public class TypeRule
    {
        public string Unit { get; set; }
    }
}
