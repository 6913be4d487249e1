/*
 * Gives repositories a shared IMemoryCache, with expiration, priority and entry size taken from
 * AppSettings, and a Polly retry policy for SqlException. Subclasses read through the cache with
 * GetOrCreateCache and remove their own keys after writing. The settings are read once, in the
 * constructor, so a change in configuration reaches only repositories built afterwards.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Polly;
using Bravanor.Infra.Interfaces;
using Polly.Retry;
using AppSettings = Bravanor.Infra.Model.AppSettings;
using Bravanor.Infra.Context;
using Bravanor.Infra.Model;

namespace Bravanor.Infra.Repositories
{
    public class BaseRepository
    {
        private readonly AppSettings _configuration;
        protected IMemoryCache _cache;
        protected readonly AsyncRetryPolicy _retryPolicy;

        /// <summary>
        /// The constructor always overwrites these initial values, so the configured MemoryCache
        /// settings are the ones that take effect.
        /// </summary>
        private readonly TimeSpan _slidingExpiration = TimeSpan.FromHours(1);
        private readonly TimeSpan _absoluteExpiration = TimeSpan.FromHours(24);
        private readonly CacheItemPriority _priority = CacheItemPriority.Normal;
        private readonly long _size = 1024;


        public BaseRepository(IOptions<AppSettings> configuration, IMemoryCache cache)
        {
            _cache = cache;
            _configuration = configuration.Value;
            _slidingExpiration = TimeSpan.FromHours(_configuration.MemoryCache.SlidingExpirationInHours);
            _absoluteExpiration = TimeSpan.FromHours(_configuration.MemoryCache.AbsoluteExpirationInHours);
            _size = _configuration.MemoryCache.SizeLimit;
            // Retries only SqlException, at most MaxRetryAttempts times, waiting the same MaxDelay
            // milliseconds before each retry: 3 and 200 give at most 4 runs with 200 ms waits.
            _retryPolicy = Policy.Handle<SqlException>().WaitAndRetryAsync(_configuration.RetryPolicy.MaxRetryAttempts, retryAttempt => TimeSpan.FromMilliseconds(_configuration.RetryPolicy.MaxDelay));
        }

        public void SetCache<TItem>(object key, TItem value)
        {
            // A zero or negative configured hour value makes these setters throw
            // ArgumentOutOfRangeException when an entry is stored, not when the repository is
            // built.
            MemoryCacheEntryOptions cacheEntryOptions = new MemoryCacheEntryOptions()
                .SetSlidingExpiration(_slidingExpiration)
                .SetAbsoluteExpiration(_absoluteExpiration)
                .SetPriority(_priority)
                .SetSize(_size);

            _cache.Set(key, value, cacheEntryOptions);
        }

        public async Task<T> GetOrCreateCache<T>(string key, Func<Task<T>> getItemCallback)
        {
            MemoryCacheEntryOptions cacheEntryOptions = new MemoryCacheEntryOptions()
                .SetSlidingExpiration(_slidingExpiration)
                .SetAbsoluteExpiration(_absoluteExpiration)
                .SetPriority(_priority)
                .SetSize(_size);

            // On a miss, the callback runs and its result, even null, is stored; on a hit, the
            // callback is not called again until the entry expires, by sliding or absolute time,
            // or is removed.
            if (!_cache.TryGetValue(key, out T? result))
            {
                result = await getItemCallback();

                _cache.Set(key, result, cacheEntryOptions);
            }

            return result;
        }
    }
}
