/*
 * Builds a platform model of backup images from a folder tree and carries out recovery tasks on a
 * Windows machine. The Populate methods work top-down: each sub-folder of the root becomes an
 * image profile, and each sub-folder of a profile becomes a protected machine described by its
 * Partitions.xml. PopulateImageFile reads one volume folder whose Volume file and info.xml supply
 * the image index, system root and locale that the boot entry and image write tasks later use. The
 * Do methods take one ITask, cast it to its concrete task type, check its inputs and hand the work
 * to BootAPI, VDSAPI or ImagingAPI; several of them only log. No state is shared beyond two
 * constants, since each method creates its own "TelriRoRecovery" logger, and every method that
 * catches lets TelriRoException through and wraps any other exception in
 * UnexpectedExceptionCaughtException.
 */
using System;
using System.IO;
using System.Text;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.Tasks;
using MelneRa.Logger;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;


internal partial class Module1 {

/// <summary>
/// Value of IBCDElement.Datatype that DoSetBCDApplicationDeviceRoot treats as a device property;
/// matching properties are written back with the value format "device".
/// </summary>
private const UInt32 DevicePropertyDatatype = 0x11000001;
/// <summary>
/// Second Datatype value that DoSetBCDApplicationDeviceRoot accepts; properties with it are written
/// back with the value format "osdevice", and elements with any other Datatype are skipped there.
/// </summary>
private const UInt32 OsDevicePropertyDatatype = 0x21000001;

// METHOD IMPLEMENTATIONS 
internal static string LaunchExe(String context, String exepath, String args)
{
    // Runs exepath with args as a hidden child process, waits for it to finish and returns
    // everything it wrote to standard output. Standard error is not redirected, so it never
    // appears in the result. A non-zero exit code is logged and thrown as ExternalExeException
    // with the context, path, arguments, code and output, so callers get a return value only for
    // exit code 0. The context string is used only in that log and exception.
    String stdout = null;
    try
    {
        Process process = new Process();
        process.StartInfo.FileName = exepath;
        // The tool runs in its own folder, for example c:\windows\system32 for
        // c:\windows\system32\name.exe, so relative paths it uses resolve there rather than in
        // this process's current directory.
        process.StartInfo.WorkingDirectory = Path.GetDirectoryName(exepath);
        process.StartInfo.Arguments = args;
        // Output redirection works only with UseShellExecute set to false; with the shell, Start
        // would refuse the redirected setup.
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        // Hidden style together with CreateNoWindow keeps a console window from appearing for each
        // tool run.
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        process.StartInfo.CreateNoWindow = true;

        process.Start();
        // Output is read to the end before waiting: if the child filled the pipe buffer while this
        // side sat in WaitForExit, each would wait on the other forever. ReadToEnd returns only
        // when the child closes its output, normally at exit.
        stdout = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        while (!process.HasExited) System.Threading.Thread.Sleep(10);

        // ExitCode is copied before Close, because the Process object no longer gives access to it
        // once closed.
        int exitCode = process.ExitCode;
        process.Close();
        if (exitCode != 0)
        {
            // The logger is created only on this failure path; a successful run writes nothing to
            // the log.
            VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
            logger.LogErrorMessage("Failure launching an external executable.");
            logger.LogErrorMessage("Context : " + context);
            logger.LogErrorMessage("Path : " + exepath);
            logger.LogErrorMessage("Args : " + args);
            logger.LogErrorMessage("Exit code : " + Convert.ToString(exitCode));
            logger.LogErrorMessage("Output : " + stdout);
            // The exception is thrown inside the try, so the catch clauses below decide whether it
            // passes through unchanged or is wrapped, depending on whether it is a
            // TelriRoException.
            throw new ExternalExeException(context, exepath, args, exitCode, stdout);
        }
    }
    catch (TelriRoException)
    {
        // TelriRoException and types derived from it are rethrown unchanged by the bare throw.
        throw;
    }
    catch (Exception exception)
    {
        // Anything else, such as a Win32Exception when exepath cannot be started, is wrapped with
        // a fixed context text; the caller's context argument is not part of it.
        throw new UnexpectedExceptionCaughtException("Launching a boot API exe.", exception);
    }

    // Reached only when the exit code was 0; stdout then holds the complete output, which may be
    // an empty string.
    return stdout;
}

/// <summary>
/// Builds the full path of a file in the Windows system directory, for example
/// "c:\windows\system32\name.exe". A 32-bit process on 64-bit Windows gets
/// "c:\windows\sysnative\name.exe" instead. File system redirection would otherwise send its
/// system32 requests to the 32-bit folder, and the native tool would not be found. The appSettings
/// key SystemDirectory overrides the folder.
/// </summary>
internal static String BuildExePath(String exename)
{
    // Assigned below before any return, and an exception before that point leaves by throwing, so
    // the method never returns null.
    String path = null;

    try
    {
        // The appSettings key SystemDirectory, when set, names the folder of the tools instead;
        // a relative folder is taken from the application's base directory.
        String systemDirectory = System.Configuration.ConfigurationManager.AppSettings["SystemDirectory"];
        if (!String.IsNullOrEmpty(systemDirectory))
        {
            // Path.Combine returns an absolute setting unchanged, and GetFullPath resolves
            // relative parts: with base directory C:\app\ and setting ..\tools the result is
            // C:\tools\name.exe. This early return skips the lower-casing and the sysnative
            // rewrite below and does not check that the file exists.
            return Path.Combine(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, systemDirectory)), exename);
        }

        // These names drive the rewrite below; the search for system32 only matches because the
        // system directory is lower-cased first.
        String separator = "\\";
        String expectedFolderName = "system32";
        String actualFolderName = "sysnative";

        // Lower-casing lets the lower-case search text match however Windows capitalises the
        // folder, so C:\Windows\System32 becomes c:\windows\system32; the returned path is
        // lower-case as a result.
        path = System.Environment.SystemDirectory.ToLower();
        // True only for a 32-bit process on 64-bit Windows, the case in which file system
        // redirection applies; 32-bit processes on 32-bit Windows and 64-bit processes keep
        // system32.
        if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
        {
            // String.Replace changes every occurrence of system32 in the path, so
            // c:\windows\system32 becomes c:\windows\sysnative.
            path = path.Replace(expectedFolderName, actualFolderName);
        }

        // The system directory normally has no trailing backslash, so one is added before the file
        // name; the check avoids a doubled separator when one is already there.
        if (!path.EndsWith(separator)) path += separator;
        path += exename;
    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception exception)
    {
        // Any other exception, such as a ConfigurationErrorsException from a malformed
        // configuration file, is wrapped with a fixed context text.
        throw new UnexpectedExceptionCaughtException("Building the path to a boot exe.", exception);
    }

    return path;
}

/// <summary>
/// Ignores all four arguments and returns 0 for every message; the unsafe modifier is required only
/// because one parameter is a void pointer.
/// </summary>
internal static unsafe uint ApplyImageCallback(uint msgid, ulong wparam, long lparam, void* ignored)
{
    return 0;
}

internal static void PopulateProfiles(ImageStore imageStore, DirectoryInfo rootInfo)
{
    // Turns each immediate sub-folder of rootInfo into an ImageProfile named after the folder,
    // fills it through PopulateProtectedMachines, and only then passes it to AddProfile. A failure
    // in any folder stops the loop: the profile being built never reaches AddProfile, while
    // profiles added on earlier passes stay in the store.
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    // Debug.Assert checks run only in debug builds; release builds continue past them without any
    // test.
    Debug.Assert(logger != null, "Failed to create a logger instance.");
    // One StringBuilder is reused for every log line, which is why each message begins with Clear.
    StringBuilder logMessage = new StringBuilder();
    Debug.Assert(logMessage != null, "Failed to create the log message string builder.");

    try
    {
        logMessage.Clear();
        logMessage.Append("Getting sub-folders under ");
        logMessage.Append(rootInfo.FullName);
        logMessage.Append("....");
        logger.LogDebugMessage(logMessage.ToString());

        // GetDirectories lists only direct children, not nested folders. An empty root gives zero
        // profiles and no error, while a missing root throws DirectoryNotFoundException, which the
        // general catch wraps.
        DirectoryInfo[] subFolders = rootInfo.GetDirectories();

        logMessage.Clear();
        logMessage.Append("Found ");
        logMessage.Append(Convert.ToString(subFolders.Length));
        logMessage.Append(" backup profile sub-folders");
        logger.LogDebugMessage(logMessage.ToString());

        foreach (DirectoryInfo subFolderInfo in subFolders)
        {
            logMessage.Clear();
            logMessage.Append("Found backup profile ");
            logMessage.Append(subFolderInfo.Name);
            logger.LogInfoMessage(logMessage.ToString());

            logMessage.Clear();
            logMessage.Append("Creating platform model image profile instance for ");
            logMessage.Append(subFolderInfo.Name);
            logMessage.Append("....");
            logger.LogDebugMessage(logMessage.ToString());

            // The folder name alone becomes the profile name; the full folder is handed on to
            // PopulateProtectedMachines through subFolderInfo.
            ImageProfile imageProfile = new ImageProfile(imageStore, subFolderInfo.Name);

            logger.LogDebugMessage("Created platform model image profile instance");

            logger.LogDebugMessage("Iterating over protected machine sub-folders...");

            // Must complete before AddProfile below, so the store only receives profiles whose
            // every protected machine parsed without error.
            PopulateProtectedMachines(imageProfile, subFolderInfo);

            logger.LogDebugMessage("Protected machine sub-folder processing complete.");

            logMessage.Clear();
            logMessage.Append("Adding platform model image profile instance to the image store for ");
            logMessage.Append(subFolderInfo.Name);
            logMessage.Append("....");
            logger.LogDebugMessage(logMessage.ToString());

            imageStore.AddProfile(imageProfile);

            logger.LogDebugMessage("Platform model image profile instance added.");
        }

        logMessage.Clear();
        logMessage.Append("All sub-folders under ");
        logMessage.Append(rootInfo.FullName);
        logMessage.Append(" processed");
        logger.LogDebugMessage(logMessage.ToString());
    }
    catch (TelriRoException exception)
    {
        // The failure is logged here and again at each Populate level it passes through, since
        // each logs before rethrowing; the same TelriRoException object then continues to the
        // caller.
        logMessage.Clear();
        logMessage.Append("EXCEPTION : ");
        logMessage.Append(exception.Message);
        logger.LogErrorMessage(logMessage.ToString());

        throw exception;
    }
    catch (Exception exception)
    {
        // Any other failure, for example UnauthorizedAccessException when a folder cannot be
        // listed, is logged and then wrapped.
        logMessage.Clear();
        logMessage.Append("EXCEPTION : ");
        logMessage.Append(exception.Message);
        logger.LogErrorMessage(logMessage.ToString());

        throw new UnexpectedExceptionCaughtException("Populating image store profiles.", exception);
    }
}

