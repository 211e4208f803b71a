namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    using System;
    using System.Collections.Generic;
    using MelneRa.TelriRo.Common.Exceptions;
    using MelneRa.TelriRo.RecoveryApp.PlatformModel;

    /// <summary>
    /// Factory class container.
    /// </summary>
    public static class TaskFactory
    {
        /// <summary>
        /// Creates the task to apply an image to a disk segment.
        /// </summary>
        /// <param name="imageToRestore">
        /// The image to restore.
        /// </param>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <returns>
        /// The MelneRa.TelriRo.RecoveryApp.Tasks.ITask.
        /// </returns>
        public static ITask CreateTaskToApplyImageToDiskSegment(IImageVolume imageToRestore, IDiskSegment target)
        {
            // A null target or disk surfaces as UnexpectedExceptionCaughtException rather than
            // NullReferenceException.
            ITask task = null; 
            try
            {
                IDisk machineDisk = target.Disk; 
                IDiskSegment[] diskSegments = machineDisk.GetDiskSegments();
                // When the segment is the disk's only segment, the restore is planned as a
                // whole-disk restore and the segment itself is not used.
                if (diskSegments.Length <= 1)
                {
                    task = new TaskApplyImageVolumeToDisk(imageToRestore, machineDisk, machineDisk.Machine); 
                }
                else
                {
                    // Several segments mean a restore into just this one segment.
                    task = new TaskApplyImageVolumeToDiskSegment(imageToRestore, target, target.Disk.Machine);
                }
            }
            catch (TelriRoException)
            {
                throw; 
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Creating a task to apply an image backup to a disk segment.", e); 
            }

            return task; 
        }

        /// <summary>
        /// Creates the task to apply an image to a partition.
        /// </summary>
        /// <param name="imageToRestore">
        /// The image to restore.
        /// </param>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <returns>
        /// The MelneRa.TelriRo.RecoveryApp.Tasks.ITask.
        /// </returns>
        public static ITask CreateTaskToApplyImageToPartition(IImageVolume imageToRestore, IPartition target)
        {
            ITask task = null;
            try
            {
                // The machine is reached through the segment and its disk, so a partition with no
                // segment or disk fails here.
                task = new TaskApplyImageVolumeToPartition(imageToRestore, target, target.DiskSegment.Disk.Machine);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Creating a task to apply an image backup to a partition.", e);
            }

            return task;
        }

        /// <summary>
        /// Creates the task to apply an image to a volume.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to restore.
        /// </param>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <returns>
        /// The MelneRa.TelriRo.RecoveryApp.Tasks.ITask.
        /// </returns>
        public static ITask CreateTaskToApplyImageToVolume(IImageVolume volumeToRestore, IVolume target)
        {
            ITask task = null;
            try
            {
                task = new TaskApplyImageVolumeToVolume(volumeToRestore, target, target.Machine);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Creating a task to apply an image backup to a volume.", e);
            }

            return task;
        }

        /// <summary>
        /// Creates the task to convert disk partition style.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to restore.</param>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <param name="toPartitionStyle">
        /// The partition style to which to convert
        /// </param>
        /// <returns>
        /// The MelneRa.TelriRo.RecoveryApp.Tasks.ITask.
        /// </returns>
        public static ITask CreateTaskToConvertDiskPartitionStyle(IImageVolume volumeToRestore, IDisk target, PartitionStyle toPartitionStyle)
        {
            ITask task = null;
            try
            {
                task = new TaskConvertDiskPartitionStyle(volumeToRestore, target, toPartitionStyle, target.Machine);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Converting disk partition style.", e);
            }

            return task;
        }

        /// <summary>
        /// Creates the task to remove an existing volume.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to restore.
        /// </param>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <returns>
        /// The MelneRa.TelriRo.RecoveryApp.Tasks.ITask.
        /// </returns>
        public static ITask CreateTaskToRemoveVolume(IImageVolume volumeToRestore, IVolume target)
        {
            ITask task = null; 
            try
            {
                task = new TaskRemoveVolume(volumeToRestore, target, target.Machine);
            }
            catch (TelriRoException)
            {
                throw; 
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Creating a task to remove a volume.", e); 
            }

            return task; 
        }

        /// <summary>
        /// Creates the task to remove an existing partition.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to restore.
        /// </param>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <returns>
        /// The MelneRa.TelriRo.RecoveryApp.Tasks.ITask.
        /// </returns>
        public static ITask CreateTaskToRemovePartition(IImageVolume volumeToRestore, IPartition target)
        {
            ITask task = null;
            try
            {
                task = new TaskRemovePartition(volumeToRestore, target, target.DiskSegment.Disk.Machine);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Creating a task to remove a partition.", e);
            }

            return task;
        }

        /// <summary>
        /// Creates the task to set the boot sequence.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to restore.
        /// </param>
        /// <param name="targetBCDStore">
        /// The target BCD store.
        /// </param>
        /// <param name="newBootSequence">
        /// The new boot sequence.
        /// </param>
        /// <returns>
        /// The MelneRa.TelriRo.RecoveryApp.Tasks.ITask.
        /// </returns>
        public static ITask CreateTaskToSetBootSequence(IImageVolume volumeToRestore, IBCDStore targetBCDStore, List<IBCDObject> newBootSequence)
        {
            ITask task = null;
            try
            {
                // The image volume argument is not used here; the task is always built with null.
                task = new TaskSetBCDBootSequence(null, targetBCDStore, newBootSequence, targetBCDStore.Machine);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Creating a task to set the BCD store boot sequence", e);
            }
            return task;
        }
    }
}
