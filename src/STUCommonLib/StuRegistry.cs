using Microsoft.Win32;
using System;
using System.IO;

namespace STUCommonLib
{
    public class StuRegistry
    {
        /// <summary>
        /// The config folder (ending in a separator) from HKEY_CURRENT_USER\Software\STU ConfigPath,
        /// or the program's conf folder when the key is absent.
        /// </summary>
        public static string GetConfigPathFromRegistry()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\STU"))
            {
                string dir = key?.GetValue("ConfigPath") as string;
                if (string.IsNullOrEmpty(dir))
                    return AppDomain.CurrentDomain.BaseDirectory + @"conf\";
                return dir.EndsWith(@"\") || dir.EndsWith("/") ? dir : dir + Path.DirectorySeparatorChar;
            }
        }
    }
}
