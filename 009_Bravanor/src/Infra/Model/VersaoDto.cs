/*
 * Carries Loja and Serial, the same two properties as Versao.
 */
namespace Bravanor.Infra.Model
{
    public class VersaoDto
    {
        public int Loja { get; set; }

        public string Serial { get; set; }
    }
}
