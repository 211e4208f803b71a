/*
 * MBR form, with the disk signature and partition identifier held as unsigned 64-bit numbers.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDQualifiedPartitionDeviceMBR
	{
		ulong DiskSignature { get; }
		ulong Identifier { get; }
	}
}
