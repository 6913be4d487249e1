/*
 * Reads and writes ConfigPostos rows of the OPCOES section for one posto through Dapper. Each call
 * opens its own connection from DapperContext. GetAllOpcoes returns every chave-valor pair of the
 * section and keeps the dictionary in the shared memory cache per posto. GetOpcoesByKeys returns
 * only the requested keys and does not cache. Update changes an existing value, while
 * UpdateOrInsert adds the row when the update affected none.
 */
using Dapper;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System.Data;
using Bravanor.Infra.Context;
using Bravanor.Infra.Interfaces;
using Bravanor.Model.Database;

namespace Bravanor.Infra.Repositories
{
    public class ConfigPostosRepository : BaseRepository, IConfigPostosRepository
    {
        private readonly DapperContext _context;
        /// <summary>
        /// Each read appends its WHERE clause to this SELECT, and filter values are passed as
        /// parameters, never spliced into the text.
        /// </summary>
        private readonly string _queryBase = $"SELECT * FROM ConfigPostos";

        public ConfigPostosRepository(
            DapperContext context,
            IMemoryCache cache, 
            IOptions<Model.AppSettings> configuration
        ) 
        : base(configuration, cache)
        {
            _context = context;
        }

        /// <summary>
        /// Get Config for specific posto
        /// </summary>
        /// <param name="posto"></param>
        /// <param name="seccao"></param>
        /// <param name="chave"></param>
        /// <returns></returns>
        private async Task<ConfigPosto?> GetConfig(int posto, string seccao, string chave)
        {
            var query = $"{_queryBase} where posto = @posto and seccao = @seccao and chave = @chave";
            {
                using IDbConnection connection = _context.CreateConnection();
                // Returns the first matching row, or null when none matches.
                return (await connection.QueryAsync<ConfigPosto>(query, new { posto, seccao, chave })).FirstOrDefault();
            }
        }

        /// <summary>
        /// Get All Opcoes for specific posto
        /// </summary>
        /// <param name="posto"></param>
        /// <returns></returns>
        public async Task<Dictionary<string, string>> GetAllOpcoes(int posto)
        {
            var seccao = "OPCOES";
            // There is one cache entry per posto; for example, posto 5 gives the key
            // ConfigPostosRepository_GetAllOpcoes5. The database is read only on a cache miss.
            var cacheKey = $"{nameof(ConfigPostosRepository)}_{nameof(GetAllOpcoes)}{posto}";
            return await GetOrCreateCache(cacheKey, () => GetInternalWithPost(posto, seccao.ToString()));
        }

        private async Task<Dictionary<string, string>> GetInternalWithPost(int posto, string seccao)
        {
            var query = $"{_queryBase} where posto = @posto and seccao = @seccao";
            {

                using IDbConnection connection = _context.CreateConnection();
                // ToDictionary keys by Chave, so two rows with the same chave in the section make
                // this throw. A posto with no rows yields an empty dictionary, which is cached
                // like any other.
                return connection.Query<ConfigPosto>(query, new { posto, seccao }, buffered: true).ToDictionary(x => x.Chave, x => x.Valor);
            }
        }

        public async Task Update(int posto, string chave, string valor)
        {
            var query = "UPDATE ConfigPostos SET valor = @valor WHERE posto = @posto and seccao = @seccao and chave = @chave";

            var parameters = new DynamicParameters();
            parameters.Add("posto", posto, DbType.String);
            // The section is fixed to OPCOES, so settings in other sections cannot be changed
            // here.
            parameters.Add("seccao", "OPCOES", DbType.String);
            parameters.Add("valor", valor, DbType.String);
            parameters.Add("chave", chave, DbType.String);

            using IDbConnection connection = _context.CreateConnection();
            // If no row matches posto, section and chave, nothing changes and no error is raised.
            await connection.ExecuteAsync(query, parameters);
        }

        public async Task UpdateOrInsert(int posto, string chave, string valor)
        {
            var query = "UPDATE ConfigPostos SET valor = @valor WHERE posto = @posto and seccao = @seccao and chave = @chave";

            var parameters = new DynamicParameters();
            parameters.Add("posto", posto, DbType.String);
            parameters.Add("seccao", "OPCOES", DbType.String);
            parameters.Add("valor", valor, DbType.String);
            parameters.Add("chave", chave, DbType.String);

            using IDbConnection connection = _context.CreateConnection();
            // Execute returns the affected row count, and 0 means the key does not exist yet, so
            // the same parameters feed an INSERT. Both statements run on one connection without a
            // transaction.
            if (connection.Execute(query, parameters) == 0)
            {
                var queryInsert = "INSERT INTO ConfigPostos (posto, seccao, chave, valor) VALUES (@posto, @seccao, @chave, @valor)";
                connection.Execute(queryInsert, parameters);
            }
        }

        public Dictionary<string, string> GetOpcoesByKeys(int posto, List<string> chaves)
        {
            // Dapper expands @chaves into one parameter per list entry. Requested keys without a
            // row are simply absent from the result, and an empty list gives an empty dictionary.
            var query = $"{_queryBase} where posto = @posto and seccao = @seccao and chave in @chaves";
            var seccao = "OPCOES";
            using IDbConnection connection = _context.CreateConnection();
            // Every call reads the database, and duplicate chave rows make ToDictionary throw, as
            // in GetInternalWithPost.
            return connection.Query<ConfigPosto>(query, new { posto, seccao, chaves }, buffered: true).ToDictionary(x => x.Chave, x => x.Valor);
        }
    }
}
