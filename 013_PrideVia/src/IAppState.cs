/*
 * Declares three readable and writable string properties that hold shared application state.
 */
namespace PrideVia
{
	public interface IAppState
	{
		string RomVersion { get; set; }
		string RBWModel { get; set; }
		string RCWModel { get; set; }
	}
}
