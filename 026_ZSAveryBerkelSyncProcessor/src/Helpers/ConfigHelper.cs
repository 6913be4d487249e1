/*
 * Reads and writes the two paths stored in section "Configuração" of ZSAveryBerkelSync.ini, using
 * a new IniFileHelper on each call.
 */
using ZSAveryBerkelSync.Processor.Model;

namespace ZSAveryBerkelSync.Processor.Helpers
{
  public class ConfigHelper
  {
    public static ConfigIni LoadConfig()
    {
      // An absent key yields the empty default.
      IniFileHelper iniFileHelper = new IniFileHelper("ZSAveryBerkelSync.ini");

      ConfigIni config = new ConfigIni
      {
        PathFiles = iniFileHelper.ReadValue("Configuração", "Ficheiros Avery Berkel", ""),
        PathXDL = iniFileHelper.ReadValue("Configuração", "XDL", "")
      };

      return config;
    }

    public static bool SaveConfig(ConfigIni config)
    {
      IniFileHelper iniFileHelper = new IniFileHelper("ZSAveryBerkelSync.ini");

      // The && short-circuits: if the first write fails, XDL is not written and false is returned.
      return iniFileHelper.WriteValue("Configuração", "Ficheiros Avery Berkel", config.PathFiles) &&
             iniFileHelper.WriteValue("Configuração", "XDL", config.PathXDL);
    }


  }
}
