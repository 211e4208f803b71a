/*
 * Observable description of the operating system inside an image: product and edition strings,
 * locales, HAL, version numbers, service pack build and level, and system root.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IImageFileOS : IObservable<IImageFileOS>
	{
		// Properties
		string ProductName { get; }
		string EditionId { get; }
		string InstallationType { get; }
		string ProductType { get; }
		string ProductSuite { get; }
		string Locale { get; }
		string DefaultLocale { get; }
		string HAL { get; }
		int VersionMajor { get; }
		int VersionMinor { get; }
		int VersionBuild { get; }
		int ServicePackBuild { get; }
		int ServicePackLevel { get; }
		string SystemRoot { get; }
	}
}
