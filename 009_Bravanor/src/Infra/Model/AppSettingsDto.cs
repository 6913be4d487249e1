/*
 * Binds the application settings: the SQL connection string read by DapperContext, cache timings
 * in hours with an entry size, and a retry count with a fixed delay in milliseconds used by
 * BaseRepository.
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
        public required String SqlConnection { get; set; }
    }

    public class MemoryCache
    {
        public Int32 SlidingExpirationInHours { get; set; }
        public Int32 AbsoluteExpirationInHours { get; set; }
        public Int32 SizeLimit { get; set; }
    }

    public class RetryPolicy
    {
        public Int32 MaxRetryAttempts { get; set; }
        public Int32 MaxDelay { get; set; }
    }
}
