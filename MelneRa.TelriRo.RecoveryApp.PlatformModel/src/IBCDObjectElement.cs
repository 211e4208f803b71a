/*
 * Element whose value refers to another boot configuration object.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDObjectElement
	{
		IBCDObject Value { get; }
	}
}
