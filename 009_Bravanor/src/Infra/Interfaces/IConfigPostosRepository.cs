/*
 * Contract for reading and writing a posto's options as key/value pairs, implemented by
 * ConfigPostosRepository over the OPCOES section.
 */
using Bravanor.Model.Database;

namespace Bravanor.Infra.Interfaces
{
    public interface IConfigPostosRepository
    {
        Task<Dictionary<string, string>> GetAllOpcoes(int posto);

        Task<Dictionary<string, string>> GetOpcoesByKeys(int posto, List<string> chaves);

        Task Update(int posto, string chave, string valor);

        Task UpdateOrInsert(int posto, string chave, string valor);
    }
}
