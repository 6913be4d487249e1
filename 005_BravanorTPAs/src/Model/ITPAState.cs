namespace Bravanor.TPAs.Model
{
    /// <summary>
    /// Interface de comunicação para dados relacionados com a trnasação
    /// </summary>
    public interface ITPAState
    {
        /// <summary>
        /// Identificador da transação. Usado como PID
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Recebe por referencia o link para a SDK do TPA utilizado
        /// Será sempre interpretado como <seealso cref="IntPtr"/> para SDKs de 32bit
        /// ou tomara o valor de <seealso cref="IntPtr"/> para transações em SDKs de 64bit
        /// </summary>
        object SDK { get; set; }

        /// <summary>
        /// Comunica a Recepção do pedido de transação
        /// </summary>
        void Received();

        /// <summary>
        /// Comunica que a transação esta em processamento
        /// </summary>
        /// <param name="message">Mensagem a enviar para o front</param>
        void Processing(string message);

        /// <summary>
        /// Comunica o sucesso da transação
        /// </summary>
        /// <param name="message">Mensagem a enviar para o front</param>
        void Success(string message);

        /// <summary>
        /// Comunica a falha da transação
        /// </summary>
        /// <param name="message">Mensagem a enviar para o front</param>
        void Failure(string message);

        /// <summary>
        /// Guarda a via de impressão para o estabelecimento
        /// </summary>
        /// <param name="merchantReceipt">Conteudo da via de impressão do estabelecimento</param>
        /// <returns></returns>
        ITPAState SetMerchantReceipt(string merchantReceipt);

        /// <summary>
        /// Guarda a via de impressão para o cliente
        /// </summary>
        /// <param name="customerReceipt">Conteudo da via de impressão do cliente</param>
        /// <returns></returns>
        ITPAState SetCustomerReceipt(string customerReceipt);

        /// <summary>
        /// Guarda outro tipo de conteudo (n usado nas campainhas atuais)
        /// </summary>
        /// <param name="content">Conteudo genérico</param>
        /// <returns></returns>
        ITPAState SetContent(string content);

        /// <summary>
        /// Limpa todo o conteudo
        /// </summary>
        /// <returns></returns>
        ITPAState ClearContent();
    }
}
