/*
 * Common shape of a boot configuration element: name, datatype code, class, format and cloning.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDElement
	{
		string FriendlyName { get; }
		uint Datatype { get; }
		BCDElementClass Class { get; }
		BCDElementFormat Format { get; }

		IBCDElement Clone();
	}
}
