/*
 * Exposes an integer element's value as an unsigned 64-bit number.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDIntegerElement
	{
		ulong Value { get; }
	}
}
