namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Values of the one-byte partition type field in each MBR partition entry. Duplicate values
    /// compile as constants but break a switch that uses both.
    /// </summary>
    public static class PartitionMBRConstants
    {
        /// <summary>
        /// Typed ulong so it can be compared with byte offsets and disk sizes without casts. This
        /// one sector holds the boot code, four 16-byte partition entries and the signature.
        /// </summary>
        public const ulong MBRMasterBootRecordSize = 512;          // Master boot record contains 512 bytes.
        /// <summary>
        /// MBR entries store sector counts as 32-bit values, so with 512-byte sectors the limit is
        /// 2^32 * 512 = 2^41 bytes (2 TiB, 2,199,023,255,552).
        /// </summary>
        public const ulong MBRMaxPartitionSize = 0x20000000000;    // Max size of a partition that can be defined in the MBR.

        //Below are all the known Master Boot Record Partition IDs To Date
        public const byte MBRPartitionTypeUnused = 0x00;   // Entry unused.
        public const byte MBRPartitionTypeDOSFAT12 = 0x01;   // 12-bit FAT entries. Partition needs fixing
        public const byte MBRPartitionTypeDOSFAT16LT32MB = 0x04;   // 16-bit FAT entries(Less then 32 MB). Partition needs fixing
        /// <summary>
        /// 0x05 and 0x0F both mark extended partitions, so a check for extended entries has to test
        /// both.
        /// </summary>
        public const byte MBRPartitionTypeExtended = 0x05;   // Extended partition entry. Partition needs fixing
        public const byte MBRPartitionTypeNoFileSystem = 0x06;   // Partition without a file system (Hitachi). Partition needs fixing
        public const byte MBRPartitionTypeIFS = 0x07;   // OS/2 IFS, Windows NT, Advanced Unix, and IBM AIX
        public const byte MBRPartitionTypeFAT32 = 0x0B;   // FAT32 entries
        public const byte MBRPartitionTypeFAT32Int13 = 0x0C;   // FAT32 with Int13 support
        public const byte MBRPartitionTypeFAT16Int13 = 0x0E;   // FAT16 with Int13 support
        public const byte MBRPartitionTypeExtendedInt13 = 0x0F;   // Extended partition with Int13 support
        public const byte MBRPartitionTypeFAT12Hidden = 0x11;   // Hidden FAT12 partition
        public const byte MBRPartitionTypeOEMCompaqNCRIntelIBM = 0x12;   // Hidden partition used by OEM'S
        public const byte MBRPartitionTypeFAT16LT32MBHidden = 0x14;   // Hidden 16-bit FAT entries < 32Mb parition
        public const byte MBRPartitionTypeFAT16GT32MBHidden = 0x16;   // Hidden 16-bit FAT entries > 32Mb parition
        public const byte MBRPartitionTypeIFSHidden = 0x17;   // Hidden IFS partition
        public const byte MBRPartitionTypeFAT32Hidden = 0x1B;   // Hidden FAT32 partition
        public const byte MBRPartitionTypeFAT32Int13Hidden = 0x1C;   // Hidden FAT32 partition with Int13 support
        public const byte MBRPartitionTypeFAT16GT32MBInt13Hidden = 0x1E;   // Hidden 16-bit FAT partition with Int13 support
        public const byte MBRPartitionTypeWinRERecovery = 0x27;   // Win RE Recovery Partition Identifier
        public const byte MBRPartitionTypeLDM = 0x42;   // Partition contains dynamic volumes under Windows 2000
        public const byte MBRPartitionTypeNTFT = 0x80;   // NTFT-type partition
        public const byte MBRPartitionTypeOEMHibernate = 0x84;   // Partition contains hibernation data
        public const byte MBRPartitionTypeOEMIBMHibernate = 0xA0;   // Partition contains hibernation data
        public const byte MBRPartitionTypeNTFTDynamic = 0xC0;   // NTFT-type partition
        public const byte MBRPartitionTypeOEMDellPowerEdge = 0xDE;   // Dell PowerEdge Service Partition
        /// <summary>
        /// A disk whose MBR holds this type is laid out as GPT, and the MBR entry only reserves the
        /// space.
        /// </summary>
        public const byte MBRPartitionTypeGPTProtectiveMBR = 0xEE;   // Protective MBR.
        public const byte MBRPartitionTypeGPTEFI = 0xEF;   // EFI partition.
        public const byte MBRPartitionTypeOEMIBMPS2 = 0xFE;   // Partition containing: IBM PS/2 IML, Diagnostic or drive manager
        /// <summary>
        /// Linux codes follow out of numeric order, so a search for a value cannot rely on this
        /// list being sorted.
        /// </summary>
        public const byte MBRPartitionTypeNix = 0x83;   // Linux File System (Native format of the Linux Operating System)
        public const byte MBRPartitionTypeNixSwap = 0x82;   // Linux Swap partition
        public const byte MBRPartitionTypeLinuxHidden = 0x93;
        public const byte MBRPartitionTypeLinuxSwapHidden = 0xC2;
        public const byte MBRPartitionTypeLinuxExt2fsHidden = 0xC3;   // [Hidden] Linux Ext2fs partition
        public const byte MBRPartitionTypeLinuxRAID = 0xFD;   // (LINUX RAID PARTITION = perhaps Linux swap) 

        public const byte MBRPartitionTypeMacOSX = 0xA8;   // (macOS Darwin UFS). Partition needs fixing		
        public const byte MBRPartitionTypeMacOSXBoot = 0xAB;   // (macOS Darwin Boot)	
        public const byte MBRPartitionTypeMacOSXHFS = 0xAF;   // (macOS Darwin HFS). Partition needs fixing	
    }
}
