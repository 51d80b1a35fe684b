/*
 * Reads and rewrites appSettings entries, either in this program's own config file or in another
 * executable's config. GetAppSettingKey reads one value; UpdateAppSettings replaces or adds a key,
 * saves, and refreshes the cached section so later reads see the new value; UpdateSettingsInFile
 * changes only keys that already exist in the other program's file.
 */
using STUCommonLib;
using System.Configuration;
using System.Web.UI;

namespace MinerMonitorApp
{
    public class AppConfigHelper
    {

        public static string GetAppSettingKey(string key)
        {
            // A missing key gives null from AppSettings, so ToString throws; callers need the key
            // to be present.
            return ConfigurationManager.AppSettings[key].ToString();
        }

        public static void UpdateAppSettings(string newKey, string newValue)
        {
            bool exist = false;
            foreach (string key in ConfigurationManager.AppSettings)
            {
                if (key == newKey)
                {
                    exist = true;
                }
            }

            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (exist)
            {
                // The old entry is removed first because Add on an existing key appends the new
                // value to the old one, comma-separated.
                config.AppSettings.Settings.Remove(newKey);
            }
            config.AppSettings.Settings.Add(newKey, newValue);
            config.Save(ConfigurationSaveMode.Modified);
            // Without the refresh, ConfigurationManager.AppSettings would keep returning the value
            // cached before the save.
            ConfigurationManager.RefreshSection("appSettings");
        }

        public static void UpdateSettingsInFile(string fileExe, string newKey, string newValue)
        {
            bool exist = false;
            Configuration config = ConfigurationManager.OpenExeConfiguration(fileExe);
            if(config != null)
            {
                foreach (string key in config.AppSettings.Settings.AllKeys)
                    if (key == newKey)  exist = true;
                // A key that is absent from the file is not added, and nothing is saved in that
                // case.
                if(exist)
                {
                    config.AppSettings.Settings.Remove(newKey);
                    config.AppSettings.Settings.Add(newKey, newValue);
                    config.Save(ConfigurationSaveMode.Modified);
                }
            }

        }
    }
}
