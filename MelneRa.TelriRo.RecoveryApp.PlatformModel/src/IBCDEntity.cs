/*
 * Exposes the boot configuration store associated with the implementing type.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDEntity
	{
		IBCDStore BCDStore { get; }
	}
}
