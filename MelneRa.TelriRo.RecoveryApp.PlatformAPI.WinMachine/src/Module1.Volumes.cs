using System;
using System.IO;
using System.Text;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;
using System.Diagnostics;


internal partial class Module1 {

/// <summary>
/// Turns each extent element under the extents element of Partitions.xml into an image volume of
/// the protected machine. An extent reads:
///   <extent>
///     <style>GPT | MBR</style>
///     <type>{GPT partition type GUID} | MBR type byte in hex, e.g. 07</type>   optional
///     <label>Windows</label>                                                    optional
///     <letter>C:\</letter>                                                      optional
///     <size>bytes</size>
///     <used>bytes</used>                                                        optional
///     <active>true | false</active>                                             optional
///     <folder>C</folder>    the volume's sub-folder of the machine folder (Volume, info.xml)
///   </extent>
/// A missing or unparsable required value throws and stops the scan of the machine.
/// </summary>
internal static void PopulateVolumes(ProtectedMachine pm, DirectoryInfo machineInfo, System.Xml.XmlElement extentsElement)
{
    // Builds the machine's volumes in document order. A volume is added only after its style,
    // size, folder and image files have all been read. An exception leaves any volumes added
    // earlier for this machine in place.
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
    Debug.Assert(logger != null, "Failed to create a logger instance.");
    StringBuilder logMessage = new StringBuilder();
    Debug.Assert(logMessage != null, "Failed to create the log message string builder.");

    try
    {
        String extentElementName = "extent";
        String styleElementName = "style";
        String typeElementName = "type";
        String labelElementName = "label";
        String letterElementName = "letter";
        String sizeElementName = "size";
        String usedElementName = "used";
        String activeElementName = "active";
        String folderElementName = "folder";

        // Only element children named exactly "extent" become volumes. Comments, whitespace text
        // and other elements are skipped. An extents element with no extent children adds no
        // volumes and raises nothing.
        foreach (System.Xml.XmlNode node in extentsElement.ChildNodes)
        {
            System.Xml.XmlElement extentElement = node as System.Xml.XmlElement;
            if (extentElement == null || extentElement.Name != extentElementName)
            {
                continue;
            }

            System.Xml.XmlElement styleElement = extentElement[styleElementName];
            // IsEmpty is true only for a self-closing tag. <style></style> passes this check,
            // yields an empty style, and then fails the style test below as an invalid style.
            if (styleElement == null || styleElement.IsEmpty)
            {
                logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml extent style element is missing or empty.");
                throw new TelriRoException("Failed to process image store protected machine - partitions.xml extent style element is missing or empty.");
            }
            // Trimming and upper-casing let "gpt", " Gpt " and "MBR" all match. Any other text
            // throws below.
            String style = styleElement.InnerText.Trim().ToUpper();

            ImageVolume imageVolume = null;
            // The type element is looked up once for both styles and parsed by the style's own
            // rules. A missing or self-closing type leaves the volume's Type unset.
            System.Xml.XmlElement typeElement = extentElement[typeElementName];
            if (style == "GPT")
            {
                ImageVolumeGPT gptVolume = new ImageVolumeGPT(pm);
                if (typeElement != null && !typeElement.IsEmpty)
                {
                    Guid type;
                    // A GUID that cannot be parsed throws, so a mistyped type stops the whole
                    // machine. It is not skipped.
                    if (!Guid.TryParse(typeElement.InnerText.Trim(), out type))
                    {
                        logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml contains invalid GPT partition type value.");
                        throw new TelriRoException("Failed to process image store protected machine - partitions.xml contains invalid GPT partition type value.");
                    }
                    gptVolume.Type = type;
                }
                imageVolume = gptVolume;
            }
            else if (style == "MBR")
            {
                ImageVolumeMBR mbrVolume = new ImageVolumeMBR(pm);
                if (typeElement != null && !typeElement.IsEmpty)
                {
                    Byte type;
                    String typeText = typeElement.InnerText.Trim();
                    // The HexNumber style does not accept a "0x" prefix, so the prefix is cut off
                    // first. For example, "0x07" and "07" both give 7. "1FF" does not fit in a
                    // byte, so it fails and throws.
                    if (typeText.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) typeText = typeText.Substring(2);
                    if (!Byte.TryParse(typeText, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out type))
                    {
                        logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml contains invalid MBR partition type value.");
                        throw new TelriRoException("Failed to process image store protected machine - partitions.xml contains invalid MBR partition type value.");
                    }
                    mbrVolume.Type = type;
                }
                imageVolume = mbrVolume;
            }
            else
            {
                logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml contains invalid extent style value.");
                throw new TelriRoException("Failed to process image store protected machine - partitions.xml contains invalid extent style value.");
            }

            // Only a null check is made for label and letter. A self-closing <label/> or <letter/>
            // sets an empty string, not null.
            System.Xml.XmlElement labelElement = extentElement[labelElementName];
            if (labelElement != null)
            {
                imageVolume.Label = labelElement.InnerText.Trim();
            }

            System.Xml.XmlElement letterElement = extentElement[letterElementName];
            if (letterElement != null)
            {
                imageVolume.DriveLetter = letterElement.InnerText.Trim();
            }

            System.Xml.XmlElement sizeElement = extentElement[sizeElementName];
            UInt64 size;
            // The default number style allows surrounding whitespace, so the text is not trimmed
            // first. "-1" or a fraction fails and throws. A size of 0 is accepted.
            if (sizeElement == null || sizeElement.IsEmpty || !UInt64.TryParse(sizeElement.InnerText, out size))
            {
                logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml extent size element is missing or invalid.");
                throw new TelriRoException("Failed to process image store protected machine - partitions.xml extent size element is missing or invalid.");
            }
            imageVolume.Size = size;

            System.Xml.XmlElement usedElement = extentElement[usedElementName];
            if (usedElement != null && !usedElement.IsEmpty)
            {
                UInt64 used;
                if (!UInt64.TryParse(usedElement.InnerText, out used))
                {
                    logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml contains invalid extent used value.");
                    throw new TelriRoException("Failed to process image store protected machine - partitions.xml contains invalid extent used value.");
                }
                imageVolume.Used = used;
            }

            System.Xml.XmlElement activeElement = extentElement[activeElementName];
            if (activeElement != null && !activeElement.IsEmpty)
            {
                bool active;
                // bool.TryParse accepts only "true" or "false", in any case. "1" or "yes" throws.
                if (!bool.TryParse(activeElement.InnerText.Trim(), out active))
                {
                    logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml contains invalid extent active value.");
                    throw new TelriRoException("Failed to process image store protected machine - partitions.xml contains invalid extent active value.");
                }
                imageVolume.IsActive = active;
            }

            System.Xml.XmlElement folderElement = extentElement[folderElementName];
            // Unlike the style check, text made only of whitespace is rejected here as well.
            if (folderElement == null || folderElement.IsEmpty || folderElement.InnerText.Trim().Length == 0)
            {
                logger.LogErrorMessage("Failed to process image store protected machine - partitions.xml extent folder element is missing or empty.");
                throw new TelriRoException("Failed to process image store protected machine - partitions.xml extent folder element is missing or empty.");
            }
            // Path.Combine returns the second part alone when it is rooted. A folder value such as
            // "D:\x" therefore names that folder instead of one under the machine folder.
            DirectoryInfo volumeInfo = new DirectoryInfo(Path.Combine(machineInfo.FullName, folderElement.InnerText.Trim()));
            if (!volumeInfo.Exists)
            {
                logMessage.Clear();
                logMessage.Append("Image volume folder not found at ");
                logMessage.Append(volumeInfo.FullName);
                logger.LogErrorMessage(logMessage.ToString());
                throw new TelriRoException("Failed to process image store protected machine - image volume folder not found.");
            }

            logMessage.Clear();
            logMessage.Append("Found image volume ");
            logMessage.Append(imageVolume.Label);
            logMessage.Append(" ");
            logMessage.Append(imageVolume.DriveLetter);
            logMessage.Append(" in ");
            logMessage.Append(volumeInfo.FullName);
            logger.LogInfoMessage(logMessage.ToString());

            // The image files are linked before the volume is added, so a volume whose Volume or
            // info.xml check fails never reaches the machine.
            PopulateImageFile(imageVolume, volumeInfo);

            pm.AddVolume(imageVolume);

            logger.LogDebugMessage("Platform model image volume instance added");
        }
    }
    catch (TelriRoException exception)
    {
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

        throw new UnexpectedExceptionCaughtException("Populating image store volumes.", exception);
    }
}
}
