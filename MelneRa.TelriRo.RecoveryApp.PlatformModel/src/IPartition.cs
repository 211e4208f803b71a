/*
 * Observable partition that links its disk segment, volume and image volume, with a settable NT
 * device.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IPartition : IObservable<IPartition>
	{
		// Properties
		IDiskSegment DiskSegment { get; }
		IVolume Volume { get; }
		uint Number { get; }
		NTDevice NTDevice { get; set; }
		IImageVolume ImageVolume { get; }
		PartitionType PartitionType { get; }
	}
}
