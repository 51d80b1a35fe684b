using System.Web;

namespace MinerMonitorApp
{
    public class CacheHelper
    {
        /// <summary>
        /// 存储缓存(key存在时会覆盖原来的，不存在时添加)
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void Set(string key, object value)
        {
            // Null values are never stored, because Contains treats a null from Get as a missing
            // key.
            if (value != null)
                HttpRuntime.Cache.Insert(key, value);//插入
        }

        /// <summary>
        /// 获取缓存(若为获取到请获取实例后转型)
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static object Get(string key)
        {
            return HttpRuntime.Cache.Get(key);
        }

        /// <summary>
        /// 移除单个key
        /// </summary>
        /// <param name="key"></param>
        public static void Remove(string key)
        {
            if (Contains(key))
                HttpRuntime.Cache.Remove(key);
        }

        /// <summary>
        /// 检查某个key是否存在缓存中
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool Contains(string key)
        {
            // A key counts as present only while it holds a non-null value in the process-wide
            // runtime cache.
            return HttpRuntime.Cache.Get(key) != null;
        }

    }
}
