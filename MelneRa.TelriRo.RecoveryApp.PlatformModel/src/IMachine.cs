/*
 * Observable machine with a firmware kind and a boot store. It can create, list and remove disks
 * and volumes, and can be cloned.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IMachine : IObservable<IMachine>
	{
		// Properties
		string Name { get; }
		Firmware Firmware { get; }
		IBCDStore BCDStore { get; }

		// Methods
		IDisk CreateMBRDisk(string win32Path, uint number, uint diskSignature, ulong size);
		/// <summary>
		/// The three disk creators differ by partition style: MBR takes a uint signature, GPT takes
		/// a Guid id, and raw takes neither.
		/// </summary>
		IDisk CreateGPTDisk(string win32Path, uint number, Guid diskId, ulong size);
		IDisk CreateRawDisk(string win32Path, uint number, ulong size);
		void RemoveDisk(IDisk disk);
		IVolume CreateNewVolume(string win32Path, IPartition partition, INTDevice ntDevice);
		void RemoveVolume(IVolume volume);
		void UpdateVolumeWin32Path(string fromPath, string toPath);
		IDisk[] GetDisks();
		IVolume[] GetVolumes();

		IMachine Clone();
	}
}
