/*
 * Reads the Versao table without caching and returns its first row, or null when the table is
 * empty.
 */
using Dapper;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System.Data;
using Bravanor.Infra.Context;
using Bravanor.Infra.Interfaces;
using Bravanor.Infra.Model.Database;

namespace Bravanor.Infra.Repositories
{
    public class VersaoRepository : BaseRepository, IVersaoRepository
    {
        private readonly DapperContext _context;
        private readonly string _queryBase = $"SELECT * FROM Versao";

        public VersaoRepository(DapperContext context, IMemoryCache cache, IOptions<Model.AppSettings> configuration) : base(configuration, cache)
        {
            _context = context;
        }

        /// <summary>
        /// Obter a Versao
        /// </summary>
        /// <returns></returns>
        public async Task<Versao?> Get()
        {
            using IDbConnection connection = _context.CreateConnection();
            // The query has no ORDER BY, so with several rows the database decides which comes
            // first. Dapper opens and closes the connection around the call.
            return (await connection.QueryAsync<Versao>(_queryBase)).FirstOrDefault();
        }
    }
}