internal static void PopulateProtectedMachines(IImageProfile profile, DirectoryInfo profileInfo)
{
    // Creates one ProtectedMachine per sub-folder of profileInfo from that folder's Partitions.xml
    // and adds it to profile.ProtectedMachines. Under the root the XML must hold vault with host,
    // login and backupsetId, os with major, minor and build (sp optional), boot with mode, and
    // extents; each missing or short-form element throws a TelriRoException naming it. The first
    // bad folder aborts the whole loop, and machines from earlier folders remain in the profile.
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");
    StringBuilder logMessage = new StringBuilder();
    Debug.Assert(logMessage != null, "Failed to create the log message string builder.");

    try
    {
        // Element names are compared case-sensitively, as XML requires, so an element named Vault
        // would not satisfy vault.
        String fileName = "Partitions.xml";
        String vaultElementName = "vault";
        String hostElementName = "host";
        String loginElementName = "login";
        String backupSetIdElementName = "backupsetId";
        String osElementName = "os";
        String osVersionMajorElementName = "major";
        String osVersionMinorElementName = "minor";
        String osVersionBuildElementName = "build";
        String osSPNameElementName = "sp";
        String bootElementName = "boot";
        String osBootModeElementName = "mode";
        String osBootModeUEFI = "uefi";
        String osBootModeBIOS = "bios";
        String extentsElementName = "extents";

        logMessage.Clear();
        logMessage.Append("Getting sub-folders under ");
        logMessage.Append(profileInfo.FullName);
        logMessage.Append("....");
        logger.LogDebugMessage(logMessage.ToString());

        DirectoryInfo[] subFolders = profileInfo.GetDirectories();
        // A non-generic enumerator over the array; the loop casts each Current back to
        // DirectoryInfo.
        IEnumerator iter = subFolders.GetEnumerator();

        logMessage.Clear();
        logMessage.Append("Found ");
        logMessage.Append(Convert.ToString(subFolders.Length));
        logMessage.Append(" protected machine sub-folders");
        logger.LogDebugMessage(logMessage.ToString());

        while (iter.MoveNext())
        {
            DirectoryInfo subFolderInfo = (DirectoryInfo)(iter.Current);

            logMessage.Clear();
            logMessage.Append("Found protected machine ");
            logMessage.Append(subFolderInfo.Name);
            logger.LogInfoMessage(logMessage.ToString());

            logger.LogDebugMessage("Creating platform model protected machine instance....");

            // The machine object is created before any checks, but it reaches
            // profile.ProtectedMachines only through the Add after the whole XML has been
            // accepted.
            ProtectedMachine pm = new ProtectedMachine(profile);

            logger.LogDebugMessage("Created platform model protected machine instance");

            logMessage.Clear();
            logMessage.Append("Searching for partitions.xml file in ");
            logMessage.Append(subFolderInfo.Name);
            logMessage.Append("....");
            logger.LogDebugMessage(logMessage.ToString());

            StringBuilder builder = new StringBuilder();
            builder.Append(Path.Combine(subFolderInfo.FullName, fileName));

            String partitionsMetadataFile = builder.ToString();
            // A machine folder without Partitions.xml aborts the whole profile rather than being
            // skipped.
            if (!File.Exists(partitionsMetadataFile))
            {
                logMessage.Clear();
                logMessage.Append("Partitions.xml file not found at ");
                logMessage.Append(partitionsMetadataFile);
                logger.LogErrorMessage(logMessage.ToString());
                throw new TelriRoException("Failed to process image store protected machine - partitions.xml file not found.");
            }

            logMessage.Clear();
            logMessage.Append("Partitions.xml file found at ");
            logMessage.Append(partitionsMetadataFile);
            logger.LogInfoMessage(logMessage.ToString());

            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities referenced by the
            // file; the document is parsed from its own content only.
            document.XmlResolver = null;
            // Malformed XML makes Load throw XmlException, which is not a TelriRoException and so
            // ends up wrapped by the general catch.
            document.Load(partitionsMetadataFile);

            logger.LogDebugMessage("Partitions.xml loaded into memory for parsing");

            System.Xml.XmlElement documentRoot = document.DocumentElement;
            // IsEmpty is true only for the short form <x/>; <x></x> counts as not empty, so text
            // read from an element that passed this test can still be an empty string.
            if (documentRoot != null && !documentRoot.IsEmpty)
            {
                // The string indexer returns the first child element with that exact name, or
                // null; later elements with the same name are ignored.
                System.Xml.XmlElement vaultElement = documentRoot[vaultElementName];
                if (vaultElement != null && !vaultElement.IsEmpty)
                {
                    System.Xml.XmlElement hostElement = vaultElement[hostElementName];
                    if (hostElement != null && !hostElement.IsEmpty)
                    {
                        // The host text becomes Vault while Name comes from the folder name, so
                        // the log line labelled Host shows the folder name, not the XML value.
                        pm.Vault = hostElement.InnerText.Trim();
                        pm.Name = subFolderInfo.Name;
                        logger.LogInfoMessage("Host : " + pm.Name);

                        System.Xml.XmlElement loginElement = vaultElement[loginElementName];
                        if (loginElement != null && !loginElement.IsEmpty)
                        {
                            pm.Login = loginElement.InnerText.Trim();
                            logger.LogInfoMessage("Login : " + pm.Login);

                            // backupsetId, like host and login, is looked up under vault; os, boot
                            // and extents further down are looked up under the document root.
                            System.Xml.XmlElement backupsetIdElement = vaultElement[backupSetIdElementName];
                            if (backupsetIdElement != null && !backupsetIdElement.IsEmpty)
                            {
                                UInt64 backupSetId;
                                // Default integer parsing allows surrounding whitespace and
                                // decimal digits: " 42 " gives 42, while -5, 1.5 or a value above
                                // UInt64.MaxValue fail and throw.
                                if (!UInt64.TryParse(backupsetIdElement.InnerText, out backupSetId))
                                {
                                    logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml contains invalid backup set id value.");
                                    throw new TelriRoException("Failed to process image store protected machine - partitions.xml contains invalid backup set id value.");
                                }
                                pm.BackupSetId = backupSetId;
                                logger.LogInfoMessage("Backup set id : " + Convert.ToString(pm.BackupSetId));

                                System.Xml.XmlElement osElement = documentRoot[osElementName];
                                if (osElement != null && !osElement.IsEmpty)
                                {
                                    // The builder still holds the Partitions.xml path; it is
                                    // cleared and reused to assemble the version log line, e.g.
                                    // "Version : 10 0 1234".
                                    builder.Clear();

                                    System.Xml.XmlElement osVersionMajorElement = osElement[osVersionMajorElementName];
                                    if (osVersionMajorElement != null && !osVersionMajorElement.IsEmpty)
                                    {
                                        int osVersionMajor;
                                        // int.TryParse rejects values beyond the Int32 range, e.g.
                                        // 3000000000, so such a value throws here instead of being
                                        // stored.
                                        if (!int.TryParse(osVersionMajorElement.InnerText, out osVersionMajor))
                                        {
                                            logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml contains invalid OS major version value.");
                                            throw new TelriRoException("Failed to process image store protected machine - partitions.xml contains invalid OS major version value.");
                                        }
                                        pm.OSVersionMajor = osVersionMajor;
                                        builder.Append("Version : ");
                                        // The cast only changes the display: a stored -1 is logged
                                        // as 4294967295, while pm.OSVersionMajor keeps -1.
                                        builder.Append(Convert.ToString((UInt32)pm.OSVersionMajor)); /* Display as unsigned */

                                        System.Xml.XmlElement osVersionMinorElement = osElement[osVersionMinorElementName];
                                        if (osVersionMinorElement != null && !osVersionMinorElement.IsEmpty)
                                        {
                                            int osVersionMinor;
                                            if (!int.TryParse(osVersionMinorElement.InnerText, out osVersionMinor))
                                            {
                                                logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml contains invalid OS minor version value.");
                                                throw new TelriRoException("Failed to process image store protected machine - partitions.xml contains invalid OS minor version value.");
                                            }
                                            pm.OSVersionMinor = osVersionMinor;
                                            builder.Append(" ");
                                            builder.Append(Convert.ToString((UInt32)pm.OSVersionMinor)); /* Display as unsigned */

                                            System.Xml.XmlElement osVersionBuildElement = osElement[osVersionBuildElementName];
                                            if (osVersionBuildElement != null && !osVersionBuildElement.IsEmpty)
                                            {
                                                int osVersionBuild;
                                                if (!int.TryParse(osVersionBuildElement.InnerText, out osVersionBuild))
                                                {
                                                    logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml contains invalid OS build number value.");
                                                    throw new TelriRoException("Failed to process image store protected machine - partitions.xml contains invalid OS build number value.");
                                                }
                                                pm.OSVersionBuild = osVersionBuild;
                                                builder.Append(" ");
                                                builder.Append(Convert.ToString((UInt32)pm.OSVersionBuild)); /* Display as unsigned */
                                                // The version line is logged only once all three
                                                // parts have parsed; a failure on minor or build
                                                // throws before any of it is logged.
                                                logger.LogInfoMessage(builder.ToString());

                                                // sp is the only optional element in the os section:
                                                // when it is absent or short-form, ServicePackLevel
                                                // is left unset and parsing goes on.
                                                System.Xml.XmlElement osPackElement = osElement[osSPNameElementName];
                                                if (osPackElement != null && !osPackElement.IsEmpty)
                                                {
                                                    pm.ServicePackLevel = osPackElement.InnerText.Trim();
                                                    logger.LogInfoMessage("Service pack level : " + pm.ServicePackLevel);
                                                }

                                                System.Xml.XmlElement bootElement = documentRoot[bootElementName];
                                                if (bootElement != null && !bootElement.IsEmpty)
                                                {
                                                    System.Xml.XmlElement osBootModeElement = bootElement[osBootModeElementName];
                                                    if (osBootModeElement != null && !osBootModeElement.IsEmpty)
                                                    {
                                                        // Because <mode></mode> passes the IsEmpty test,
                                                        // empty text is caught here separately.
                                                        String osBootModeValue = osBootModeElement.InnerText;
                                                        if (String.IsNullOrEmpty(osBootModeValue))
                                                        {
                                                            logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml OS firmware element is missing or empty.");
                                                            throw new TelriRoException("Failed to process image store protected machine - partitions.xml OS firmware element is missing or empty.");
                                                        }
                                                        logger.LogInfoMessage("Firmware : " + osBootModeValue);
                                                        // Lower-casing both sides makes the match
                                                        // case-insensitive, so UEFI, Uefi and uefi all
                                                        // select Firmware.UEFI. Surrounding spaces are not
                                                        // trimmed, so " uefi" falls through to the invalid
                                                        // boot mode error.
                                                        if (osBootModeValue.ToLower() == osBootModeUEFI.ToLower())
                                                        {
                                                            pm.Firmware = Firmware.UEFI;
                                                        }
                                                        else if (osBootModeValue.ToLower() == osBootModeBIOS.ToLower())
                                                        {
                                                            pm.Firmware = Firmware.BIOS;
                                                        }
                                                        else
                                                        {
                                                            logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml contains invalid OS boot mode value.");
                                                            throw new TelriRoException("Failed to process image store protected machine - partitions.xml contains invalid OS boot mode value.");
                                                        }

                                                        // extents is checked last, after Firmware has been
                                                        // set, so a file with a bad boot mode fails on that
                                                        // first even if extents is missing as well.
                                                        System.Xml.XmlElement volumesElement = documentRoot[extentsElementName];
                                                        if (volumesElement != null && !volumesElement.IsEmpty)
                                                        {
                                                            logger.LogDebugMessage("Partitions.xml parsed successfully");

                                                            logger.LogDebugMessage("Iterating over protected machine extents...");

                                                            // PopulateVolumes receives the machine, its folder
                                                            // and the extents element; its exceptions pass
                                                            // through the catches here, so a TelriRoException
                                                            // from it aborts this loop too.
                                                            PopulateVolumes(pm, subFolderInfo, volumesElement);

                                                            logger.LogDebugMessage("Protected machine extents processing complete.");
                                                        }
                                                        else
                                                        {
                                                            logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml OS extents element is missing or empty.");
                                                            throw new TelriRoException("Failed to process image store protected machine - partitions.xml OS extents element is missing or empty.");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml OS boot mode element is missing or empty.");
                                                        throw new TelriRoException("Failed to process image store protected machine - partitions.xml OS boot mode element is missing or empty.");
                                                    }
                                                }
                                                else
                                                {
                                                    logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml boot element is missing or empty.");
                                                    throw new TelriRoException("Failed to process image store protected machine - partitions.xml boot element is missing or empty.");
                                                }
                                            }
                                            else
                                            {
                                                logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml OS build number element is missing or empty.");
                                                throw new TelriRoException("Failed to process image store protected machine - partitions.xml OS build number element is missing or empty.");
                                            }
                                        }
                                        else
                                        {
                                            logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml OS minor version element is missing or empty.");
                                            throw new TelriRoException("Failed to process image store protected machine - partitions.xml OS minor version element is missing or empty.");
                                        }
                                    }
                                    else
                                    {
                                        logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml OS major version element is missing or empty.");
                                        throw new TelriRoException("Failed to process image store protected machine - partitions.xml OS major version element is missing or empty.");
                                    }
                                }
                                else
                                {
                                    logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml OS element is missing or empty.");
                                    throw new TelriRoException("Failed to process image store protected machine - partitions.xml OS element is missing or empty.");
                                }
                            }
                            else
                            {
                                logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml vault backup set id element is missing or empty.");
                                throw new TelriRoException("Failed to process image store protected machine - partitions.xml vault backup set id element is missing or empty.");
                            }
                        }
                        else
                        {
                            logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml vault login element is missing or empty.");
                            throw new TelriRoException("Failed to process image store protected machine - partitions.xml vault login element is missing or empty.");
                        }
                    }
                    else
                    {
                        logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml vault host element is missing or empty.");
                        throw new TelriRoException("Failed to process image store protected machine - partitions.xml vault host element is missing or empty.");
                    }
                }
                else
                {
                    logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml vault element is missing or empty.");
                    throw new TelriRoException("Failed to process image store protected machine - partitions.xml vault element is missing or empty.");
                }
            }
            else
            {
                logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml document root is missing or empty.");
                throw new TelriRoException("Failed to process image store protected machine - partitions.xml document root is missing or empty.");
            }

            logMessage.Clear();
            logMessage.Append("Adding platform model protected machine instance to the image store for ");
            logMessage.Append(subFolderInfo.Name);
            logMessage.Append("....");
            logger.LogDebugMessage(logMessage.ToString());

            // Reached only when no check above threw, so the collection only gains fully populated
            // machines.
            profile.ProtectedMachines.Add(pm);

            logger.LogDebugMessage("Platform model protected machine instance added");
        }

        logMessage.Clear();
        logMessage.Append("All sub-folders under ");
        logMessage.Append(profileInfo.FullName);
        logMessage.Append(" processed");
        logger.LogDebugMessage(logMessage.ToString());
    }
    catch (TelriRoException exception)
    {
        // Logs and rethrows the same object; when PopulateProfiles is the caller, it logs the
        // message once more.
        logMessage.Clear();
        logMessage.Append("EXCEPTION : ");
        logMessage.Append(exception.Message);
        logger.LogErrorMessage(logMessage.ToString());

        throw exception;
    }
    catch (Exception exception)
    {
        // Other failures, e.g. an IOException while reading the file, are logged and wrapped.
        logMessage.Clear();
        logMessage.Append("EXCEPTION : ");
        logMessage.Append(exception.Message);
        logger.LogErrorMessage(logMessage.ToString());

        throw new UnexpectedExceptionCaughtException("Populating image store protected machines.", exception);
    }
}

internal static void PopulateImageFile(ImageVolume imageVolume, DirectoryInfo volumeInfo)
{
    // Fills imageVolume.ImageFile from the folder volumeInfo, which must contain a file named
    // Volume and an info.xml. The index comes from the required INDEX attribute of the IMAGE
    // element; the WINDOWS section and every field in it are optional, and numbers that do not
    // parse are skipped rather than rejected. ImageFile is assigned only at the end, so any
    // failure leaves imageVolume without an assignment from this call.
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");
    StringBuilder logMessage = new StringBuilder();
    Debug.Assert(logMessage != null, "Failed to create the log message string builder.");

    try
    {
        // The image file name is fixed, and only its existence is checked here, not its content.
        String fileName = "Volume";
        StringBuilder builder = new StringBuilder();
        builder.Append(Path.Combine(volumeInfo.FullName, fileName));
        String imagePath = builder.ToString();

        logMessage.Clear();
        logMessage.Append("Looking for the image backup file at ");
        logMessage.Append(imagePath);
        logMessage.Append("....");
        logger.LogDebugMessage(logMessage.ToString());

        if (!File.Exists(imagePath))
        {
            logMessage.Clear();
            logMessage.Append("Image backup file not found at ");
            logMessage.Append(imagePath);
            logger.LogErrorMessage(logMessage.ToString());
            throw new TelriRoException("Failed to process image store backup volume - Volume file not found.");
        }

        logMessage.Clear();
        logMessage.Append("Found image file ");
        logMessage.Append(imagePath);
        logger.LogInfoMessage(logMessage.ToString());

        // The same builder and name variable are reused for the metadata file in the same folder.
        fileName = "info.xml";
        builder.Clear();
        builder.Append(Path.Combine(volumeInfo.FullName, fileName));
        String infoMetadataPath = builder.ToString();

        logMessage.Clear();
        logMessage.Append("Looking for the info.xml file at ");
        logMessage.Append(infoMetadataPath);
        logMessage.Append("....");
        logger.LogDebugMessage(logMessage.ToString());

        if (!File.Exists(infoMetadataPath))
        {
            logMessage.Clear();
            logMessage.Append("Info.xml file not found at ");
            logMessage.Append(infoMetadataPath);
            logger.LogErrorMessage(logMessage.ToString());
            throw new TelriRoException("Failed to process image store backup volume - info.xml file not found.");
        }

        logMessage.Clear();
        logMessage.Append("Info.xml file found at ");
        logMessage.Append(infoMetadataPath);
        logger.LogDebugMessage(logMessage.ToString());

        System.Xml.XmlDocument document = new System.Xml.XmlDocument();
        // External references in info.xml are not resolved either, as with Partitions.xml.
        document.XmlResolver = null;
        document.Load(infoMetadataPath);
        System.Xml.XmlElement infoMetadataRoot = document.DocumentElement;
        // The root must exist and not be in short form; its own name is not checked.
        if (infoMetadataRoot != null && !infoMetadataRoot.IsEmpty)
        {
            // The element names here are upper case and matched case-sensitively, unlike the
            // lower-case names in Partitions.xml.
            String imageIndexAttributeName = "INDEX";
            String win32ElementName = "WINDOWS";
            String productNameElementName = "PRODUCTNAME";
            String prodoctEditionIdName = "EDITIONID";
            String installationTypeName = "INSTALLATIONTYPE";
            String halName = "HAL";
            String productTypeName = "PRODUCTTYPE";
            String productSuiteName = "PRODUCTSUITE";
            String languageElementName = "LANGUAGES";
            String languageTagName = "LANGUAGE";
            String defaultLanguageTagName = "DEFAULT";
            String productVersionElementName = "VERSION";
            String productVersionMinor = "MINOR";
            String productVersionMajor = "MAJOR";
            String productVersionBuildNumber = "BUILD";
            String productVersionSPBuildNumber = "SPBUILD";
            String productVersionSPLevel = "SPLEVEL";
            String windowsPathElementName = "SYSTEMROOT";

            ImageFile imageFile = null;
            // IMAGE is required; without it the method throws before touching imageVolume.
            System.Xml.XmlElement imageElement = infoMetadataRoot["IMAGE"];
            if (imageElement != null && !imageElement.IsEmpty)
            {
                // GetAttribute returns an empty string rather than null for a missing attribute,
                // so the one test covers both missing and empty.
                String buffer = imageElement.GetAttribute(imageIndexAttributeName);
                if (String.IsNullOrEmpty(buffer))
                {
                    logger.LogErrorMessage("Failed to process image store backup volume - info.xml image index element is missing or empty.");
                    throw new TelriRoException("Failed to process image store backup volume - info.xml image index element is missing or empty.");
                }
                // Quote characters inside the value are stripped before parsing, so an attribute
                // whose text is "3" with the quote marks included parses as 3.
                buffer = buffer.Replace("\"", String.Empty);
                int imageIndex;
                // TryParse accepts surrounding whitespace and a leading sign, so a negative index
                // parses and is kept as it is.
                if (!int.TryParse(buffer, out imageIndex))
                {
                    logger.LogErrorMessage("Failed to process image store backup volume - info.xml contains invalid image index value - must be a number.");
                    throw new TelriRoException("Failed to process image store backup volume - info.xml contains invalid image index value - must be a number.");
                }
                // The unsigned cast affects only this log line; a parsed -1 would be shown as
                // 4294967295.
                logger.LogInfoMessage("Image index : " + Convert.ToString((UInt32)imageIndex)); /* Display as unsigned */

                logMessage.Clear();
                logMessage.Append("Creating a new platform model image file at path ");
                logMessage.Append(imagePath);
                logMessage.Append(" and index ");
                logMessage.Append(Convert.ToString(imageIndex));
                logMessage.Append("....");
                logger.LogDebugMessage(logMessage.ToString());

                // The ImageFile is built as soon as the index is known, so it exists even when the
                // WINDOWS section is absent; in that case OSConfiguration is never set here.
                imageFile = new ImageFile(imagePath, imageIndex);

                logMessage.Clear();
                logMessage.Append("Created a new platform model image file at path ");
                logMessage.Append(imagePath);
                logMessage.Append(" and index ");
                logMessage.Append(Convert.ToString(imageIndex));
                logger.LogDebugMessage(logMessage.ToString());

                // Only a null check is made: a short-form WINDOWS element still yields an
                // ImageFileOS, with every field left unset.
                System.Xml.XmlElement windowsElement = imageElement[win32ElementName];
                if (windowsElement != null)
                {
                    logger.LogDebugMessage("Found a windows OS configuration section");

                    logger.LogDebugMessage("Creating a new platform model image file OS configuration instance...");

                    ImageFileOS osConfiguration = new ImageFileOS();

                    // Each child is looked up once up front; any of them may be null, and each
                    // null simply leaves the matching field unset.
                    System.Xml.XmlElement productNameElement = windowsElement[productNameElementName];
                    System.Xml.XmlElement productEditionElement = windowsElement[prodoctEditionIdName];
                    System.Xml.XmlElement installationTypeElement = windowsElement[installationTypeName];
                    System.Xml.XmlElement halElement = windowsElement[halName];
                    System.Xml.XmlElement productTypeElement = windowsElement[productTypeName];
                    System.Xml.XmlElement productSuiteElement = windowsElement[productSuiteName];
                    System.Xml.XmlElement languagesElement = windowsElement[languageElementName];
                    System.Xml.XmlElement productVersionElement = windowsElement[productVersionElementName];
                    System.Xml.XmlElement windowsPathElement = windowsElement[windowsPathElementName];

                    // This and the other text values below are trimmed before being stored.
                    if (productNameElement != null)
                    {
                        osConfiguration.ProductName = productNameElement.InnerText.Trim();
                        logger.LogInfoMessage("OS product name : " + osConfiguration.ProductName);
                    }

                    if (productTypeElement != null)
                    {
                        osConfiguration.ProductType = productTypeElement.InnerText.Trim();
                        logger.LogInfoMessage("Product type  : " + osConfiguration.ProductType);
                    }

                    if (productSuiteElement != null)
                    {
                        osConfiguration.ProductSuite = productSuiteElement.InnerText.Trim();
                        logger.LogInfoMessage("Product suite  : " + osConfiguration.ProductSuite);
                    }

                    // EditionId is stored but, unlike its neighbours, not logged.
                    if (productEditionElement != null)
                    {
                        osConfiguration.EditionId = productEditionElement.InnerText.Trim();
                    }

                    // Each number goes through the shared variable number, and a field is set only
                    // when its element exists and parses: MAJOR 10 with a non-numeric MINOR sets
                    // VersionMajor only and logs "Product version : 10".
                    if (productVersionElement != null)
                    {
                        int number;
                        StringBuilder versionBuilder = new StringBuilder();
                        versionBuilder.Clear();
                        versionBuilder.Append("Product version : ");

                        System.Xml.XmlElement majorVersionElement = productVersionElement[productVersionMajor];
                        System.Xml.XmlElement minorVersionElement = productVersionElement[productVersionMinor];
                        System.Xml.XmlElement buildNumberElement = productVersionElement[productVersionBuildNumber];
                        System.Xml.XmlElement spBuildNumberElement = productVersionElement[productVersionSPBuildNumber];
                        System.Xml.XmlElement spLevelElement = productVersionElement[productVersionSPLevel];

                        if (majorVersionElement != null && int.TryParse(majorVersionElement.InnerText.Trim(), out number))
                        {
                            osConfiguration.VersionMajor = number;
                            versionBuilder.Append(Convert.ToString(osConfiguration.VersionMajor));
                        }
                        if (minorVersionElement != null && int.TryParse(minorVersionElement.InnerText.Trim(), out number))
                        {
                            osConfiguration.VersionMinor = number;
                            versionBuilder.Append(" " + Convert.ToString(osConfiguration.VersionMinor));
                        }
                        if (buildNumberElement != null && int.TryParse(buildNumberElement.InnerText.Trim(), out number))
                        {
                            osConfiguration.VersionBuild = number;
                            versionBuilder.Append(" " + Convert.ToString(osConfiguration.VersionBuild));
                        }
                        logger.LogInfoMessage(versionBuilder.ToString());

                        // The builder is reused for the service pack line; level and build each
                        // appear in it only when they parsed.
                        versionBuilder.Clear();
                        versionBuilder.Append("Service pack : ");
                        if (spLevelElement != null && int.TryParse(spLevelElement.InnerText.Trim(), out number))
                        {
                            osConfiguration.ServicePackLevel = number;
                            versionBuilder.Append(Convert.ToString(osConfiguration.ServicePackLevel));
                        }
                        if (spBuildNumberElement != null && int.TryParse(spBuildNumberElement.InnerText.Trim(), out number))
                        {
                            osConfiguration.ServicePackBuild = number;
                            versionBuilder.Append(Convert.ToString(osConfiguration.ServicePackBuild));
                        }
                        logger.LogInfoMessage(versionBuilder.ToString());
                    }

                    // SystemRoot is what DoCreateNewBCDStoreBootEntry later joins to the volume's
                    // drive letter to build the boot entry's device path.
                    if (windowsPathElement != null)
                    {
                        osConfiguration.SystemRoot = windowsPathElement.InnerText.Trim();
                        logger.LogInfoMessage("System root : " + osConfiguration.SystemRoot);
                    }

                    if (installationTypeElement != null)
                    {
                        osConfiguration.InstallationType = installationTypeElement.InnerText.Trim();
                        logger.LogInfoMessage("OS installation type : " + osConfiguration.InstallationType);
                    }

                    if (halElement != null)
                    {
                        osConfiguration.HAL = halElement.InnerText.Trim();
                        logger.LogInfoMessage("HAL driver : " + osConfiguration.HAL);
                    }

                    // Only the first LANGUAGE child and the first DEFAULT child are read; Locale
                    // is later passed on when the BCD boot entry is created.
                    if (languagesElement != null)
                    {
                        System.Xml.XmlElement languageElement = languagesElement[languageTagName];
                        System.Xml.XmlElement defaultLanguageElement = languagesElement[defaultLanguageTagName];
                        if (languageElement != null)
                        {
                            osConfiguration.Locale = languageElement.InnerText.Trim();
                        }
                        if (defaultLanguageElement != null)
                        {
                            osConfiguration.DefaultLocale = defaultLanguageElement.InnerText.Trim();
                        }
                    }

                    logger.LogDebugMessage("Created a new platform model image file OS configuration instance");

                    logger.LogDebugMessage("Adding platform model image file OS configuration instance to the image file instance....");

                    // Attached after all optional fields have been read.
                    imageFile.OSConfiguration = osConfiguration;

                    logger.LogDebugMessage("Platform model image file OS configuration instance added");
                }
            }
            else
            {
                logger.LogErrorMessage("Failed to process image store backup volume - info.xml image element is missing or empty.");
                throw new TelriRoException("Failed to process image store backup volume - info.xml image element is missing or empty.");
            }

            logger.LogDebugMessage("Adding platform model image file instance to the image store....");

            // imageFile is not null here: the only path that leaves it null throws in the else
            // branch above.
            imageVolume.ImageFile = imageFile;

            logger.LogDebugMessage("Platform model image file instance added");

        }
        else
        {
            logger.LogErrorMessage("Failed to process image store backup volume - info.xml document root is missing or empty.");
            throw new TelriRoException("Failed to process image store backup volume - info.xml document root is missing or empty.");
        }
    }
    catch (TelriRoException exception)
    {
        // Logged, then rethrown; the TelriRoException message names the missing file or element.
        logMessage.Clear();
        logMessage.Append("EXCEPTION : ");
        logMessage.Append(exception.Message);
        logger.LogErrorMessage(logMessage.ToString());

        throw exception;
    }
    catch (Exception exception)
    {
        logMessage.Clear();
        logMessage.Append("EXCEPTION : ");
        logMessage.Append(exception.Message);
        logger.LogErrorMessage(logMessage.ToString());

        throw new UnexpectedExceptionCaughtException("Populating image file for image volume.", exception);
    }
}

/// <summary>
/// Logs one message and returns; the task is not read and no disk is changed. The methods that
/// follow through DoCreateNewBCDStore have the same shape and differ only in the message.
/// </summary>
internal static void DoApplyImageVolumeToDisk(ITask task) {
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");

    logger.LogInfoMessage("Restoring an image to a disk.");
}

/// <summary>
/// Logging only, with no try block of its own, so an exception from creating the logger reaches the
/// caller unwrapped.
/// </summary>
internal static void DoApplyImageVolumeToDiskSegment(ITask task) {
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");

    logger.LogInfoMessage("Restoring an image to a disk segment.");
}

internal static void DoApplyImageVolumeToPartition(ITask task) {
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");

    logger.LogInfoMessage("Restoring an image to a partition.");
}

/// <summary>
/// Logging only; an image is actually written to a volume by DoWriteImageToVolume through
/// ImagingAPI.
/// </summary>
internal static void DoApplyImageVolumeToVolume(ITask task) {
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");

    logger.LogInfoMessage("Restoring an image to a volume.");
}

/// <summary>
/// Logging only; drive letters are actually changed through VDSAPI in DoSetVolumeDriveLetter.
/// </summary>
internal static void DoAssignImageVolumeDriveLetter(ITask task) {
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");

    logger.LogInfoMessage("Restoring a restored volume drive letter.");
}

/// <summary>
/// Logging only; the disk is left as it is.
/// </summary>
internal static void DoCleanDisk(ITask task) {
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");

    logger.LogInfoMessage("Cleaning a disk - NOOP for 12.0.0");
}

/// <summary>
/// Logging only; no partitions are created on the disk, and the MBR variant below behaves the same.
/// </summary>
internal static void DoCreateMandatoryPartitionsGPT(ITask task) {
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");

    logger.LogInfoMessage("Creating mandatory partitions on a GPT disk.");
}

internal static void DoCreateMandatoryPartitionsMBR(ITask task) {
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");

    logger.LogInfoMessage("Creating mandatory partitions on an MBR disk.");
}

/// <summary>
/// Logging only, like DoCreateNewBCDStore below; neither touches a store.
/// </summary>
internal static void DoCreateNewBCDBootManager(ITask task) {
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");

    logger.LogInfoMessage("Creating a new boot manager in the BCD store -- NOOP in 12.0.0, currently done when we create a new BCD store entry.");
}

/// <summary>
/// Logging only; no store file is created by this method.
/// </summary>
internal static void DoCreateNewBCDStore(ITask task) {
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");

    logger.LogInfoMessage("Creating a new BCD store -- NOOP in 12.0.0, currently done when we create a new BCD store entry.");
}

internal static void DoCreateNewBCDStoreBootEntry(ITask task) {
    // Creates an OS loader boot entry for the restored Windows installation. The task must carry a
    // volume with a drive letter, an image file, and OS configuration with a non-empty SystemRoot;
    // each gap is logged and thrown as ImproperlyConfiguredTaskException. The drive letter and
    // SystemRoot are joined into a device path which, with the optional locale, goes to
    // BootAPI.CreateBootEntryFor.
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogInfoMessage("Creating a new BCD store OS loader entry.");

        // A task of another type makes the cast throw InvalidCastException, which the general
        // catch wraps; the assert only covers a null task, and only in debug builds.
        TaskCreateNewBCDStoreBootEntry createNewBCDStoreBootEntryTask = (TaskCreateNewBCDStoreBootEntry)task;
        Debug.Assert(createNewBCDStoreBootEntryTask != null);
        IImageVolume targetVolume = createNewBCDStoreBootEntryTask.VolumeToRestore;
        if (targetVolume == null)
        {
            logger.LogErrorMessage("No volume to restore found in create new BCD store boot entry request.");
            throw new ImproperlyConfiguredTaskException(task, "No volume to restore found in create new BCD store boot entry request.");
        }
        String volumeDriveLetter = targetVolume.DriveLetter;
        if (String.IsNullOrEmpty(volumeDriveLetter))
        {
            logger.LogErrorMessage("No volume drive letter found in create new BCD store entry request.");
            throw new ImproperlyConfiguredTaskException(task, "No volume drive letter found in create new BCD store entry request.");
        }
        IImageFile imageFile = targetVolume.ImageFile;
        if (imageFile == null)
        {
            logger.LogErrorMessage("No image volume file found in create new BCD store boot entry request.");
            throw new ImproperlyConfiguredTaskException(task, "No image volume file found in create new BCD store boot entry request.");
        }
        IImageFileOS imageConfiguration = imageFile.OSConfiguration;
        if (imageConfiguration == null)
        {
            logger.LogErrorMessage("No OS configuration information found in create new BCD store boot entry request.");
            throw new ImproperlyConfiguredTaskException(task, "No OS configuration information found in create new BCD store boot entry request.");
        }
        String devicePath = null;
        // SystemRoot and Locale are the values PopulateImageFile reads from info.xml; Locale may
        // be null or empty and is passed on as it is.
        String windowsPath = imageConfiguration.SystemRoot;
        String locale = imageConfiguration.Locale;
        if (String.IsNullOrEmpty(windowsPath))
        {
            logger.LogErrorMessage("No OS system root found in create new BCD store boot entry request.");
            throw new ImproperlyConfiguredTaskException(task, "No OS system root found in create new BCD store boot entry request.");
        }
        // A SystemRoot that does not begin with the drive letter is placed under it: letter D:
        // with root Windows gives D:\Windows, and letter D:\ gives the same because no second
        // backslash is added. A root that already begins with the letter, e.g. D:\Windows, is used
        // unchanged.
        if (!windowsPath.StartsWith(volumeDriveLetter))
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(volumeDriveLetter);
            if (!volumeDriveLetter.EndsWith("\\")) builder.Append("\\");
            builder.Append(windowsPath);
            devicePath = builder.ToString();
        }
        else
        {
            devicePath = windowsPath;
        }
        StringBuilder logMessage = new StringBuilder();
        logMessage.Clear();
        logMessage.Append("Source for OS loader boot entry : ");
        logMessage.Append(devicePath);
        // The locale is added to the log only when present, but it is passed to CreateBootEntryFor
        // in every case.
        if (!String.IsNullOrEmpty(locale))
        {
            logMessage.Append("  Locale : ");
            logMessage.Append(locale);
        }
        logger.LogInfoMessage(logMessage.ToString());

        // A new BootAPI is created for each call; only the device path and the locale are handed
        // to it, with no store path.
        BootAPI capi = new BootAPI();
        capi.CreateBootEntryFor(devicePath, locale);

        logger.LogInfoMessage("BCD store boot entry created.");

    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Creating a new BCD store boot entry.", exception);
    }
}

