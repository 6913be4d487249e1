/*
 * Loads the version record and returns its store with the serial passed through
 * ZSCryptography.HexToStr and Decrypt.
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
		// Blocks on the repository task until the record arrives.
		var Versao = _repo.Get().Result;
		return new VersaoDto
		{
			Loja = Versao.Loja,
			Serial = ZSCryptography.Decrypt(ZSCryptography.HexToStr(Versao.Serial), 170),
		};
	}
}
