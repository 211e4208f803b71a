/*
 * Role of an imaged volume. System is the first member, so default(ImageVolumeType) is System.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public enum ImageVolumeType
	{
		System,
		Boot,
		Other
	}
}
