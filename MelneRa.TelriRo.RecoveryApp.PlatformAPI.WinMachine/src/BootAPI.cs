using System;
using System.Text;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    /// <summary>
    /// Writes to a BCD store through bcdedit.exe and bcdboot.exe. An empty store path means the
    /// system store; any other path is passed to bcdedit with /store.
    /// </summary>
    internal class BootAPI
    {
        VLLogger logger;

        internal BootAPI()
        {
            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        /// <summary>
        /// Creates an OS loader entry for the Windows installation at windowsPath (for example
        /// "E:\Windows"), and the store and boot manager when they are missing: bcdboot windowsPath
        /// [/l locale].
        /// </summary>
        internal void CreateBootEntryFor(string windowsPath, string locale)
        {
            StringBuilder args = new StringBuilder();
            args.Append(Quote(windowsPath));
            if (!string.IsNullOrEmpty(locale))
            {
                args.Append(" /l ");
                args.Append(locale);
            }

            logger.LogDebugMessage("bcdboot " + args.ToString());
            Module1.LaunchExe("Creating a BCD store boot entry.", Module1.BuildExePath("bcdboot.exe"), args.ToString());
        }

        /// <summary>
        /// bcdedit [/store path] /delete {id} /cleanup
        /// </summary>
        internal void RemoveBCDStoreApplication(string storePath, Guid id)
        {
            string args = StoreArgument(storePath) + "/delete " + id.ToString("B") + " /cleanup";

            logger.LogDebugMessage("bcdedit " + args);
            Module1.LaunchExe("Removing a BCD store application.", Module1.BuildExePath("bcdedit.exe"), args);
        }

        /// <summary>
        /// bcdedit [/store path] /set {id} device|osdevice partition=value
        /// </summary>
        internal void SetBCDApplicationDevice(string storePath, Guid id, string element, string value)
        {
            string args = StoreArgument(storePath) + "/set " + id.ToString("B") + " " + element + " partition=" + value;

            logger.LogDebugMessage("bcdedit " + args);
            Module1.LaunchExe("Setting a BCD store application device.", Module1.BuildExePath("bcdedit.exe"), args);
        }

        /// <summary>
        /// Sets the display order, the one-time boot sequence and the default entry to the given
        /// objects, first one first, as BCDBootManagerApplication.SetBootSequence does in the
        /// model.
        /// </summary>
        internal void SetBCDBootSequence(string storePath, Guid[] ids)
        {
            StringBuilder list = new StringBuilder();
            foreach (Guid id in ids)
            {
                list.Append(" ");
                list.Append(id.ToString("B"));
            }

            string exePath = Module1.BuildExePath("bcdedit.exe");
            string store = StoreArgument(storePath);

            logger.LogDebugMessage("bcdedit " + store + "/displayorder" + list.ToString());
            Module1.LaunchExe("Setting BCD display order.", exePath, store + "/displayorder" + list.ToString());

            logger.LogDebugMessage("bcdedit " + store + "/bootsequence" + list.ToString());
            Module1.LaunchExe("Setting BCD boot sequence.", exePath, store + "/bootsequence" + list.ToString());

            if (ids.Length > 0)
            {
                logger.LogDebugMessage("bcdedit " + store + "/default " + ids[0].ToString("B"));
                Module1.LaunchExe("Setting BCD default entry.", exePath, store + "/default " + ids[0].ToString("B"));
            }
        }

        static string StoreArgument(string storePath)
        {
            if (string.IsNullOrEmpty(storePath)) return string.Empty;

            return "/store " + Quote(storePath) + " ";
        }

        /// <summary>
        /// A command-line argument: quoted when it holds blanks or ends with a backslash (as a
        /// volume root does), with the trailing backslash doubled inside the quotes so it does not
        /// escape the closing quote.
        /// </summary>
        internal static string Quote(string value)
        {
            if (value.IndexOfAny(new char[] { ' ', '\t' }) < 0 && !value.EndsWith("\\")) return value;

            return "\"" + (value.EndsWith("\\") ? value + "\\" : value) + "\"";
        }
    }
}
