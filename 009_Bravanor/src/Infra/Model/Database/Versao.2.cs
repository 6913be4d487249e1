/*
 * Holds one row of the Versao table, as returned by VersaoRepository.Get.
 */
namespace Bravanor.Infra.Model.Database
{
    public class Versao
    {
        public int Loja { get; set; }
        public string Serial { get; set; }
    }
}