internal static void DoFormatVolume(ITask task) {
    // Formats the volume named by the task once it is found on the recovery machine, unless any of
    // its partitions marks it as a system volume: a GPT partition of type GPTPartitionTypeMSR or
    // GPTPartitionTypeSystem, or an MBR boot partition. Such volumes are left untouched and
    // nothing is logged for them. Other volumes are formatted through VDSAPI by NT device name
    // with the task's label and file system.
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogInfoMessage("Formatting a volume.");

        TaskFormatVolume formatVolumeTask = (TaskFormatVolume)task;
        Debug.Assert(formatVolumeTask != null);
        IImageVolume imageVolume = formatVolumeTask.VolumeToRestore;

        IVolume targetVolume = formatVolumeTask.Target;
        if (targetVolume == null)
        {
            logger.LogErrorMessage("No target volume found in format volume request.");
            throw new ImproperlyConfiguredTaskException(task, "No target volume found in format volume request.");
        }

        // The task's volume comes from the backup model; FindMatchingVolumeIn looks for the
        // corresponding volume in task.Machine, and only that match is used from here on.
        IVolume matchingVolume = DiskManagementUtility.FindMatchingVolumeIn(targetVolume, task.Machine);
        if (matchingVolume == null)
        {
            logger.LogErrorMessage("Target volume for format volume request not found in the platform model.");
            throw new ImproperlyConfiguredTaskException(task, "Target volume for format volume request not found in the platform model.");
        }

        // Starts false, so a volume with no partitions, or with only partitions of other types, is
        // formatted.
        bool isSystemVolume = false;
        IPartition[] partitions = matchingVolume.GetPartitions();
        for (int i = 0; i < partitions.Length; ++i)
        {
            IPartition partition = partitions[i];
            // GetType equality matches only the exact classes PartitionGPT and PartitionMBR; an
            // instance of a derived class matches neither branch and counts as non-system.
            if (partition.GetType() == typeof(PartitionGPT))
            {
                IPartitionGPT gptPartition = (IPartitionGPT)partition;
                Debug.Assert(gptPartition != null);

                // The first system partition found ends the scan, since one is enough to skip the
                // format.
                Guid msr = PartitionGPTConstants.GPTPartitionTypeMSR;
                if (gptPartition.GPTPartitionType == msr)
                {
                    isSystemVolume = true;
                    break;
                }

                Guid esp = PartitionGPTConstants.GPTPartitionTypeSystem;
                if (gptPartition.GPTPartitionType == esp)
                {
                    isSystemVolume = true;
                    break;
                }
            }
            else if (partition.GetType() == typeof(PartitionMBR))
            {
                IPartitionMBR mbrPartition = (IPartitionMBR)partition;
                Debug.Assert(mbrPartition != null);

                // For MBR partitions only the boot flag counts; partition type codes are not
                // examined.
                if (mbrPartition.IsBootPartition)
                {
                    isSystemVolume = true;
                    break;
                }
            }
        }
        // System volumes land in this empty branch: no format and no log line.
        if (isSystemVolume)
        {
        }
        else
        {
            /* Format the other non-system, non-boot, non-mandatory partitions */

            INTDevice ntDevice = matchingVolume.NTDevice;
            if (ntDevice == null)
            {
                logger.LogErrorMessage("No target volume NT device name found in format volume request.");
                throw new ImproperlyConfiguredTaskException(task, "No target volume NT device name found in format volume request.");
            }

            // Label may be null or empty and is passed on as it is, with the log showing (null or
            // empty); FileSystem is not checked here.
            String label = formatVolumeTask.Label;
            String fileSystem = formatVolumeTask.FileSystem;


            String ntDeviceName = ntDevice.Name;
            StringBuilder logMessage = new StringBuilder();
            logMessage.Clear();
            logMessage.Append("Volume device name : ");
            logMessage.Append(ntDeviceName);
            logMessage.Append("  Label : ");
            if (String.IsNullOrEmpty(label))
            {
                logMessage.Append("(null or empty)");
            }
            else
            {
                logMessage.Append(label);
            }
            logMessage.Append("  File system : ");
            logMessage.Append(fileSystem);
            logger.LogInfoMessage(logMessage.ToString());

            // Each call brings up its own VDSAPI instance, with Initialize before FormatVolume and
            // TearDown after it, in that order.
            VDSAPI capi = new VDSAPI();
            capi.Initialize();
            capi.FormatVolume(ntDeviceName, label, fileSystem);
            capi.TearDown();

            logger.LogInfoMessage("Volume formatted.");
        }
    }
    catch (TelriRoException exception)
    {
        throw exception;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Formatting win machine volume.", exception);
    }
}

