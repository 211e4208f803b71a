/*
 * GPT form, in which the disk and the partition are each identified by a Guid.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDQualifiedPartitionDeviceGPT
	{
		Guid DiskSignature { get; }
		Guid Identifier { get; }
	}
}
