/*
 * Loads the stored version record from the repository and returns its store field plus the serial,
 * converted from hex and then decrypted.
 */
using Bravanor.Commons;
using Bravanor.Infra.Interfaces;
using Bravanor.Infra.Model;
using Bravanor.Ports.Service;
namespace Bravanor.Adapters.Versao;

public class ZSVersaoService : IZSVersaoService
{
    private IVersaoRepository _repo;

    public ZSVersaoService(IVersaoRepository repo)
    {
        _repo = repo;
    }

    public VersaoDto LoadVersao()
    {
        // Result blocks the caller until the repository task finishes loading the record.
        Bravanor.Infra.Model.Database.Versao retorno = _repo.Get().Result;
        return new VersaoDto()
        {
            Loja = retorno.Loja,
            Serial = ZSCryptography.Decrypt(ZSCryptography.HexToStr(retorno.Serial), 170)
        };
    }
}
