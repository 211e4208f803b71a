/*
 * Holds an NT device name that callers can both read and set.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface INTDevice
	{
		// Properties
		string Name { get; set; }
	}
}
