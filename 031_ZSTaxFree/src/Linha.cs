/*
 * One item of a sale; SendTaxFreeSale copies all six fields into a service check line, with
 * descricao becoming the line's name.
 */
using System;
using System.Runtime.InteropServices;

namespace ZSTaxFree
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3C7F181A-0476-45D0-87E5-7DE01CB60372")]
    [ComVisible(true)]
    public class Linha
    {
        public string categoria;
        public string descricao;
        public int quantidade;
        public string serial;
        public int tax_percent;
        public double total;

        public Linha()
        {
        }
    }
}
