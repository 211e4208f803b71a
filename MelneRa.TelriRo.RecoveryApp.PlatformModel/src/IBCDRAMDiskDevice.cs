/*
 * RAM disk device defined by a path on a parent device.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDRAMDiskDevice
	{
		IBCDDevice Parent { get; }
		string Path { get; }
	}
}
