using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    /// <summary>
    /// Applies a WIM image through dism.exe.
    /// </summary>
    internal class ImagingAPI
    {
        VLLogger logger;

        internal ImagingAPI()
        {
            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        /// <summary>
        /// dism /Apply-Image /ImageFile:wimPath /Index:imageIndex /ApplyDir:target. A target given
        /// as a volume GUID path (\\?\Volume{...}\) is applied through the volume's drive letter or
        /// first mount folder when it has one. tempPath is the volume path the callers pass as well;
        /// dism uses its own scratch folder.
        /// </summary>
        internal void ApplyImage(string wimPath, uint imageIndex, string targetPath, string tempPath)
        {
            string applyDir = targetPath;

            if (targetPath.StartsWith("\\\\?\\Volume{", StringComparison.OrdinalIgnoreCase))
            {
                foreach (WinMachineReader.MountVolVolume volume in WinMachineReader.ReadMountVol())
                {
                    if (string.Compare(volume.Win32Path, targetPath, true) != 0 || volume.MountPoints.Count == 0) continue;

                    applyDir = volume.MountPoints[0];
                    foreach (string mountPoint in volume.MountPoints)
                    {
                        if (mountPoint.Length == 3 && mountPoint.EndsWith(":\\")) applyDir = mountPoint;
                    }
                    break;
                }
            }

            string args = "/Apply-Image /ImageFile:" + BootAPI.Quote(wimPath) + " /Index:" + Convert.ToString(imageIndex) + " /ApplyDir:" + BootAPI.Quote(applyDir);

            logger.LogDebugMessage("dism " + args);
            Module1.LaunchExe("Applying a backup image.", Module1.BuildExePath("dism.exe"), args);
        }
    }
}
