namespace Bravanor.TPAs.Revolut
{
    public static class RevolutListErrorCodes
    {
        /// <summary>
        /// A falha ocorre quando a API nao esta ligada ao POSSubsystem
        /// </summary>
        public const int SEM_LIGACAO = 0;

        /// <summary>
        /// A falha ocorre quando algum dos campos de configuração está vazio
        /// </summary>
        public const int SEM_CHAVE = -1;

        /// <summary>
        /// A falha ocorre quando algo corre mal dentro da DLL
        /// </summary>
        public const int ERRO_VALTERO = -2;
    }
}