internal static void DoRemoveBCDApplication(ITask task) {
    // Removes one application object, identified by its Guid, from the task's BCD store via
    // BootAPI. Store and application must be present and the id must not be Guid.Empty; each gap
    // is logged and thrown as ImproperlyConfiguredTaskException. An empty FilePath is logged as
    // the system store and passed to BootAPI unchanged.
    StringBuilder logMessage = null;
    VLLogger logger = null;

    try
    {
        logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogInfoMessage("Removing a BCD application.");

        TaskRemoveBCDApplication removeBCDApplicationTask = (TaskRemoveBCDApplication)task;
        Debug.Assert(removeBCDApplicationTask != null);

        IBCDStore targetBCDStore = removeBCDApplicationTask.BCDStore;
        IBCDApplication applicationToRemove = removeBCDApplicationTask.ApplicationToRemove;
        if (targetBCDStore == null)
        {
            logger.LogErrorMessage("No target BCD store found in remove BCD application request.");
            throw new ImproperlyConfiguredTaskException(task, "No target BCD store found in remove BCD application request.");
        }
        if (applicationToRemove == null)
        {
            logger.LogErrorMessage("No target BCD application found in remove BCD application request.");
            throw new ImproperlyConfiguredTaskException(task, "No target BCD application found in remove BCD application request.");
        }
        // The application must also be an IBCDObject to expose its Id; any other type fails this
        // cast with InvalidCastException, which is wrapped.
        IBCDObject bcdObject = (IBCDObject)applicationToRemove;
        Debug.Assert(bcdObject != null);
        Guid uidValue = bcdObject.Id;
        Guid objectId = uidValue;
        if (uidValue == Guid.Empty)
        {
            logger.LogErrorMessage("Target BCD application ID empty in remove BCD application request.");
            throw new ImproperlyConfiguredTaskException(task, "Target BCD application ID empty in remove BCD application request.");
        }

        logMessage = new StringBuilder();
        logMessage.Clear();
        if (String.IsNullOrEmpty(targetBCDStore.FilePath))
        {
            logMessage.Append("BCD store : System store");
        }
        else
        {
            logMessage.Append("BCD store : ");
            logMessage.Append(targetBCDStore.FilePath);
        }
        logMessage.Append("  Application id : ");
        // The B format writes the Guid in braces, as {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
        logMessage.Append(objectId.ToString("B"));
        logger.LogInfoMessage(logMessage.ToString());

        BootAPI capi = new BootAPI();
        // The same FilePath shown in the log, possibly null or empty for the system store, is what
        // BootAPI receives.
        String path = targetBCDStore.FilePath;
        capi.RemoveBCDStoreApplication(path, objectId);

        logger.LogInfoMessage("BCD store application removed.");
    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Removing BCD store application.", exception);
    }

}

