/*
 * One row of the Versao table; Dapper fills Loja and Serial by column name.
 */
namespace Bravanor.Infra.Model.Database
{
    public class Versao
    {
        public int Loja { get; set; }

        public string Serial { get; set; }
    }
}
