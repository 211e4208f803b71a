/*
 * Observable machine recorded in an image profile. It carries its vault and login, backup set id,
 * OS and service pack details, firmware, HAL and kernel details, and its imaged volumes.
 */
using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IProtectedMachine : IObservable<IProtectedMachine>
	{
		// Properties
		IImageProfile ImageProfile { get; }
		string Name { get; }
		string Vault { get; }
		string Login { get; }
		ulong BackupSetId { get; }
		int OSVersionMajor { get; }
		int OSVersionMinor { get; }
		int OSVersionBuild { get; }
		string ServicePackLevel { get; }
		int ServicePackBuild { get; }
		Firmware Firmware { get; }
		string HALName { get; }
		int HALBuild { get; }
		string KernelName { get; }
		int KernelBuild { get; }
		List<IImageVolume> Volumes { get; }
	}
}
