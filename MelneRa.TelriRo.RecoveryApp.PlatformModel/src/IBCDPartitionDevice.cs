/*
 * Partition device identified only by a path string.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDPartitionDevice
	{
		string Path { get; }
	}
}
