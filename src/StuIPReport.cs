/*
 * Keeps the lines of a comma-separated config file, found in the directory named in the registry,
 * and maps a MAC address to the text after its first comma. The single instance is created and
 * loaded on first access; RegetPositionConfig reloads the shared static list later.
 */
using STUCommonLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MinerMonitorApp
{
    public class StuIPReport
    {
        private static StuIPReport _instance = null;

        public static StuIPReport getInstance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new StuIPReport();
                    _instance.RegetPositionConfig();
                }
                return _instance;
            }
        }

        private StuIPReport()
        {

        }
        static List<String> list = new List<string>();

        public void RegetPositionConfig()
        {
            list.Clear();

            // The registry path is joined directly to the file name, so it must already end with a
            // directory separator.
            string fileName = StuRegistry.GetConfigPathFromRegistry() + "ipReportConf";
            // With no file, the list stays empty and every lookup returns "".
            if (File.Exists(fileName))
            {
                list = File.ReadAllLines(fileName).ToList();
            }
        }


        public string GetPositionFromMac(string mac)
        {
            // The first field is compared case-insensitively and the first matching line wins, so
            // "aa:bb,Room1" answers "AA:BB" with "Room1".
            var item = list.FirstOrDefault(v => v.Split(',')[0].ToUpper().Equals(mac.ToUpper()));
            if (item != null)
            {
                var parts = item.Split(',');
                // A matching line with no comma yields "".
                if (parts.Length > 1)
                    return parts[1];
            }
            return "";
        }
    }
}
