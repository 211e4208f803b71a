namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	/// <summary>
	/// This marks a partition on a RAW disk; it adds no fields.
	/// </summary>
	public interface IPartitionRAW
	{
	}
}
