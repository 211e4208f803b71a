using System;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    /// <summary>
    /// Keeps the raw bcdedit output so the reason for the failure can be inspected or logged by the
    /// catcher.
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
    /// Separate types let callers tell a missing system device or denied access apart from other
    /// open failures.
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
    /// Raised when a numeric datatype has no entry for the object type being parsed; carries the
    /// datatype, property and type names for diagnosis.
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
    /// Name-based counterpart of the datatype lookup failure, used when only the textual property
    /// name is known.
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
    /// Carries the expected format and the raw text that failed to convert.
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

        /// <summary>
        /// The overload with an inner exception uses a slightly different message from the
        /// two-argument form.
        /// </summary>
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
    /// The parameterless form means bcdedit.exe was not found; the overload wraps an error raised
    /// during the search itself.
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
}
