using System.Linq;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	/// <summary>
	/// The target machine and the machine on which the Recovery App is running are always the same
	/// machine. Therefore, this enum describes both the Firmware from the machine on which the app
	/// is running the Firmware of the target machine.
	/// </summary>
	public enum Firmware
	{
		BIOS,
		UEFI,
		Unknown
	}
}
