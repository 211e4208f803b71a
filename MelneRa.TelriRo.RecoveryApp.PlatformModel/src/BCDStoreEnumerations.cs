using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    #region Enumerations for the BCD store
    /// <summary>
    /// Every BCD store object has one of the following types.
    /// </summary>
    public enum BCDObjectType
    {
        None,
        Application,
        Inherited,
        Device
    }


    /// <summary>
    /// Every BCD store element has one of the following classes.
    /// </summary>
    public enum BCDElementClass
    {
        None,
        Library,
        Application,
        Device,
        OEM
    }


    /// <summary>
    /// Every BCD store element type has one of the following data formats.
    /// </summary>
    public enum BCDElementFormat
    {
        None,
        Device,
        String,
        Object,
        ObjectList,
        Integer,
        Boolean,
        IntegerList
    }


    /// <summary>
    /// Every BCD store device element has one of the following device types.
    /// </summary>
    public enum BCDDeviceType
    {
        /// <summary>
        /// These values are explicit and skip 7, so any mapping from raw integer device types must
        /// use these numbers and not each member's position in the enum.
        /// </summary>
        Boot = 1,
        Partition = 2,
        File = 3,
        RAMDisk = 4,
        Unknown = 5,
        QualifiedPartition = 6,
        LocateEx = 8
    }


    /// <summary>
    /// Every BCD store application has one of the following types.
    /// </summary>
    public enum BCDApplicationType
    {
        None,
        FirmwareBootManager,
        BootManager,
        OSLoader,
        Resume,
        MemoryDiagnostics,
        NtLoader,
        SetupLoader,
        BootSector,
        Startup
    }


    /// <summary>
    /// Every BCD store application has one of the following platform image types.
    /// </summary>
    public enum BCDApplicationImageType
    {
        None,
        Firmware,
        Boot,
        NtLoader,
        RealMode
    }
    #endregion
}
