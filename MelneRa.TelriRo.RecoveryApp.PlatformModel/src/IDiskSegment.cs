/*
 * Observable stretch of a disk, given by offset and extent, that may hold a partition, an image
 * volume or a reservation.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IDiskSegment : IObservable<IDiskSegment>
	{
		// Properties
		IDisk Disk { get; }
		IPartition Partition { get; }
		ulong Offset { get; }
		ulong Extent { get; }
		IImageVolume ImageVolume { get; }
		ReservedFor ReservedFor { get; }
	}
}
