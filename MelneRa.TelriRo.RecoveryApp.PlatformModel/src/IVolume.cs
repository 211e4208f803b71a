/*
 * Observable volume on a machine with a settable name, drive letter, file system, serial number
 * and NT device. Its methods manage its partitions, mount points and boot applications.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IVolume : IObservable<IVolume>
	{
		// Properties
		IMachine Machine { get; }
		Guid VdsId { get; }
		string Name { get; set; }
		string Win32Path { get; }
		string DriveLetter { get; set; }
		string FileSystem { get; set; }
		uint SerialNumber { get; set; }
		INTDevice NTDevice { get; set; }
		Guid InternalId { get; }
		IImageVolume ImageVolume { get; }
		VolumeType VolumeType { get; }
		ulong Size { get; }

		// Methods
		IPartition[] GetPartitions();
		void AddPartition(IPartition partition);
		void RemovePartition(IPartition partition);
		string[] GetMountPoints();
		void AddMountPoint(string mountPoint);
		void RemoveMountPoint(string mountPoint);
		/// <summary>
		/// Boot applications are attached to the volume itself, through matching get, add and
		/// remove calls.
		/// </summary>
		IBCDApplication[] GetBCDApplications();
		void AddBCDApplication(IBCDApplication bcdApplication);
		void RemoveBCDApplication(IBCDApplication bcdApplication);
	}
}
