using STUCommonLib.Bean;
using System;
using System.Collections.Generic;
using System.Xml;

namespace STUCommonLib
{
    /// <summary>
    /// 公共配置
    /// </summary>
    public class Command
    {
        /// <summary>
        /// The conf XML that holds IPList, PoolList and TypeRuleList.
        /// </summary>
        public static string path = AppDomain.CurrentDomain.BaseDirectory + @"conf\config.xml";

        public static List<IPInfo> ip_list = new List<IPInfo>();

        /// <summary>
        /// Miner type -> rule, read once from the TypeRule elements of the conf XML.
        /// </summary>
        public static Dictionary<string, TypeRule> type_rule = LoadTypeRule();

        private static Dictionary<string, TypeRule> LoadTypeRule()
        {
            var rules = new Dictionary<string, TypeRule>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            foreach (XmlElement rule in xmlDoc.GetElementsByTagName("TypeRule"))
                rules[rule.GetAttribute("type")] = new TypeRule { Unit = rule.GetAttribute("unit") };
            return rules;
        }
    }
}
