/*
 * Kind of storage medium a disk reports. Unknown is the first member, so default(MediaType) is
 * Unknown.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public enum MediaType
	{
		Unknown,
		FixedMedia,
		RemoveableMedia,
		FloppyDisk
	}
}
