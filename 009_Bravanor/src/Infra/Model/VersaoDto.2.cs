/*
 * Carries the same Loja and Serial fields as the Versao row model.
 */
namespace Bravanor.Infra.Model
{
    public class VersaoDto
    {
        public int Loja { get; set; }
        public string Serial { get; set; }
    }
}
