using System;
using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
  /// <summary>
  /// Commonly used routines for tasks.
  /// </summary>
  public static class TasksUtility
  {
    /// <summary>
    /// Get volume for disk segment if applicable.
    /// </summary>
    /// <param name="p">Partition.</param>
    /// <returns>Volume or null if not determinable.</returns>
    public static IVolume VolumeForPartition(IPartition p)
    {
      if (null == p)
      {
        return null;
      }
      return p.Volume;
    }

    /// <summary>
    /// Get disk for disk segment if applicable.
    /// </summary>
    /// <param name="ds">Disk segment.</param>
    /// <returns>Disk or (NULL) if not determinable.</returns>
    public static IDisk DiskForDiskSegment(IDiskSegment ds)
    {
      if (null == ds)
      {
        return null;
      }
      return ds.Disk;
    }

    /// <summary>
    /// Get partition for disk segment if applicable.
    /// </summary>
    /// <param name="ds">Disk segment.</param>
    /// <returns>Partition or (NULL) if not determinable.</returns>
    public static IPartition PartitionForDiskSegment(IDiskSegment ds)
    {
      if (null == ds)
      {
        return null;
      }
      return ds.Partition;
    }

    /// <summary>
    /// Get volume for disk segment if applicable.
    /// </summary>
    /// <param name="ds">Disk segment.</param>
    /// <returns>Volume or null if not determinable.</returns>
    public static IVolume VolumeForDiskSegment(IDiskSegment ds)
    {
      if (null == ds)
      {
        return null;
      }
      if (null == ds.Partition)
      {
        return null;
      }
      // Partition is read twice, so a getter that can change between reads could still yield null
      // at this point.
      return ds.Partition.Volume;
    }

    /// <summary>
    /// Get BCD store for volume if applicable.
    /// </summary>
    /// <param name="v">Volume.</param>
    /// <returns>BCD store or nul if not determinable.</returns>
    public static IBCDStore BCDStoreForVolume(IVolume v)
    {
      if (null == v)
      {
        return null;
      }
      if (null == v.Machine)
      {
        return null;
      }
      return v.Machine.BCDStore;
    }

    /// <summary>
    /// Create an initialized BCD store.
    /// Creates the store, sets it as BCD and set an applcation as the boot manager.
    /// </summary>
    /// <param name="machine">Machine.</param>
    /// <param name="rootpath">Path to the root of the BCD store on the boot volume.</param>
    /// <param name="systemPartition">System partition.</param>
    /// <returns>BCD store.</returns>
    public static IBCDStore CreateAndInitializeBCDStore(IMachine machine, string rootpath, IPartition systemPartition)
    {
      try
      {
        // An existing store is reused and only gains a boot manager if it lacks one, so calling
        // this twice adds no second boot manager.
        IBCDStore store = machine.BCDStore;
        if (null == store)
        {
          // A new store is built from the root path only when the machine has none; the machine's
          // own property is not assigned here.
          store = new BCDStore(machine, rootpath);
        }
        // systemPartition is dereferenced only here, so a null partition is tolerated when the
        // store already has a boot manager and otherwise fails as an unexpected exception.
        if (null == store.BootManager)
        {
          string drive = string.Empty;
          // A drive letter is preferred; the NT device name is the fallback for a system partition
          // without a letter, which is the usual case for hidden system partitions.
          if ((null != systemPartition.Volume) && (false == string.IsNullOrEmpty(systemPartition.Volume.DriveLetter)))
          {
            drive = systemPartition.Volume.DriveLetter;
          }
          if ((true == string.IsNullOrEmpty(drive)) && (null != systemPartition.NTDevice))
          {
            drive = systemPartition.NTDevice.Name;
          }
          // With neither a letter nor an NT device there is no root to point the boot manager at,
          // so creation stops rather than writing an incomplete entry.
          if (true == string.IsNullOrEmpty(drive))
          {
            throw new TelriRoException("Failed to create a new boot manager - could not identify a device root.");
          }

          BCDPartitionDevice devnew = new BCDPartitionDevice(store, "device", drive);
          // The element type constant and the identifier parsed below are kept as given; changing
          // either changes what the store records for the boot manager.
          BCDDeviceElement develem = new BCDDeviceElement(store, 0x21000022u, "device", devnew);

          Guid gnew;
          // Parsing a constant string cannot fail at run time, but the check keeps any edit to it
          // from silently producing an empty identifier.
          if (false == Guid.TryParse("{9DEA862C-5CDD-4E70-ACC1-F32B344D4795}", out gnew))
          {
            throw new TelriRoException("Failed to create a new boot manager - identifier parse failed.");
          }
          BCDBootManagerApplication bp = new BCDBootManagerApplication(store, "Boot Manager", gnew, "{bootmgr}");
          bp.AddProperty(develem);
          store.AddApplication(bp);
        }
        return store;
      }
      catch (TelriRoException)
      {
        // Domain exceptions pass through unchanged; everything else is wrapped below so callers
        // only see the library's exception types.
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Initializing a new system BCD store.", e);
      }
    }

    /// <summary>
    /// See if an operating system loader exists on a BCD store.
    /// </summary>
    /// <param name="bcdstore">BCD store.</param>
    /// <returns>True if one is found.</returns>
    public static bool OSLoaderPresentIn(IBCDStore bcdstore)
    {
      try
      {
        bool present = false;
        foreach (IBCDApplication app in bcdstore.GetApplications())
        {
          // The direct cast throws for any application that is not a BCDApplication, and that is
          // reported as an unexpected exception.
          BCDApplication bapp = (BCDApplication)app;
          if (bapp.ApplicationType == BCDApplicationType.OSLoader)
          {
            present = true;
            break;
          }
        }
        return present;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Looking for OS loader applications on the BCD store.", e);
      }
    }

    /// <summary>
    /// Check if restore is possible to a volume.
    /// </summary>
    /// <param name="v">Volume.</param>
    /// <param name="reason">If returns false, this is the reason.</param>
    /// <returns>True if allowed.</returns>
    public static bool RestoreAllowedTo(IVolume v, out ReasonNotAllowed reason)
    {
      try
      {
        bool allowed = true;
        reason = ReasonNotAllowed.None;
        IPartition[] partitions = v.GetPartitions();
        // A volume with no partitions has nothing to restore onto and is refused as a null target.
        if (partitions.Length <= 0)
        {
          reason = ReasonNotAllowed.NullTarget;
          allowed = false;
        }
        if (true == allowed)
        {
          foreach (IPartition p in partitions)
          {
            // The first refusing partition decides the result and its reason; later partitions are
            // not checked.
            allowed = RestoreAllowedTo(p, out reason);
            if (false == allowed)
            {
              break;
            }
          }
        }
        return allowed;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Checking if restore allowed to a partition.", e);
      }
    }

    /// <summary>
    /// Check if restore is possible to a partition.
    /// </summary>
    /// <param name="p">Partition.</param>
    /// <param name="reason">If returns false, this is the reason.</param>
    /// <returns>True if allowed.</returns>
    public static bool RestoreAllowedTo(IPartition p, out ReasonNotAllowed reason)
    {
      try
      {
        bool allowed = true;
        reason = ReasonNotAllowed.None;
        // Both checks run, so on removable dynamic media the dynamic-disk reason overwrites the
        // media reason while the result stays false.
        if (p.DiskSegment.Disk.MediaType != MediaType.FixedMedia)
        {
          reason = ReasonNotAllowed.RestoreOnlySupportedForFixedMedia;
          allowed = false;
        }
        if (p.DiskSegment.Disk.StorageStyle == StorageStyle.Dynamic)
        {
          if (null == p.Volume)
          {
            reason = ReasonNotAllowed.RestoreOnlySupportedOnExistingVolumeForDynamicDisk;
            allowed = false;
          }
        }
        return allowed;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Checking if restore allowed to a partition.", e);
      }
    }

    /// <summary>
    /// Check if restore is possible to a disk segment.
    /// </summary>
    /// <param name="ds">Disk segment.</param>
    /// <param name="reason">If returns false, this is the reason.</param>
    /// <returns>True if allowed.</returns>
    public static bool RestoreAllowedTo(IDiskSegment ds, out ReasonNotAllowed reason)
    {
      try
      {
        bool allowed = true;
        reason = ReasonNotAllowed.None;
        if (ds.Disk.MediaType != MediaType.FixedMedia)
        {
          reason = ReasonNotAllowed.RestoreOnlySupportedForFixedMedia;
          allowed = false;
        }
        if (ds.Disk.StorageStyle == StorageStyle.Dynamic)
        {
          // On a dynamic disk a bare segment without a partition or volume is refused, because
          // restore only targets volumes that already exist there.
          if ((null == ds.Partition) || (null == ds.Partition.Volume))
          {
            reason = ReasonNotAllowed.RestoreOnlySupportedOnExistingVolumeForDynamicDisk;
            allowed = false;
          }
        }
        return allowed;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Checking if restore allowed to a disk segment.", e);
      }
    }

    /// <summary>
    /// Check if restore is possible to a disk.
    /// </summary>
    /// <param name="d">Disk.</param>
    /// <param name="reason">If returns false, this is the reason.</param>
    /// <returns>True if allowed.</returns>
    public static bool RestoreAllowedTo(IDisk d, out ReasonNotAllowed reason)
    {
      try
      {
        bool allowed = true;
        reason = ReasonNotAllowed.None;
        if (d.MediaType != MediaType.FixedMedia)
        {
          reason = ReasonNotAllowed.RestoreOnlySupportedForFixedMedia;
          allowed = false;
        }
        return allowed;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Checking if restore allowed to a disk.", e);
      }

    }

    /// <summary>
    /// Check if removing or overwriting the NT device/partition backing a volume is allowed.
    /// </summary>
    /// <param name="v">Volume to check.</param>
    /// <param name="reason">If the result is false, this is the reason.</param>
    /// <returns>True if allowed, false otherwise.</returns>
    public static bool RemoveOrOverwriteAllowedFor(IVolume v, out ReasonNotAllowed reason)
    {
      try
      {
        bool allowed = true;
        reason = ReasonNotAllowed.None;
        // A volume with no partitions returns true with reason None.
        foreach (IPartition p in v.GetPartitions())
        {
          allowed = RemoveOrOverwriteAllowedFor(p, out reason);
          if (false == allowed)
          {
            break;
          }
        }
        return allowed;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Checking if removing or over-writing a volume is allowed.", e);
      }
    }

    /// <summary>
    /// Check if removing or overwriting the NT device/partition backing a volume needs confirmation from user.
    /// </summary>
    /// <param name="v">Volume to check.</param>
    /// <param name="reason">If the result is true, this is the reason.</param>
    /// <returns>True if confirmation is needed, false otherwise.</returns>
    public static bool RemoveOrOverwriteNeedsConfirmationFor(IVolume v, out ReasonNeedsConfirmation reason)
    {
      try
      {
        bool confirm = false;
        reason = ReasonNeedsConfirmation.None;
        foreach (IPartition p in v.GetPartitions())
        {
          // The first partition needing confirmation stops the loop so its reason is kept.
          confirm = RemoveOrOverwriteNeedsConfirmationFor(p, out reason);
          if (confirm)
          {
            break;
          }
        }
        return confirm;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Checking if removing or over-writing a volume requires confirmation.", e);
      }
    }

    /// <summary>
    /// Check if removing or overwriting the NT device/partition backing a partition needs confirmation from user.
    /// </summary>
    /// <param name="p">Partition to check.</param>
    /// <param name="reason">If result is true, this is the reason.</param>
    /// <returns>True if confirmation is needed, false otherwise.</returns>
    public static bool RemoveOrOverwriteNeedsConfirmationFor(IPartition p, out ReasonNeedsConfirmation reason)
    {
      try
      {
        // Always false with reason None at present, so the volume overload and callers never add a
        // confirmation from here.
        bool confirm = false;
        reason = ReasonNeedsConfirmation.None;
        return confirm;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Checking if removing or over-writing a partition requires confirmation.", e);
      }
    }

    /// <summary>
    /// Check if removing or overwriting the NT device/partition backing a partition is allowed.
    /// </summary>
    /// <param name="p">Partition.</param>
    /// <param name="reason">If returns false, this is the reason.</param>
    /// <returns>True if allowed, false otherwise.</returns>
    public static bool RemoveOrOverwriteAllowedFor(IPartition p, out ReasonNotAllowed reason)
    {
      try
      {
        bool allowed = true;
        reason = ReasonNotAllowed.None;

        // A partition implementing neither interface passes every check and is allowed.
        IPartitionMBR mbr = p as IPartitionMBR;
        IPartitionGPT gpt = p as IPartitionGPT;

        if (null != mbr)
        {
          const int mbrpEFI = 0xef;
          const int mbrpGPT = 0xee;
          const int mbrpNTFSRecoveryEnvironment = 0x27;
          const int mbrpOEM1 = 0x12;
          const int mbrpOEM2 = 0xde;
          const int mbrpOEM3 = 0x84;
          const int mbrpOEM4 = 0xa0;
          const int mbrpOEM5 = 0xfe;

          // Only one MBR type can match, so the chain sets one reason; 0xee marks a protective MBR
          // in front of a GPT disk.
          if (mbr.MBRPartitionType == mbrpEFI)
          {
            reason = ReasonNotAllowed.NonDeletableVolumeEFI;
            allowed = false;
          }
          else if (mbr.MBRPartitionType == mbrpGPT)
          {
            reason = ReasonNotAllowed.NonDeletableVolumeProtectiveMBR;
            allowed = false;
          }
          else if (mbr.MBRPartitionType == mbrpNTFSRecoveryEnvironment)
          {
            reason = ReasonNotAllowed.NonDeleteableVolumeRecovery;
            allowed = false;
          }
          else if (
            (mbr.MBRPartitionType == mbrpOEM1) ||
            (mbr.MBRPartitionType == mbrpOEM2) ||
            (mbr.MBRPartitionType == mbrpOEM3) ||
            (mbr.MBRPartitionType == mbrpOEM4) ||
            (mbr.MBRPartitionType == mbrpOEM5)
            )
          {
            reason = ReasonNotAllowed.NonDeleteableVolumeOEM;
            allowed = false;
          }

        }
        if (null != gpt)
        {
          // The required attribute is tested first; a matching type check below then replaces its
          // reason, while the result stays false.
          if (gpt.IsAttributeSet(PartitionGPTConstants.GPTPartitionAttributeRequired))
          {
            reason = ReasonNotAllowed.NonDeleteableVolumeGPTRequiredAttributeSet;
            allowed = false;
          }
          if (gpt.GPTPartitionType == PartitionGPTConstants.GPTPartitionTypeSystem)
          {
            reason = ReasonNotAllowed.NonDeletableVolumeEFI;
            allowed = false;
          }
          else if (gpt.GPTPartitionType == PartitionGPTConstants.GPTPartitionTypeMSR)
          {
            reason = ReasonNotAllowed.NonDeletableVolumeMSR;
            allowed = false;
          }
          else if (gpt.GPTPartitionType == PartitionGPTConstants.GPTPartitionTypeLDMMetadata)
          {
            reason = ReasonNotAllowed.NonDeleteableVolumeLDM;
            allowed = false;
          }
          else if (gpt.GPTPartitionType == PartitionGPTConstants.GPTPartitionTypeRecovery)
          {
            reason = ReasonNotAllowed.NonDeleteableVolumeRecovery;
            allowed = false;
          }
        }
        return allowed;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Checking if removing or over-writing a partition is allowed.", e);
      }
    }

    /// <summary>
    /// Check to see if boot activation is allowed on a specific machine.
    /// </summary>
    /// <param name="m">Machine.</param>
    /// <param name="v">Volume to check.</param>
    /// <param name="reason">If false is returned this is the reason.</param>
    /// <returns>True if boot activation is allowed, false otherwise.</returns>
    public static bool BootAllowedFor(IMachine m, IVolume v, out ReasonNotAllowed reason)
    {
      try
      {
        bool allowed = true;
        reason = ReasonNotAllowed.None;
        foreach (IPartition p in v.GetPartitions())
        {
          // Each partition is checked against its own disk, so a volume spanning disks is refused
          // if any disk conflicts; an empty volume is allowed.
          allowed = BootAllowedFor(m, p.DiskSegment.Disk, out reason);
          if (false == allowed)
          {
            break;
          }
        }
        return allowed;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Checking if applying a boot volume to a volume is allowed.", e);
      }
    }

    /// <summary>
    /// Check to see if boot activation is allowed on a specific machine.
    /// </summary>
    /// <param name="machine">Machine.</param>
    /// <param name="disk">Aspect of the machine to check.</param>
    /// <param name="reason">If false is returned, this is the reason.</param>
    /// <returns>True if OK false if not.</returns>
    public static bool BootAllowedFor(IMachine machine, IDisk disk, out ReasonNotAllowed reason)
    {
      try
      {
        reason = ReasonNotAllowed.None;
        // Unknown firmware is refused before the disk is looked at, so that reason wins over a raw
        // disk.
        if (machine.Firmware == Firmware.Unknown)
        {
          reason = ReasonNotAllowed.FirmwareNotRecognized;
          return false;
        }
        if (disk.PartitionStyle == PartitionStyle.RAW)
        {
          reason = ReasonNotAllowed.CannotBootFromRawDisk;
          return false;
        }
        // The disk's own machine firmware is used here, not the machine argument checked above, so
        // the two should be the same machine.
        if (true
          && (disk.Machine.Firmware == Firmware.BIOS)
          && (disk.PartitionStyle == PartitionStyle.MBR)
          )
        {
          // Only BIOS with MBR and UEFI with GPT are bootable pairs; every other combination falls
          // to the conflict reason.
          return true;
        }
        if (true
          && (disk.Machine.Firmware == Firmware.UEFI)
          && (disk.PartitionStyle == PartitionStyle.GPT)
          )
        {
          return true;
        }
        reason = ReasonNotAllowed.BootVolumeFirmwarePartitionStyleConflict;
        return false;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Checking if applying a boot volume to a disk is allowed.", e);
      }
    }

    /// <summary>
    /// Compute total volume size by summing partition disk segment extents.
    /// </summary>
    /// <param name="v">Volume.</param>
    /// <returns>Size.</returns>
    public static ulong TotalSizeOf(IVolume v)
    {
      try
      {
        ulong tsize = 0;
        IPartition[] parts = v.GetPartitions();
        foreach (IPartition p in parts)
        {
          // Unchecked ulong addition wraps on overflow rather than throwing; for example extents
          // of 100 and 250 give 350. No partitions gives 0.
          tsize += p.DiskSegment.Extent;
        }
        return tsize;
      }
      catch (TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new UnexpectedExceptionCaughtException("Computing total volume size.", e);
      }
    }

  }
}
