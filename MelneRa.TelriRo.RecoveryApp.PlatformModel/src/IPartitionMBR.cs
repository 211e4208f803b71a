/*
 * MBR partition with a settable type byte and boot flag.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IPartitionMBR
	{
		// Properties
		byte MBRPartitionType { get; set; }
		bool IsBootPartition { get; set; }
	}
}
