/*
 * Shared base for repositories. It reads cache lifetimes, entry size and retry settings from
 * AppSettings. It gives subclasses a SqlException retry policy and helpers that store values in
 * the injected IMemoryCache. GetOrCreateCache returns a cached value when present; otherwise it
 * awaits the supplied loader and stores the result. SetCache stores a value unconditionally with
 * the same entry options.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Polly;
using Polly.Retry;

namespace Bravanor.Infra.Repositories
{
    public class BaseRepository
    {
        private readonly Model.AppSettings _configuration;
        protected IMemoryCache _cache;
        protected readonly AsyncRetryPolicy _retryPolicy;
        /// <summary>
        /// The constructor always overwrites these defaults with the configured values.
        /// </summary>
        private readonly TimeSpan _slidingExpiration = TimeSpan.FromHours(1);
        private readonly TimeSpan _absoluteExpiration = TimeSpan.FromHours(24);
        private readonly CacheItemPriority _priority = CacheItemPriority.Normal;
        private readonly long _size = 1024 * 1;

        public BaseRepository(
            IOptions<Model.AppSettings> configuration,
            IMemoryCache cache
        )
        {
            _cache = cache;
            _configuration = configuration.Value;

            // The configured hours must be positive. The entry options reject a zero or negative
            // sliding or relative absolute expiration, so a 0 here makes every SetCache or
            // GetOrCreateCache call throw.
            _slidingExpiration = TimeSpan.FromHours(_configuration.MemoryCache.SlidingExpirationInHours);
            _absoluteExpiration = TimeSpan.FromHours(_configuration.MemoryCache.AbsoluteExpirationInHours);
            _size = _configuration.MemoryCache.SizeLimit;

            // Retries only on SqlException, with a fixed wait of MaxDelay milliseconds. For
            // example, MaxRetryAttempts 3 and MaxDelay 500 allow four executions in all, 500 ms
            // apart. Any other exception passes straight through.
            this._retryPolicy = Policy
                .Handle<Microsoft.Data.SqlClient.SqlException>()
                .WaitAndRetryAsync(_configuration.RetryPolicy.MaxRetryAttempts, _ => TimeSpan.FromMilliseconds(_configuration.RetryPolicy.MaxDelay));
        }

        public void SetCache<TItem>(object key, TItem value)
        {
            var cacheEntryOptions = new MemoryCacheEntryOptions()
                .SetSlidingExpiration(_slidingExpiration)
                .SetAbsoluteExpiration(_absoluteExpiration)
                .SetPriority(_priority)
                .SetSize(_size);

            _cache.Set(key, value, cacheEntryOptions);
        }

        public async Task<T> GetOrCreateCache<T>(string key, Func<Task<T>> getItemCallback)
        {
            var cacheEntryOptions = new MemoryCacheEntryOptions()
                .SetSlidingExpiration(_slidingExpiration)
                .SetAbsoluteExpiration(_absoluteExpiration)
                .SetPriority(_priority)
                .SetSize(_size);

            // A stored value of another type counts as a miss and is overwritten. The lookup and
            // the store are separate steps, so concurrent misses for one key each run the loader
            // and the last store wins. If the loader throws, nothing is cached.
            if (!_cache.TryGetValue(key, out T? item))
            {
                item = await getItemCallback();

                _cache.Set(key, item, cacheEntryOptions);
            }
            return item!;
        }
    }
}
