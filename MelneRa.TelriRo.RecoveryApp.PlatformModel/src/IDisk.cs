/*
 * Observable model of a disk on a machine: geometry, size, free space and partition style
 * identifiers. It also has operations that convert the partition style and create or remove
 * partitions.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IDisk : IObservable<IDisk>
	{
		// Properties
		Guid VdsId { get; }
		string FriendlyName { get; }
		IMachine Machine { get; }
		uint Number { get; }
		string Win32Path { get; }
		ulong Size { get; }
		ulong StartingOffset { get; }
		ulong LargestFreeSegment { get; }
		PartitionStyle PartitionStyle { get; }
		StorageStyle StorageStyle { get; }
		MediaType MediaType { get; }
		long Cylinders { get; }
		uint TracksPerCylinder { get; }
		uint SectorsPerTrack { get; }
		uint BytesPerSector { get; }
		uint MBRDiskSignature { get; }
		Guid GPTDiskId { get; }

		// Methods
		IDiskSegment[] GetDiskSegments();
		IPartition[] GetPartitions();
		bool IsEmpty();
		/// <summary>
		/// The signature and id arguments have the same types as MBRDiskSignature and GPTDiskId.
		/// </summary>
		void ConvertToMBR(uint diskSignature);
		void ConvertToGPT(Guid diskId);
		/// <summary>
		/// Returns a bool and passes the chosen offset and size back through out parameters. The
		/// overload below also takes a desired starting offset.
		/// </summary>
		bool BestOffsetAndSizeFor(ulong minSize, ulong maxSize, out ulong offset, out ulong size);
		bool BestOffsetAndSizeFor(ulong desiredOffset, ulong minSize, ulong maxSize, out ulong offset, out ulong size);
		/// <summary>
		/// This method creates a partition from a size alone, while the next one also fixes the
		/// starting offset.
		/// </summary>
		IPartition CreateNewPartitionForSize(ulong size, uint number);
		IPartition CreateNewPartitionForOffsetAndSize(ulong offset, ulong size, uint number);
		void RemovePartition(IPartition partition);
	}
}
