/*
 * Contract for per-posto options as chave-valor strings: async read-all, update and upsert, plus a
 * synchronous lookup of chosen keys.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bravanor.Infra.Interfaces
{
    public interface IConfigPostosRepository
    {
        Task<Dictionary<string, string>> GetAllOpcoes(int posto);
        Task Update(int posto, string chave, string valor);

        Task UpdateOrInsert(int posto, string chave, string valor);

        Dictionary<string, string> GetOpcoesByKeys(int posto, List<string> chaves);
    }
}
