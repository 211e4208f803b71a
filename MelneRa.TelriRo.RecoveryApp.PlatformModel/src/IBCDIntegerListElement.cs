/*
 * Exposes an integer list element's values as an array of unsigned 64-bit numbers.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDIntegerListElement
	{
		ulong[] Value { get; }
	}
}
