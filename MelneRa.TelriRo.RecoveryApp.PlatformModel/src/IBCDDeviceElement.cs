/*
 * Element whose value is a boot device rather than a simple value.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDDeviceElement
	{
		IBCDDevice Value { get; }
	}
}
