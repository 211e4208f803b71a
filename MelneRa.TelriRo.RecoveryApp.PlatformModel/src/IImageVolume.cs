/*
 * Observable volume from a protected machine's image, with size and usage, file system, role,
 * partition style, source image file and a restored flag.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IImageVolume : IObservable<IImageVolume>
	{
		// Properties
		IProtectedMachine ProtectedMachine { get; }
		string Label { get; }
		string DriveLetter { get; }
		ulong Size { get; }
		ulong Used { get; }
		string FileSystem { get; }
		bool IsActive { get; }
		ImageVolumeType ImageVolumeType { get; }
		PartitionStyle PartitionStyle { get; }
		IImageFile ImageFile { get; }
		bool WasRestored { get; }
	}
}
