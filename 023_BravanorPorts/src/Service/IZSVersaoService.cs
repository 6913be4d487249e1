/*
 * Contract that loads a VersaoDto through LoadVersao.
 */
using System.Runtime.InteropServices;
using Bravanor.Infra.Model;

namespace Bravanor.Ports.Service;

[Guid("7DA0F0D3-909E-404B-8C83-9790061165D3")]
public interface IZSVersaoService
{
    public VersaoDto LoadVersao();
}
