/*
 * Contract for reading a Versao record, implemented by VersaoRepository.
 */
using Bravanor.Infra.Model.Database;

namespace Bravanor.Infra.Interfaces
{
    public interface IVersaoRepository
    {
        Task<Versao> Get();
    }
}
