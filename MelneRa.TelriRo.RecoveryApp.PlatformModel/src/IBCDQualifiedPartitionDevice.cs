/*
 * Qualified partition device that reports its partition style.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDQualifiedPartitionDevice
	{
		PartitionStyle PartitionStyle { get; }
	}
}
