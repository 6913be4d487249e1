/*
 * Contract for reading the Versao record, null when none exists.
 */
using System.Threading.Tasks;
using Bravanor.Infra.Model.Database;

namespace Bravanor.Infra.Interfaces
{
    public interface IVersaoRepository
    {
        Task<Versao?> Get();
    }
}