internal static void DoSetBCDApplicationDeviceRoot(ITask task) {
    // Walks every property of every application in the task's BCD store and, for each device or
    // osdevice property whose value IsDeviceRootedAt reports as under NewRoot, writes that value
    // back through BootAPI.SetBCDApplicationDevice. One application can receive two writes, one
    // per property type, and a store with no matching property receives none. All working
    // variables are declared up front and reused across iterations.
    StringBuilder builder = null;
    String valueFormat = null;
    IBCDElement element = null;
    Int32 propertyIndex = 0;
    Int32 index = 0;
    TaskSetBCDApplicationDeviceRoot setBCDApplicationDeviceRootTask = null;
    VLLogger logger = null;
    IBCDDeviceElement propertyValue = null;
    String ntDevicePath = null;
    List<IBCDElement> properties = null;
    IBCDObject bcdObject = null;
    IBCDApplication[] applications = null;
    Guid applicationId = Guid.Empty;
    Exception exception = null;

    try
    {
        logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogInfoMessage("Setting BCD store application device root.");

        setBCDApplicationDeviceRootTask = (TaskSetBCDApplicationDeviceRoot)task;
        Debug.Assert(setBCDApplicationDeviceRootTask != null);
        IBCDStore bcdStore = setBCDApplicationDeviceRootTask.BCDStore;
        String oldRoot = setBCDApplicationDeviceRootTask.OldRoot;
        String newRoot = setBCDApplicationDeviceRootTask.NewRoot;

        // The strings passed to SetBCDApplicationDevice to tell which of the two properties is
        // being written.
        String deviceValueFormat = "device";
        String osDeviceValueFormat = "osdevice";

        builder = new StringBuilder();
        BootAPI capi = new BootAPI();

        applications = bcdStore.GetApplications();
        for (index = 0; index < applications.Length; ++index)
        {
            bcdObject = (IBCDObject)(applications[index]);
            properties = bcdObject.Properties;
            for (propertyIndex = 0; propertyIndex < properties.Count; ++propertyIndex)
            {
                element = properties[propertyIndex];
                // Only the two Datatype values declared at the top of the class pass; every other
                // element is skipped before any cast.
                if (element.Datatype != DevicePropertyDatatype && element.Datatype != OsDevicePropertyDatatype)
                {
                    continue;
                }
                // The cast expects every element with one of those Datatypes to implement
                // IBCDDeviceElement; any other type throws InvalidCastException, which ends the
                // loop and is wrapped.
                propertyValue = (IBCDDeviceElement)element;
                Debug.Assert(propertyValue != null);
                // Each candidate value is tested against NewRoot.
                if (BCDStoreUtility.IsDeviceRootedAt(propertyValue.Value, newRoot))
                {
                    applicationId = bcdObject.Id;
                    // ValueOf gives the NT device path that is written back; applicationId and
                    // valueFormat are refreshed on each match so the log line and the write
                    // describe this property.
                    ntDevicePath = BCDStoreUtility.ValueOf(propertyValue.Value);
                    valueFormat = null;
                    // valueFormat is reset to null first; the Datatype filter above ensures one of
                    // these two branches sets it.
                    if (element.Datatype == DevicePropertyDatatype)
                    {
                        valueFormat = deviceValueFormat;
                    }
                    else if (element.Datatype == OsDevicePropertyDatatype)
                    {
                        valueFormat = osDeviceValueFormat;
                    }

                    // The shared builder is cleared per match, giving one log line for each write.
                    builder.Clear();
                    builder.Append("Setting property ");
                    builder.Append(valueFormat);
                    builder.Append(" for BCD store application with id ");
                    builder.Append(applicationId.ToString("B"));
                    builder.Append(" to value ");
                    builder.Append(ntDevicePath);
                    logger.LogInfoMessage(builder.ToString());

                    // The value is written to the same store it was read from. An empty store path
                    // is the one the other BCD tasks log as the system store.
                    capi.SetBCDApplicationDevice(bcdStore.FilePath, applicationId, valueFormat, ntDevicePath);
                }
            }
        }

        logger.LogInfoMessage("BCD store application device roots updated.");
    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception ex)
    {
        exception = ex;
        throw new UnexpectedExceptionCaughtException("Setting BCD store application device root.", exception);
    }
}

