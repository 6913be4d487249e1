/*
 * One ConfigPostos row: a string Valor stored under a Chave within a Seccao for one Posto.
 */
namespace Bravanor.Model.Database
{
    public class ConfigPosto
    {
        public int Id { get; set; }
        public int Posto { get; set; }
        public string Seccao { get; set; }
        public string Chave { get; set; }
        public string Valor { get; set; }
    }
}
