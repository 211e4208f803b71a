/*
 * Exception types raised when the BCD store cannot be opened or parsed, when bcdedit.exe cannot be
 * found, when an external tool fails, and when a folder holds no backup image. Each derives from
 * TelriRoException, so the catch in the RAMdisk resolver rethrows them as they are rather than
 * wrapping them. Each has a fixed message, and most keep the values that caused the failure in
 * read-only properties. Several add a constructor that chains an inner exception.
 */
using System;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    /// <summary>
    /// General open failure; it keeps the raw bcdedit output so the caller can inspect what the
    /// tool reported.
    /// </summary>
    public class BCDStoreCouldNotBeOpened : TelriRoException
    {
        private string bcdeditout;
        public BCDStoreCouldNotBeOpened(string bcdeditout)
            : base("Cannot open system BCD store.")
        {
            this.bcdeditout = bcdeditout;
        }

        public string BCDEditOutput { get { return this.bcdeditout; } }
    }

    /// <summary>
    /// Carries no data; the cause is the exception type itself.
    /// </summary>
    public class BCDStoreCouldNotBeOpenedSystemDeviceNotFound : TelriRoException
    {
        public BCDStoreCouldNotBeOpenedSystemDeviceNotFound()
            : base("Cannot open system BCD store - system device not found.")
        {
        }
    }

    public class BCDStoreCouldNotBeOpenedAccessDenied : TelriRoException
    {
        public BCDStoreCouldNotBeOpenedAccessDenied()
            : base("Cannot open system BCD store - access denied.")
        {
        }
    }

    /// <summary>
    /// Raised when a datatype does not belong to the given object type. It records the datatype,
    /// property name and object type name.
    /// </summary>
    public class PropertyDatatypeNotFoundInObjectType : TelriRoException
    {
        private readonly uint datatype;
        private readonly string propertyName;
        private readonly string objectTypeName;

        public PropertyDatatypeNotFoundInObjectType(uint datatype, string propertyName, string objectTypeName)
            : base("Failed to parse a data element from the BCD store - datatype not found in object type.")
        {
            this.datatype = datatype;
            this.propertyName = propertyName;
            this.objectTypeName = objectTypeName;
        }

        /// <summary>
        /// Same as above, but keeps the underlying exception as InnerException.
        /// </summary>
        public PropertyDatatypeNotFoundInObjectType(uint datatype, string propertyName, string objectTypeName, Exception innerX)
            : base("Failed to parse a data element from the BCD store - datatype not found in object type.", innerX)
        {
            this.datatype = datatype;
            this.propertyName = propertyName;
            this.objectTypeName = objectTypeName;
        }

        public UInt32 Datatype { get { return this.datatype; } }
        public string PropertyName { get { return this.propertyName; } }
        public string ObjectType { get { return this.objectTypeName; } }
    }

    /// <summary>
    /// Name-based counterpart of PropertyDatatypeNotFoundInObjectType, used when no datatype number
    /// is available.
    /// </summary>
    public class PropertyNameNotFoundInObjectType : TelriRoException
    {
        private readonly string propertyName;
        private readonly string objectTypeName;

        public PropertyNameNotFoundInObjectType(string propertyName, string objectTypeName)
            : base("Failed to parse a data element from the BCD store - property name not found in object type.")
        {
            this.propertyName = propertyName;
            this.objectTypeName = objectTypeName;
        }

        public PropertyNameNotFoundInObjectType(string propertyName, string objectTypeName, Exception innerX)
            : base("Failed to parse a data element from the BCD store - property name not found in object type.", innerX)
        {
            this.propertyName = propertyName;
            this.objectTypeName = objectTypeName;
        }

        public string PropertyName { get { return this.propertyName; } }
        public string ObjectType { get { return this.objectTypeName; } }
    }

    /// <summary>
    /// Records the expected format and the raw text that could not be parsed into it.
    /// </summary>
    public class BCDStoreElementParseFailed : TelriRoException
    {
        private readonly BCDElementFormat format;
        private readonly string sourceData;

        public BCDStoreElementParseFailed(BCDElementFormat format, string sourceData)
            : base("Failed to parse a data element value from the BCD store.")
        {
            this.format = format;
            this.sourceData = sourceData;
        }

        public BCDStoreElementParseFailed(BCDElementFormat format, string sourceData, Exception x)
            : base("Failed to parse a data element from the BCD store.", x)
        {
            this.format = format;
            this.sourceData = sourceData;
        }

        public BCDElementFormat Format { get { return this.format; } }
        public string SourceData { get { return this.sourceData; } }
    }

    /// <summary>
    /// The parameterless form means the search finished without a result. The form taking an
    /// exception means the search itself threw.
    /// </summary>
    public class CannotFindPathToBcdeditExe : TelriRoException
    {
        public CannotFindPathToBcdeditExe()
            : base("Cannot find bcdedit.exe in the current environment.")
        {
        }

        public CannotFindPathToBcdeditExe(Exception x)
            : base("Unexpected error while searching for bcdedit.exe.", x)
        {
        }
    }

    /// <summary>
    /// Raised by the launcher when a Windows tool exits with a non-zero code; keeps the command
    /// and the tool's output so the catcher can tell why it failed.
    /// </summary>
    public class ExternalExeException : TelriRoException
    {
        /// <summary>
        /// Context is caller text that describes the step; it leads the message.
        /// </summary>
        private readonly string context;
        private readonly string exePath;
        private readonly string args;
        private readonly int exitCode;
        private readonly string output;

        /// <summary>
        /// With context "Reading store", exePath "bcdedit.exe", args "/enum" and exitCode 1, the
        /// message is "Reading store - bcdedit.exe /enum failed with exit code 1.".
        /// </summary>
        public ExternalExeException(string context, string exePath, string args, int exitCode, string output)
            : base(context + " - " + exePath + " " + args + " failed with exit code " + Convert.ToString(exitCode) + ".")
        {
            this.context = context;
            this.exePath = exePath;
            this.args = args;
            this.exitCode = exitCode;
            this.output = output;
        }

        public string Context { get { return this.context; } }
        public string ExePath { get { return this.exePath; } }
        public string Args { get { return this.args; } }
        public int ExitCode { get { return this.exitCode; } }
        public string Output { get { return this.output; } }
    }

    /// <summary>
    /// Raised when a folder chosen as an image store holds no usable backup: no profile, no
    /// protected machine or no volume.
    /// </summary>
    public class NoBackupImageException : TelriRoException
    {
        /// <summary>
        /// The message includes the searched folder, but no property keeps it.
        /// </summary>
        public NoBackupImageException(string rootPath)
            : base("No backup image found in " + rootPath + ".")
        {
        }
    }
}