internal static void DoSetBCDBootSequence(ITask task) {
    // Sets the store's boot sequence to the task's list of objects, in list order, via
    // BootAPI.SetBCDBootSequence. A missing store, a null list or an empty list is refused with
    // ImproperlyConfiguredTaskException; unlike the other tasks, these three are thrown without a
    // log line first.
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogDebugMessage("Setting the BCD store boot sequence.");

        TaskSetBCDBootSequence bootSequenceTask = (TaskSetBCDBootSequence)task;
        Debug.Assert(bootSequenceTask != null);
        IBCDStore bcdStore = bootSequenceTask.BCDStore;
        List<IBCDObject> bootSequence = bootSequenceTask.BootSequence;

        if (bcdStore == null)
        {
            throw new ImproperlyConfiguredTaskException(task, "No BCD store found in set BCD boot sequence request.");
        }
        if (bootSequence == null)
        {
            throw new ImproperlyConfiguredTaskException(task, "No boot sequence found in set BCD boot sequence request.");
        }
        if (bootSequence.Count <= 0)
        {
            throw new ImproperlyConfiguredTaskException(task, "Empty boot sequence found in set BCD boot sequence request.");
        }
        // Ids are copied in list order, so a list [A, B] gives guids[0] = A.Id and guids[1] =
        // B.Id; duplicates are copied as well, nothing is filtered.
        Guid[] guids = new Guid[bootSequence.Count];
        int index = 0;
        foreach (IBCDObject bcdObject in bootSequence)
        {
            guids[index] = bcdObject.Id;
            ++index;
        }


        StringBuilder builder = new StringBuilder();
        builder.Clear();
        builder.Append("BCD store : ");
        if (String.IsNullOrEmpty(bcdStore.FilePath))
        {
            builder.Append("System store");
        }
        else
        {
            builder.Append(bcdStore.FilePath);
        }
        builder.Append("  Application ids : ");

        // The position is printed with each id, as " [0] : {...}  [1] : {...} ", so the order sent
        // to BootAPI can be read from the log.
        for (int i = 0; i < guids.Length; ++i)
        {
            builder.Append(" [");
            builder.Append(Convert.ToString((UInt32)i)); /* Unsigned display */
            builder.Append("] : ");
            builder.Append(guids[i].ToString("B"));
            builder.Append(" ");
        }
        logger.LogInfoMessage(builder.ToString());

        BootAPI capi = new BootAPI();
        // FilePath goes through as it is; null or empty is the case logged above as the system
        // store.
        capi.SetBCDBootSequence(bcdStore.FilePath, guids);

        logger.LogInfoMessage("BCD store boot sequence updated.");
    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Setting BCD boot sequence and display order.", exception);
    }
}

