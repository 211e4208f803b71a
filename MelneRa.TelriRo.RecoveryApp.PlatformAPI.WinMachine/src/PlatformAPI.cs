using System;
using System.Collections.Generic;
using System.IO;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.Tasks;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    /// <summary>
    /// Entry point of the platform API for a Windows machine: builds the live machine model and the
    /// image store model, and applies committed tasks to the machine.
    /// </summary>
    public class PlatformAPI : ITaskCommitter
    {
        VLLogger logger;

        public PlatformAPI()
        {
            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        /// <summary>
        /// Builds the model of the running machine.
        /// </summary>
        public IMachine BuildModel()
        {
            try
            {
                logger.LogInfoMessage("Building the platform model of this machine....");

                Firmware firmware = BCDStoreReader.ReadFirmware();
                IMachine machine = PlatformModelFactory.CreateMachineForNameAndFirmware(Environment.MachineName, firmware);

                WinMachineReader.ReadDisksAndVolumes(machine);

                // Assigned once the volumes exist: the setter links each application to the
                // volume its device names.
                BCDStore store = BCDStoreReader.ReadStore(machine, string.Empty);
                ((Machine)machine).BCDStore = store;

                logger.LogInfoMessage("Platform model of this machine built.");

                return machine;
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Building the platform model of this machine.", ex);
            }
        }

        /// <summary>
        /// Loads the image store rooted at rootPath. Throws NoBackupImageException when the folder
        /// holds no usable backup.
        /// </summary>
        public IImageStore BuildImageStore(string rootPath)
        {
            try
            {
                logger.LogInfoMessage("Loading the image store at " + rootPath + "....");

                ImageStore store = (ImageStore)ImageStoreFactory.CreateImageStoreForRootPath(rootPath);
                Module1.PopulateProfiles(store, new DirectoryInfo(rootPath));

                // Usable means at least one profile with a protected machine that has a volume.
                bool found = false;
                foreach (IImageProfile profile in store.Profiles)
                {
                    foreach (IProtectedMachine pm in profile.ProtectedMachines)
                    {
                        if (pm.Volumes.Count > 0) found = true;
                    }
                }
                if (!found)
                {
                    logger.LogErrorMessage("No backup image found in " + rootPath);
                    throw new NoBackupImageException(rootPath);
                }

                logger.LogInfoMessage("Image store loaded.");

                return store;
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Loading the image store.", ex);
            }
        }

        /// <summary>
        /// Applies one committed task to the machine through its Module1 handler. TaskBase.Commit
        /// calls this once for each task of the tree, children first. A task type with no handler
        /// throws NotImplementedException.
        /// </summary>
        public void ApplyChanges(ITask task)
        {
            Action<ITask> handler;
            if (!handlers.TryGetValue(task.GetType(), out handler))
            {
                logger.LogErrorMessage("No platform handler for task " + task.GetType().Name);
                throw new NotImplementedException("No platform handler for task " + task.GetType().Name + ".");
            }

            logger.LogInfoMessage("Applying task " + task.GetType().Name + " to the machine.");
            handler(task);
        }

        /// <summary>
        /// The Module1 handler of each task type, by the task's exact type.
        /// </summary>
        static Dictionary<Type, Action<ITask>> handlers = new Dictionary<Type, Action<ITask>>
        {
            { typeof(TaskApplyImageVolumeToDisk), Module1.DoApplyImageVolumeToDisk },
            { typeof(TaskApplyImageVolumeToDiskSegment), Module1.DoApplyImageVolumeToDiskSegment },
            { typeof(TaskApplyImageVolumeToPartition), Module1.DoApplyImageVolumeToPartition },
            { typeof(TaskApplyImageVolumeToVolume), Module1.DoApplyImageVolumeToVolume },
            { typeof(TaskAssignImageVolumeDriveLetter), Module1.DoAssignImageVolumeDriveLetter },
            { typeof(TaskCleanDisk), Module1.DoCleanDisk },
            { typeof(TaskConvertDiskPartitionStyle), Module1.DoConvertDiskPartitionStyle },
            { typeof(TaskCreateMandatoryPartitionsGPT), Module1.DoCreateMandatoryPartitionsGPT },
            { typeof(TaskCreateMandatoryPartitionsMBR), Module1.DoCreateMandatoryPartitionsMBR },
            { typeof(TaskCreateNewBCDBootManager), Module1.DoCreateNewBCDBootManager },
            { typeof(TaskCreateNewBCDStore), Module1.DoCreateNewBCDStore },
            { typeof(TaskCreateNewBCDStoreBootEntry), Module1.DoCreateNewBCDStoreBootEntry },
            { typeof(TaskCreateNewPartitionOnDiskGPT), Module1.DoCreateNewPartitionOnDiskGPT },
            { typeof(TaskCreateNewPartitionOnDiskMBR), Module1.DoCreateNewPartitionOnDiskMBR },
            { typeof(TaskCreateNewVolumeOnPartition), Module1.DoCreateNewVolumeOnPartition },
            { typeof(TaskFormatVolume), Module1.DoFormatVolume },
            { typeof(TaskRemoveBCDApplication), Module1.DoRemoveBCDApplication },
            { typeof(TaskRemovePartition), Module1.DoRemovePartition },
            { typeof(TaskRemoveVolume), Module1.DoRemoveVolume },
            { typeof(TaskSetBCDApplicationDeviceRoot), Module1.DoSetBCDApplicationDeviceRoot },
            { typeof(TaskSetBCDBootSequence), Module1.DoSetBCDBootSequence },
            { typeof(TaskSetVolumeDriveLetter), Module1.DoSetVolumeDriveLetter },
            { typeof(TaskUpdateVolumeMountPoint), Module1.DoUpdateVolumeMountPoint },
            { typeof(TaskWriteImageToVolume), Module1.DoWriteImageToVolume },
        };
    }
}
