/*
 * Maps one ConfigPostos row, a setting identified by posto, seccao and chave, and lists section
 * names as constants; the repository's OPCOES literal equals ConfigPostoSeccao.OPCOES.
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
    /// <summary>
    /// Queries compare seccao by value, so these strings must match the stored text exactly, spaces
    /// included, as in IMPRESSORA DE PEDIDOS.
    /// </summary>
    public static class ConfigPostoSeccao
    {
        public const string BALANCA = "BALANCA";
        public const string BIOMETRIA = "BIOMETRIA";
        public const string ESL = "ESL";
        public const string ETIQUETAS = "ETIQUETAS";
        public const string GLOBAL = "GLOBAL";
        public const string IMPRESSORA = "IMPRESSORA";
        public const string IMPRESSORA_DE_PEDIDOS = "IMPRESSORA DE PEDIDOS";
        public const string LEVOO = "LEVOO";
        public const string MYGON = "MYGON";
        public const string OPCOES = "OPCOES";
        public const string PAGAMENTOS = "PAGAMENTOS";
        public const string RESERVAS = "RESERVAS";
    }

}
