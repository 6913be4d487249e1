/*
 * Plain data object a COM client passes in to describe one tax-free sale; SendTaxFreeSale copies
 * each field unchanged onto the outgoing check request and turns each linhas entry into one check
 * line.
 */
using System;
using System.Runtime.InteropServices;

namespace ZSTaxFree
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("F5BD7DA1-7D54-4A4B-9A75-909B368C4A1E")]
    [ComVisible(true)]
    public class Documento
    {
        public string numero_doc;
        public string cidade;
        public string pais;
        public string email;
        public string passaporte;
        public string pais_passaporte;
        public string telefone;
        public string morada;
        public string nome;
        public string nif;
        public string data_nascimento;
        public string hash;
        public Linha[] linhas;
    }
}
