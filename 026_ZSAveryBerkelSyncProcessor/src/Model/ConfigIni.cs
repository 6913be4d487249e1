/*
 * Holds the watched import folder path and the encrypted connection-file path.
 */
namespace ZSAveryBerkelSync.Processor.Model
{
  public class ConfigIni
  {
    public string PathFiles { get; set; }
    public string PathXDL { get; set; }
  }
}
