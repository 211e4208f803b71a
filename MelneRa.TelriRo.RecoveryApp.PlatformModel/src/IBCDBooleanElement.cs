/*
 * Exposes the true or false value carried by a boolean boot configuration element.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDBooleanElement
	{
		bool Value { get; }
	}
}
