/*
 * Names the Seccao values stored in ConfigPostos; ConfigPostosRepository reads and writes only
 * OPCOES. Queries compare these strings with the stored column, so their text, including the
 * spaces in IMPRESSORA DE PEDIDOS, must match existing rows.
 */
namespace Bravanor.Model.Database
{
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
