using PrideVia;
using PrideVia.Config;
using PrideVia.Messages;

namespace PrideVia
{
    /// <summary>
    /// Armazena o estado da aplicação (versão da ROM e modelos do equipamento).
    /// </summary>
    public class AppState : IAppState
    {
        public string RomVersion { get; set; }
        public string RBWModel { get; set; }
        public string RCWModel { get; set; }

        /// <summary>
        /// Start with empty strings so readers never get null before the equipment reports its ROM
        /// version and models.
        /// </summary>
        public AppState()
        {
            RomVersion = "";
            RBWModel = "";
            RCWModel = "";
        }

    }
}