internal static void DoSetVolumeDriveLetter(ITask task) {
    // Changes the drive letter of the volume that matches the task's target on task.Machine,
    // through VDSAPI and the volume's NT device name. NewDriveLetter is required;
    // OriginalDriveLetter may be null or empty, in which case it is left out of the log but still
    // passed to VDSAPI.
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogDebugMessage("Setting a volume drive letter.");

        TaskSetVolumeDriveLetter setVolumeDriveLetterTask = (TaskSetVolumeDriveLetter)task;
        Debug.Assert(setVolumeDriveLetterTask != null);
        IVolume targetVolume = setVolumeDriveLetterTask.Target; /* Might not be on the recovery machine so try and find it at recovery time */
        if (targetVolume == null)
        {
            logger.LogErrorMessage("Target volume not found in set volume drive letter request.");
            throw new ImproperlyConfiguredTaskException(task, "Target volume not found in set volume drive letter request.");
        }
        // Only the matched volume's NT device is used from here on, never the task's own volume
        // object.
        IVolume volumeOnTarget = DiskManagementUtility.FindMatchingVolumeIn(targetVolume, task.Machine);
        if (volumeOnTarget == null)
        {
            logger.LogErrorMessage("Target volume for set volume drive letter request not found in the platform model.");
            throw new ImproperlyConfiguredTaskException(task, "Target volume for set volume drive letter request not found in the platform model.");
        }

        String updatedLetter = setVolumeDriveLetterTask.NewDriveLetter;
        String existingLetter = setVolumeDriveLetterTask.OriginalDriveLetter;

        if (String.IsNullOrEmpty(updatedLetter))
        {
            logger.LogErrorMessage("No new drive letter value found in set volume drive letter request.");
            throw new ImproperlyConfiguredTaskException(task, "No new drive letter value found in set volume drive letter request.");
        }

        // Both the NT device and its name must be present, since the name is what VDSAPI is given
        // to find the volume.
        INTDevice ntDevice = volumeOnTarget.NTDevice;
        if (ntDevice == null)
        {
            logger.LogErrorMessage("No NT device found in set volume drive letter request.");
            throw new ImproperlyConfiguredTaskException(task, "No NT device found in set volume drive letter request.");
        }
        String ntDeviceName = ntDevice.Name;
        if (String.IsNullOrEmpty(ntDeviceName))
        {
            logger.LogErrorMessage("No NT device name found in set volume drive letter request.");
            throw new ImproperlyConfiguredTaskException(task, "No NT device name found in set volume drive letter request.");
        }

        StringBuilder builder = new StringBuilder();
        builder.Clear();
        builder.Append("Volume NT device name : ");
        builder.Append(ntDeviceName);
        if (!String.IsNullOrEmpty(existingLetter))
        {
            builder.Append("  From drive letter : ");
            builder.Append(existingLetter);
        }
        if (String.IsNullOrEmpty(updatedLetter))
        {
             builder.Append("  To drive letter : (null)");
        }
        else
        {
            builder.Append("  To drive letter : ");
            builder.Append(updatedLetter);
        }
        logger.LogInfoMessage(builder.ToString());

        // The same Initialize, call and TearDown sequence as in DoFormatVolume, on a fresh VDSAPI
        // instance.
        VDSAPI capi = new VDSAPI();
        capi.Initialize();
        capi.SetVolumeDriveLetter(ntDeviceName, existingLetter, updatedLetter);
        capi.TearDown();

        logger.LogInfoMessage("Volume drive letter set.");
    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Setting win machine volume drive letter.", exception);
    }
}

