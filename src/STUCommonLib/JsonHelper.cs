using Newtonsoft.Json;
using System.IO;

namespace STUCommonLib
{
    public class JsonHelper
    {
        /// <summary>
        /// Reads a JSON file; a missing file gives default(T).
        /// </summary>
        public static T ReadJson<T>(string file)
        {
            if (!File.Exists(file))
                return default(T);
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(file));
        }

        public static void WriteJson<T>(string file, T value)
        {
            File.WriteAllText(file, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
