using System.Configuration;

namespace STUCommonLib
{
    /// <summary>
    /// 常量
    /// </summary>
    public class Const
    {
        /// <summary>
        /// The miners' login, from the appSettings key linkAccount ("user:password").
        /// </summary>
        public static string Miner_User = (ConfigurationManager.AppSettings["linkAccount"] ?? ":").Split(':')[0];
        public static string Miner_Password = (ConfigurationManager.AppSettings["linkAccount"] ?? ":").Split(':')[1];

        public const string Miner_Status_Success = "Success";
        public const string Miner_Status_Failed = "Failed";
        public const string Miner_Status_Lost = "Lost";
        public const string Miner_Status_Others = "Others";

        public const string Miner_Unknown = "Unknown";
        public const string Miner_Type_Unknown = "Unknown";
        public const string Miner_Version_Unknown = "Unknown";

        /// <summary>
        /// Timeouts in milliseconds.
        /// </summary>
        public const int Network_OutTime = 3000;
        public const int Upgrade_OutTime = 120 * 1000;
        public const int Miner_Receive_Timeout = 3000;

        /// <summary>
        /// The receive buffer size of the miner's JSON command port.
        /// </summary>
        public const int Miner_Receive_Bytes = 4096;
        public const int Miner_Connect_Port = 4028;
    }
}
