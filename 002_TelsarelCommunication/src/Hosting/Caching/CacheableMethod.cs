using System;
using System.Configuration;

namespace Telsarel.Communication.Hosting.Caching
{
    /// <summary>
    /// A service operation whose proxy results may be cached. Cacheable methods are named in the
    /// Bayonet settings: appSetting "Bayonet:CacheTimeout:{ServiceContract}.{Method}" holds the
    /// timeout in seconds. The results go to Telsarel.Libraries.Caching.MethodCache.
    /// </summary>
    public class CacheableMethod
    {
        public const string CACHE_TIMEOUT_SETTING_NAME_PREFIX = Settings.BAYONET_SETTING_PREFIX + "CacheTimeout:";

        public int CacheTimeout { get; set; }

        /// <summary>
        /// Returns null when the method has no cache timeout setting.
        /// </summary>
        public static CacheableMethod GetCacheableMethod(Type serviceInterface, string methodName)
        {
            int cacheTimeout;
            var setting = ConfigurationManager.AppSettings[CACHE_TIMEOUT_SETTING_NAME_PREFIX + serviceInterface.Name + "." + methodName];
            return int.TryParse(setting, out cacheTimeout) ? new CacheableMethod { CacheTimeout = cacheTimeout } : null;
        }
    }
}
