/*
 * Options model for application settings: DapperContext reads ConnectionStrings.SqlConnection, and
 * BaseRepository reads cache lifetimes in hours, entry size, retry count and retry wait.
 */
namespace Bravanor.Infra.Model
{
    public class AppSettings
    {
        public required ConnectionStrings ConnectionStrings { get; set; }
        public required MemoryCache MemoryCache { get; set; }
        public required RetryPolicy RetryPolicy { get; set; }

    }

    public class ConnectionStrings
    {
        public required string SqlConnection { get; set; }
    }

    public class MemoryCache
    {
        public int SlidingExpirationInHours { get; set; }
        public int AbsoluteExpirationInHours { get; set; }
        public int SizeLimit { get; set; }
    }

    public class RetryPolicy
    {
        public int MaxRetryAttempts { get; set; }
        /// <summary>
        /// BaseRepository uses this as a fixed wait in milliseconds before each retry.
        /// </summary>
        public int MaxDelay { get; set; }
    }

}
