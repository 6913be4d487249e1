/*
 * Reads and writes per-posto key/value settings in the ConfigPostos table, and its public methods
 * work only on the OPCOES section. GetAllOpcoes caches a posto's whole section under the key from
 * OpcoesKey. Update and UpdateOrInsert remove that key after writing, so the next read reloads
 * from the database. GetOpcoesByKeys always queries the database directly, and each method opens
 * its own connection from DapperContext.
 */
using Dapper;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System.Data;
using Bravanor.Commons;
using Bravanor.Infra.Context;
using Bravanor.Infra.Interfaces;
using Bravanor.Infra.Model;
using Bravanor.Model.Database;

namespace Bravanor.Infra.Repositories
{
    public class ConfigPostosRepository : BaseRepository, IConfigPostosRepository
    {
        private readonly DapperContext _context;

        private readonly string _queryBase = @"SELECT * FROM ConfigPostos";

        public ConfigPostosRepository(DapperContext context, IMemoryCache cache, IOptions<AppSettings> configuration) : base(configuration, cache)
        {
            _context = context;
        }

        #region Métodos privados
        /// <summary>
        /// Returns the row for this posto, section and key, or null when none matches; with several
        /// matches, it returns whichever one the server sends first.
        /// </summary>
        private async Task<ConfigPosto?> GetConfig(int posto, string seccao, string chave)
        {
            string? query = _queryBase + " where posto = @posto and seccao = @seccao and chave = @chave";

            using (var connection = _context.CreateConnection())
            {
                var config = await connection.QueryAsync<ConfigPosto>(query, new { posto, seccao, chave });

                return config.FirstOrDefault();
            }
        }
        #endregion

        public async Task<Dictionary<string, string>> GetAllOpcoes(int posto)
        {
            string seccao = ConfigPostoSeccao.OPCOES;
            var key = OpcoesKey(posto);

            // For posto 5 the cache key is "ConfigPostosRepository_GetAllOpcoes5"; the first call
            // loads the section, and later calls return the cached dictionary until it expires or
            // a write removes it.
            return await GetOrCreateCache(key, () => GetInternalWithPost(posto, seccao.ToString()));
        }

        // The cache key of a posto's options, which the writes below remove.
        private static string OpcoesKey(int posto) => $"ConfigPostosRepository_GetAllOpcoes{posto}";

        private async Task<Dictionary<string, string>> GetInternalWithPost(int posto, string seccao)
        {
            string? query = _queryBase + " where posto = @posto and seccao = @seccao";

            using (var connection = _context.CreateConnection())
            {
                var config = await connection.QueryAsync<ConfigPosto>(query, new { posto, seccao });

                // ToDictionary throws when two rows share a Chave, so the section must hold each
                // key at most once per posto.
                return config.ToDictionary(x => x.Chave, x => x.Valor);
            }
        }

        public async Task Update(int posto, string chave, string valor)
        {
            // When no row matches, nothing is written and the zero affected-row count is ignored.
            string? query = "UPDATE ConfigPostos SET valor = @valor WHERE posto = @posto and seccao = @seccao and chave = @chave";

            var parameters = new DynamicParameters();
            parameters.Add("posto", posto, DbType.String);
            parameters.Add("seccao", ConfigPostoSeccao.OPCOES, DbType.String);
            parameters.Add("valor", valor, DbType.String);
            parameters.Add("chave", chave, DbType.String);

            using (IDbConnection connection = _context.CreateConnection())
            {
                await connection.ExecuteAsync(query, parameters);
            }
            // Removal runs only after the write succeeds; if ExecuteAsync throws, the cached
            // dictionary stays.
            _cache.Remove(OpcoesKey(posto));
        }

        public async Task UpdateOrInsert(int posto, string chave, string valor)
        {
            string? query = "UPDATE ConfigPostos SET valor = @valor WHERE posto = @posto and seccao = @seccao and chave = @chave";

            var parameters = new DynamicParameters();
            parameters.Add("posto", posto, DbType.String);
            parameters.Add("seccao", ConfigPostoSeccao.OPCOES, DbType.String);
            parameters.Add("valor", valor, DbType.String);
            parameters.Add("chave", chave, DbType.String);

            using (IDbConnection connection = _context.CreateConnection())
            {
                var result = await connection.ExecuteAsync(query, parameters);

                // Zero affected rows means no row exists for this posto, section and key, so the
                // same four parameters are used again to insert one on the same connection.
                if(result == 0)
                {                    
                    await connection.ExecuteAsync("INSERT INTO ConfigPostos (posto, seccao, chave, valor) VALUES (@posto, @seccao, @chave, @valor)", parameters);
                }
            }
            _cache.Remove(OpcoesKey(posto));
        }

        public async Task<Dictionary<string, string>> GetOpcoesByKeys(int posto, List<string> chaves)
        {
            // Dapper expands @chaves into one parameter per list item; keys with no row are left
            // out of the result, and duplicate stored keys make ToDictionary throw.
            string? query = _queryBase + " where posto = @posto and seccao = @seccao and chave in @chaves";
            string seccao = ConfigPostoSeccao.OPCOES;

            using (IDbConnection connection = _context.CreateConnection())
            {
                var config = await connection.QueryAsync<ConfigPosto>(query, new { posto, seccao, chaves });

                return config.ToDictionary(x => x.Chave, x => x.Valor);
            }
        }
    }
}
