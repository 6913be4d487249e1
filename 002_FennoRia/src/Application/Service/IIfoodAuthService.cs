namespace FennoRia.Application.Service
{
    /// <summary>
    /// Shared token source. Refresh replaces the token and GetToken reads it.
    /// </summary>
    public interface IIfoodAuthService
    {
        /// <summary>
        /// Atualizar token
        /// </summary>
        void Refresh();

        /// <summary>
        /// Pegar o token atual
        /// </summary>
        string GetToken();
    }
}
