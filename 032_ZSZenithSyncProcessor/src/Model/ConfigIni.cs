/*
 * Holds the configured .dat import folder and the path of the encrypted connection file.
 */
namespace ZSZenithSync.Processor.Model;

public class ConfigIni
{
  public string PathFiles { get; set; }
  public string PathXDL { get; set; }
}
