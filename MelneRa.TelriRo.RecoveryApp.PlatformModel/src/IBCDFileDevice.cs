/*
 * Device located by a path string on another, parent boot device.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDFileDevice
	{
		IBCDDevice Parent { get; }
		string Path { get; }
	}
}
