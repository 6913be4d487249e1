/*
 * Reads and writes the two ConfigIni paths as the "Ficheiros Zenith" and "XDL" keys of the
 * "Configuração" section in ZSZenithSync.ini, and uses an empty string for any missing key.
 */
using ZSZenithSync.Processor.Model;

namespace ZSZenithSync.Processor.Helpers
{
    public class ConfigHelper
    {
        public static ConfigIni LoadConfig()
        {
            var _iniHelper = new IniFileHelper("ZSZenithSync.ini");
            var config = new ConfigIni();

            config.PathFiles =  _iniHelper.ReadValue("Configuração", "Ficheiros Zenith", "");
            config.PathXDL = _iniHelper.ReadValue("Configuração", "XDL", "");

            return config;
        }

        public static bool SaveConfig(ConfigIni config)
        {
            var _iniHelper = new IniFileHelper("ZSZenithSync.ini");
            // The && stops at the first failed write, so XDL is not written when the path write
            // fails.
            return (_iniHelper.WriteValue("Configuração", "Ficheiros Zenith", config.PathFiles) &&
                    _iniHelper.WriteValue("Configuração", "XDL", config.PathXDL));
        }

    }
}