internal static void DoUpdateVolumeMountPoint(ITask task) {
    // Replaces a volume's mount point. Both the original and the updated value must be non-empty,
    // and they are checked before the volume is looked up, so a task with bad values fails on
    // those even if its volume is missing. The matching volume on task.Machine supplies the NT
    // device name passed to VDSAPI.UpdateVolumeMountPoint together with the old and new values.
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogDebugMessage("Updating a volume mount point.");

        TaskUpdateVolumeMountPoint setVolumeMountPointTask = (TaskUpdateVolumeMountPoint)task;
        Debug.Assert(setVolumeMountPointTask != null);

        String oldMountPointValue = setVolumeMountPointTask.OriginalMountPoint;
        String newMountPointValue = setVolumeMountPointTask.UpdatedMountPoint;
        if (String.IsNullOrEmpty(oldMountPointValue))
        {
            logger.LogErrorMessage("No original mount point value found in update volume mount point request.");
            throw new ImproperlyConfiguredTaskException(task, "No original mount point value found in update volume mount point request.");
        }
        if (String.IsNullOrEmpty(newMountPointValue))
        {
            logger.LogErrorMessage("No new mount point value found in update volume mount point request.");
            throw new ImproperlyConfiguredTaskException(task, "No new mount point value found in update volume mount point request.");
        }

        IVolume targetVolume = setVolumeMountPointTask.Target; /* Might not be on the recovery machine so try and find it at recovery time */
        if (targetVolume == null)
        {
            logger.LogErrorMessage("No target volume found in update volume mount point request.");
            throw new ImproperlyConfiguredTaskException(task, "No target volume found in update volume mount point request.");
        }
        // Resolved as in the other volume tasks, by matching the task's volume against
        // task.Machine.
        IVolume volumeOnTarget = DiskManagementUtility.FindMatchingVolumeIn(targetVolume, task.Machine);
        if (volumeOnTarget == null)
        {
            logger.LogErrorMessage("Target volume for update volume mount point request not found in the platform model.");
            throw new ImproperlyConfiguredTaskException(task, "Target volume for update volume mount point request not found in the platform model.");
        }

        INTDevice ntDevice = volumeOnTarget.NTDevice;
        if (ntDevice == null)
        {
            logger.LogErrorMessage("No NT device value found in update volume mount point request.");
            throw new ImproperlyConfiguredTaskException(task, "No NT device value found in update volume mount point request.");
        }
        String ntDeviceName = ntDevice.Name;
        if (String.IsNullOrEmpty(ntDeviceName))
        {
            logger.LogErrorMessage("No NT device name found in set volume drive letter request.");
            throw new ImproperlyConfiguredTaskException(task, "No NT device name found in set volume drive letter request.");
        }

        StringBuilder builder = new StringBuilder();
        builder.Clear();
        builder.Append("Volume NT device name : ");
        builder.Append(ntDeviceName);
        if (!String.IsNullOrEmpty(oldMountPointValue))
        {
            builder.Append("  Old mount point value : ");
            builder.Append(oldMountPointValue);
        }
        if (String.IsNullOrEmpty(newMountPointValue))
        {
            builder.Append("  New mount point value : (null)");
        }
        else
        {
            builder.Append("  New mount point value : ");
            builder.Append(newMountPointValue);
        }
        logger.LogInfoMessage(builder.ToString());

        // A fresh VDSAPI instance, initialized before and torn down after the single update call.
        VDSAPI capi = new VDSAPI();
        capi.Initialize();
        capi.UpdateVolumeMountPoint(ntDeviceName, oldMountPointValue, newMountPointValue);
        capi.TearDown();

        logger.LogInfoMessage("Volume mount point changed.");
    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Updating volume mount point.", exception);
    }
}

internal static void DoWriteImageToVolume(ITask task) {
    // Writes one image from the backup file onto the volume matched on task.Machine, using
    // ImagingAPI.ApplyImage. The file path and index come from the source volume's ImageFile, as
    // PopulateImageFile fills them from the Volume file and the INDEX attribute; the destination
    // is the matched volume's Win32 path.
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogDebugMessage("Applying a backup image to a volume.");

        TaskWriteImageToVolume imageToVolumeTask = (TaskWriteImageToVolume)task;
        Debug.Assert(imageToVolumeTask != null);
        IImageVolume source = imageToVolumeTask.VolumeToRestore;

        IVolume target = imageToVolumeTask.Target;  /* Might not be on the recovery machine so try and find it at recovery time */
        if (target == null)
        {
            logger.LogErrorMessage("No volume to restore found in write image to volume request.");
            throw new ImproperlyConfiguredTaskException(task, "No volume to restore found in write image to volume request.");
        }
        // Only the matched volume from task.Machine is written to; the task's target object just
        // identifies it.
        IVolume volume = DiskManagementUtility.FindMatchingVolumeIn(target, task.Machine);
        if (volume == null)
        {
            logger.LogErrorMessage("No target volume found in write image to volume request.");
            throw new ImproperlyConfiguredTaskException(task, "No target volume found in write image to volume request.");
        }

        // The source volume must have an ImageFile; PopulateImageFile sets one only when info.xml
        // held a valid IMAGE element.
        IImageFile sourceFile = source.ImageFile;
        if (sourceFile == null)
        {
            logger.LogErrorMessage("No image file information found in write image to volume request.");
            throw new ImproperlyConfiguredTaskException(task, "No image file information found in write image to volume request.");
        }

        String target_win32Path = volume.Win32Path;
        String sourcePath = sourceFile.Path;
        int imageIndex = sourceFile.ImageIndex;

        StringBuilder logMessage = new StringBuilder();
        logMessage.Clear();
        logMessage.Append("Image file : ");
        logMessage.Append(sourcePath);
        logMessage.Append("  Image index : ");
        logMessage.Append(Convert.ToString(imageIndex));
        logMessage.Append("  Target volume (Win32 path) : ");
        logMessage.Append(target_win32Path);
        logger.LogInfoMessage(logMessage.ToString());

        ImagingAPI capi = new ImagingAPI();
        // The index is cast to UInt32 for the API, so 2 is passed as 2; the Win32 path is given
        // for both of the last two arguments.
        capi.ApplyImage(sourcePath, (UInt32)imageIndex, target_win32Path, target_win32Path);

        logger.LogInfoMessage("Backup image applied to volume.");
    }
    catch (TelriRoException exception)
    {
        // Rethrows the same object; other exceptions, such as those from ApplyImage, are wrapped
        // below.
        throw exception;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Setting recovery machine volume drive letter.", exception);
    }
}
}
