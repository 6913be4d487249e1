/*
 * Reads the Versao table through Dapper and returns its first row as a Versao, or null when the
 * table is empty. The result is never cached, so each call queries the database.
 */
using Dapper;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Bravanor.Commons;
using Bravanor.Infra.Context;
using Bravanor.Infra.Interfaces;
using Bravanor.Infra.Model;
using Bravanor.Infra.Model.Database;
using Bravanor.Model.Database;

namespace Bravanor.Infra.Repositories
{
    public class VersaoRepository : BaseRepository, IVersaoRepository
    {
        private readonly DapperContext _context;

        private readonly string _queryBase = @"SELECT * FROM Versao";

        public VersaoRepository(DapperContext context, IMemoryCache cache, IOptions<AppSettings> configuration) : base(configuration, cache)
        {
            _context = context;
        }

        public async Task<Versao?> Get()
        {
            string? query = _queryBase;

            using (var connection = _context.CreateConnection())
            {
                // The query has no ORDER BY, so when the table has several rows, which one comes
                // first is up to the server.
                var versao = await connection.QueryAsync<Versao>(query, null);

                return versao.FirstOrDefault();
            }
        }
    }
}
