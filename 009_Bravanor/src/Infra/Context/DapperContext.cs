/*
 * Builds a SQL Server connection string once from configuration, with its Password replaced by the
 * value ZSCryptography returns, and hands out SqlConnection objects that use that string.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using System.Data;
using Bravanor.Commons;
using Bravanor.Infra.Model;

namespace Bravanor.Infra.Context
{
    public class DapperContext
    {
        private readonly string _connectionString;

        public DapperContext(IOptions<AppSettings> configuration)
        {
            // This field holds the configured string only until the rebuilt one overwrites it
            // below.
            _connectionString = configuration.Value.ConnectionStrings.SqlConnection;

            var builder = new SqlConnectionStringBuilder(_connectionString);

            var password = builder.Password;
            password = ZSCryptography.Decrypt(ZSCryptography.HexToStr(password), 170);

            // Parsing the configured string again keeps every other keyword as configured and
            // changes only Password.
            builder = new SqlConnectionStringBuilder(_connectionString)
            {
                Password = password
            };

            _connectionString = builder.ToString();
        }

        public IDbConnection CreateConnection()
        {
            // Each call returns a new, unopened connection that the caller disposes; Dapper opens
            // and closes a closed connection around each query.
            return new SqlConnection(_connectionString);
        }
    }
}
