namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDStringElement
	{
		string Value { get; }
	}
}
