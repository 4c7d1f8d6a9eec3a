/*
 * Caches method results in the process-wide MemoryCache, keyed by the service type name, the
 * method name and a SHA-256 hash of the JSON-serialized parameters. Values are deep-copied through
 * a JSON round trip both when stored and when read. Because of this, neither the caller's original
 * object nor any returned copy can change the cached entry. AddToCache skips zero timeouts and
 * null values, and it logs storage failures instead of throwing them. GetFromCache returns null on
 * a miss, so callers fall back to invoking the method and then calling AddToCache.
 */
using Newtonsoft.Json;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Utilities;
using System;
using System.Reflection;
using System.Runtime.Caching;
using System.Security.Cryptography;

namespace Telsarel.Libraries.Caching
{
    public class MethodCache
    {
        #region Member Variables
        /// <summary>
        /// MemoryCache.Default is shared by the whole process, so separate MethodCache instances
        /// read and overwrite each other's entries whenever their keys match.
        /// </summary>
        private readonly MemoryCache _cache = MemoryCache.Default;
        private const char CACHE_KEY_SEPARATOR = '.';
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Private Methods
        private object DeepCopyObject(Type t, object o)
        {
            // The copy holds only what Json.NET serializes and can rebuild as type t; members it
            // skips come back with default values.
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(o), t);
        }
        #endregion

        #region Public Methods
        public object GetFromCache(Type serviceType, string methodName, (string key, dynamic value)[] parameters)
        {
            var cachedResult = _cache.Get(GenerateCacheKey(serviceType, methodName, parameters), null);
            if (cachedResult != null)
            {
                // A fresh copy is returned on every hit, so callers may modify the result without
                // altering the stored entry.
                return DeepCopyObject(cachedResult.GetType(), cachedResult);
            }

            return null;
        }

        public void AddToCache(Type serviceType, string methodName, (string key, dynamic value)[] parameters, object value, int cacheTimeout)
        {
            // The timeout is in seconds, and exactly zero means "do not cache"; see
            // GetCacheExpireDateTimeOffset for how the other values are used.
            if (cacheTimeout == 0)
            {
                Logger.Info("cacheTimeout is zero. Will not cache this item.");
                return;
            }
            else
            {
                if (value == null)
                {
                    Logger.Info("Value is null. MemoryCache does not allow a null value to be cached.");
                    return;
                }

                var cacheKey = GenerateCacheKey(serviceType, methodName, parameters);

                Logger.Info($"Adding to Bayonet cache: " +
                            $"ServiceContract={serviceType.Name}, " +
                            $"MethodName={methodName}, " +
                            $"Key={cacheKey}, " +
                            $"Timeout={cacheTimeout}");

                try
                {
                    // The value is copied before it is stored, so changes the caller later makes
                    // to its own object do not reach the cache; serialization errors are caught
                    // below.
                    var cacheItem = DeepCopyObject(value.GetType(), value);
                    _cache.Set(cacheKey, cacheItem, GetCacheExpireDateTimeOffset(cacheTimeout));
                }
                catch (Exception e)
                {
                    // Don't throw an exception, as caching is a best effort operation and should not fail requests
                    Logger.Warn($"Unable to cache entry. Will continue processing, since caching is a best effort operation. " +
                                $"ServiceContract={serviceType.Name}, " +
                                $"MethodName={methodName}, " +
                                $"Key={cacheKey}, " +
                                $"Timeout={cacheTimeout}", e);
                }
            }
        }

        private string GenerateCacheKey(Type serviceType, string methodName, (string key, dynamic value)[] parameters)
        {
            string serializedCallKey = null;
            try
            {
                // Identical parameter arrays, with the same order, names and values, serialize to
                // the same JSON and therefore produce the same key. Hashing keeps the key length
                // fixed: 32 hash bytes become 44 Base64 characters, giving keys like
                // "OrderService.GetOrder.<44 chars>".
                byte[] serializedCallBytes = JsonConvert.SerializeObject(parameters).ToByteArray();
                string serializedCallHash = Convert.ToBase64String(SHA256.Create().ComputeHash(serializedCallBytes));

                serializedCallKey = serviceType.Name + CACHE_KEY_SEPARATOR + methodName + CACHE_KEY_SEPARATOR + serializedCallHash;
                Logger.Info($"Generated cache key: {serializedCallKey}");
            }
            catch (Exception e)
            {
                Logger.Error("Error generating the cache key", e);
            }
            // Stays null if serialization or hashing threw.
            return serializedCallKey;
        }

        private DateTimeOffset GetCacheExpireDateTimeOffset(int cacheTimeout)
        {
            // The expiry is absolute, counted from now in UTC; for example, a timeout of 300
            // expires the entry five minutes after it is added.
            return new DateTimeOffset(DateTime.UtcNow.AddSeconds(cacheTimeout));
        }
        #endregion
    }
}
