/*
 * Element whose value is an array of boot configuration object references.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDObjectListElement
	{
		IBCDObject[] Value { get; }
	}
}
