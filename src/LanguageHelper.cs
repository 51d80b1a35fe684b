/*
 * Loads a key-to-text table once, on first use of the class, from every .json file under
 * lang/<language> in the application directory. The language is the "lang" app setting, or the
 * current UI culture name when that setting is empty. InitLanguage sets each control's Text from
 * the entry matching its Name across a control tree, and GetLangKey serves single strings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MinerMonitorApp
{
    public class LanguageHelper
    {
        private static Dictionary<string, string> resources;

        static LanguageHelper()
        {
            String langName = AppConfigHelper.GetAppSettingKey("lang");
            LoadLanguage(langName);
        }

        public static void InitLanguage(Control control)
        {
            SetControlLanguage(control);
            foreach (Control item in control.Controls)
            {
                InitLanguage(item);
            }
            // Controls added later, and their own children, are translated too; each call adds
            // another handler, so initialising a tree twice subscribes twice.
            control.ControlAdded += (sender, e) => InitLanguage(e.Control);
        }

        public static string GetLangKey(string key)
        {
            if (resources.Keys.Contains(key))
                return resources[key];
            // A missing key yields an empty string, not the key.
            return "";
        }

        /// <summary>
        /// 设置控件的语言
        /// </summary>
        /// <param name="control">要设置的控件</param>
        private static void SetControlLanguage(Control control)
        {
            try
            {
                // Controls with no matching entry keep their Text, and any exception while setting
                // it is swallowed.
                if (resources.Keys.Contains(control.Name))
                    control.Text = resources[control.Name].ToString();
            }
            catch
            { }
        }

        /// <summary>
        /// 加载语言文件
        /// </summary>
        /// <param name="language">语言名称</param>
        private static void LoadLanguage(string language = "")
        {
            if (String.IsNullOrEmpty(language))
                language = Thread.CurrentThread.CurrentUICulture.Name;
            resources = new Dictionary<string, string>();
            var langPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                $"lang/{language}");
            // Without this folder the table stays empty.
            if (Directory.Exists(langPath))
            {
                string[] files = Directory.GetFiles(langPath, "*.json", SearchOption.AllDirectories);
                foreach (var item in files)
                {
                    var text = File.ReadAllText(item, Encoding.UTF8);
                    if (!String.IsNullOrEmpty(text))
                    {
                        var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(text);
                        foreach (var key in values.Keys)
                        {
                            // Subfolders are searched too, and when two files share a key, the
                            // file read later wins.
                            if (!resources.ContainsKey(key))
                                resources.Add(key, values[key]);
                            else resources[key] = values[key];
                        }
                    }
                }
            }
        }
    }
}
