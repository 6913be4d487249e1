/*
 * Holds a settable ROM version and two model strings, each set to an empty string rather than null
 * when constructed.
 */
namespace PrideVia
{
    public class AppState : IAppState
    {
        public string RomVersion { get; set; }
        public string RBWModel { get; set; }
        public string RCWModel { get; set; }

        public AppState()
        {
            RomVersion = "";
            RBWModel = "";
            RCWModel = "";
        }
    }
}
