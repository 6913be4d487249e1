/*
 * Builds the SQL Server connection string once, replacing the configured password with its decoded
 * form, and hands out new connections that use it.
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
            _connectionString = configuration.Value.ConnectionStrings.SqlConnection;

            var builder = new SqlConnectionStringBuilder(_connectionString);
            string passWDcrypt = builder.Password;
            // The configured Password value goes through ZSCryptography.HexToStr and then
            // ZSCryptography.Decrypt with 170, and the result becomes the password that is used.
            passWDcrypt = ZSCryptography.Decrypt(ZSCryptography.HexToStr(passWDcrypt), 170);

            // A fresh builder over the original string keeps every other setting and changes only
            // the password.
            builder = new SqlConnectionStringBuilder(_connectionString) { Password = passWDcrypt };
            // CreateConnection returns a new, unopened SqlConnection on this string each time, and
            // the caller disposes it.
            _connectionString = builder.ToString();
        }

        // Método para criar e retornar a conexão
        public IDbConnection CreateConnection()
            => new SqlConnection(_connectionString);

    }
}
