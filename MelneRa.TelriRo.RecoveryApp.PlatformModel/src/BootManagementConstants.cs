using System;
using System.Collections.Generic;
using System.Linq;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	/// <summary>
	/// Known identifiers for BCD application objects.
	/// </summary>
	public static class BootManagementConstants
	{
		/// <summary>
		/// Ids are kept as braced, upper-case GUID strings, so text comparisons against store
		/// output must ignore case.
		/// </summary>
		public const string BCDId_BootMgr = @"{9DEA862C-5CDD-4E70-ACC1-F32B344D4795}";
		public const string BCDId_FWBootMgr = @"{A5A30FA2-3D06-4E9F-B5F4-A01DF9D1FCBA}";
		public const string BCDId_EMSSettings = @"{0CE4991B-E6B3-4B16-B23C-5E0D9250E5D9}";
		public const string BCDId_ResumeLoaderSettings = @"{1AFA9C49-16AB-4A5C-901B-212802DA9460}";
		public const string BCDId_DebugSettings = @"{4636856E-540F-4170-A130-A84776F4C654}";
		public const string BCDId_BadMemory = @"{5189B25C-5558-4BF2-BCA4-289B11BD29E2}";
		public const string BCDId_BootLoaderSettings = @"{6EFB52BF-1766-41DB-A6B3-0EE5EFF72BD7}";
		public const string BCDId_GlobalSettings = @"{7EA2E1AC-2E61-4728-AAA3-896D9D0A9F0E}";
		public const string BCDId_HyperVisorSettings = @"{7FF607E0-4395-11DB-B0DE-0800200C9A66}";
		public const string BCDId_MemoryDiagnostics = @"{B2721D73-1DB4-4C62-BF78-C548A880142D}";
		/// <summary>
		/// LegacyOSLoader and NTLoader share the same GUID, so a lookup keyed by id cannot tell
		/// them apart; the matching aliases at {legacy} and {ntldr} do differ.
		/// </summary>
		public const string BCDId_LegacyOSLoader = @"{466F5A88-0AF2-4F76-9038-095B170DC21C}";
		public const string BCDId_NTLoader = @"{466F5A88-0AF2-4F76-9038-095B170DC21C}";

		/// <summary>
		/// Known aliases for BCDObjects
		/// </summary>
		public const string BCDAlias_Bootmgr = "{bootmgr}";
		public const string BCDAlias_FWBootmgr = "{fwbootmgr}";
		public const string BCDAlias_CurrentOSLoader = "{current}";
		public const string BCDAlias_DefaultOSLoader = "{default}";
		public const string BCDAlias_EMSSettings = "{emssettings}";
		public const string BCDAlias_ResumeLoaderSettings = "{resumeloadersettings}";
		public const string BCDAlias_DebugSettings = "{dbgsettings}";
		public const string BCDAlias_BadMemory = "{badmemory}";
		public const string BCDAlias_BootLoaderSettings = "{bootloadersettings}";
		public const string BCDAlias_GlobalSettings = "{globalsettings}";
		public const string BCDAlias_HyperVisorSettings = "{hypervisorsettings}";
		public const string BCDAlias_MemoryDiagnostics = "{memdiag}";
		public const string BCDAlias_LegacyOSLoader = "{legacy}";
		public const string BCDAlias_NTLoader = "{ntldr}";


		// Additional common FriendlyNames that BCD uses
		public const string BCDFriendlyName_BootSequence = "bootsequence";
		public const string BCDFriendlyName_DisplayOrder = "displayorder";

		/// <summary>
		/// BCD Datatypes
		///
		/// enum containing the BCD object element types. This is calculated as follows:
		///
		/// Bits 28 - 31                     The format of the data contained within the object.
		/// Bits 24 - 27                     The class of the object.
		/// Bits 14 - 23                     The object type (application specific).
		/// Bits 0 - 13                      The identity of the object.
		/// 
		/// BCD Data formats (Bits 28-31):                 C#
		/// 
		/// #define BCDE_DATA_TYPE_DEVICE           0x01   byte[]
		/// #define BCDE_DATA_TYPE_STRING           0x02   string
		/// #define BCDE_DATA_TYPE_OBJECT           0x03   Guid
		/// #define BCDE_DATA_TYPE_OBJECT_LIST      0x04   List<Guid>
		/// #define BCDE_DATA_TYPE_INTEGER          0x05   uint
		/// #define BCDE_DATA_TYPE_BOOLEAN          0x06   bool
		/// #define BCDE_DATA_TYPE_INTEGER_LIST     0x07   List<uint>
		///
		/// </summary>
		public const uint BCDObjects_Inherited = 0x20100000; // 537919488

		/// <summary>
		/// Library elements begin with 0x1 in the top nibble. They apply to every application class
		/// and can be inherited through BCDLibrary_InheritedObjects.
		/// </summary>
		public const uint BCDLibrary_ApplicationDevice = 0x11000001; // 285212673
		public const uint BCDLibrary_ApplicationPath = 0x12000002; // 301989890
		public const uint BCDLibrary_Description = 0x12000004; // 301989892
		public const uint BCDLibrary_PreferredLocale = 0x12000005; // 301989893
		public const uint BCDLibrary_InheritedObjects = 0x14000006; // 335544326
		public const uint BCDLibrary_TruncatePhysicalMemory = 0x15000007; // 352321543
		public const uint BCDLibrary_RecoverySequence = 0x14000008; // 335544328
		public const uint BCDLibrary_AutoRecoveryEnabled = 0x16000009; // 369098761
		public const uint BCDLibrary_BadMemoryList = 0x1700000a; // 385875978
		public const uint BCDLibrary_BadMemoryAccess = 0x1600000b; // 369098763
		public const uint BCDLibrary_FirstMegabytePolicy = 0x1500000c; // 352321548
		public const uint BCDLibrary_RelocatePhysicalMemory = 0x1500000d; // 352321549
		public const uint BCDLibrary_AvoidLowPhysicalMemory = 0x1500000e; // 352321550
		public const uint BCDLibrary_TraditionalKsegMappings = 0x1600000f; // 369098767
		public const uint BCDLibrary_DebuggerEnabled = 0x16000010; // 369098768
		public const uint BCDLibrary_DebuggerType = 0x15000011; // 352321553
		public const uint BCDLibrary_SerialDebuggerPortAddress = 0x15000012; // 352321554
		public const uint BCDLibrary_SerialDebuggerPort = 0x15000013; // 352321555
		public const uint BCDLibrary_SerialDebuggerBaudRate = 0x15000014; // 352321556
		public const uint BCDLibrary_1394DebuggerChannel = 0x15000015; // 352321557
		public const uint BCDLibrary_USBDebuggerTargetName = 0x12000016; // 301989910
		public const uint BCDLibrary_DebuggerIgnoreUsermodeExceptions = 0x16000017; // 369098775
		public const uint BCDLibrary_DebuggerStartPolicy = 0x15000018; // 352321560
		public const uint BCDLibrary_DebuggerBusParameter = 0x12000019; // 301989913
		public const uint BCDLibrary_EMSEnabled = 0x16000020; // 369098784
		public const uint BCDLibrary_EMSPort = 0x15000022; // 352321570
		public const uint BCDLibrary_EMSBaudRate = 0x15000023; // 352321571
		public const uint BCDLibrary_LoadOptionsString = 0x12000030; // 301989936
		public const uint BCDLibrary_AttemptNonBCDStart = 0x16000031; // 369098801
		public const uint BCDLibrary_DisplayAdvancedOptions = 0x16000040; // 369098816
		public const uint BCDLibrary_DisplayOptionsEdit = 0x16000041; // 369098817
		public const uint BCDLibrary_FVEKeyRingAddress = 0x15000042; // 352321602
		public const uint BCDLibrary_BootStatusDataLogDevice = 0x11000043; // 285212739
		public const uint BCDLibrary_BootStatusDataLog = 0x12000044; // 301989956
		public const uint BCDLibrary_BootStatusDataLogAppend = 0x16000045; // 369098821
		public const uint BCDLibrary_GraphicsModeDisabled = 0x16000046; // 369098822
		public const uint BCDLibrary_ConfigAccessPolicy = 0x15000047; // 352321607
		public const uint BCDLibrary_DisableIntegrityChecks = 0x16000048; // 369098824
		/// <summary>
		/// This has the same value as BCDLibrary_DisableIntegrityChecks (0x16000048 = 369098824),
		/// so a switch or dictionary keyed on these codes cannot contain both.
		/// </summary>
		public const uint BCDLibrary_AllowPreleaseSignatures = 369098824; // 369098824	// WinBCD redefines this value for some reason
		public const uint BCDLibrary_LibraryTypeFontPath = 0x1200004A; // 301989962
		public const uint BCDLibrary_LibraryTypeSIPolicy = 0x15000049; // 352321609 WMIC 'Library Type SIPolicy'; Bcdedit '[unknown: 15000049]'
		public const uint BCDLibrary_LibraryTypeConsoleExtendedInput = 0x16000050; // 369098832
		public const uint BCDLibrary_LibraryTypeInitialConsoleInput = 0x15000051; // 352321617
		public const uint BCDLibrary_LibraryTypeGraphicsResolution = 0x15000052; // 352321618

		// BCD Boot Manager Application Class
		public const uint BCDBootMgr_DisplayOrder = 0x24000001; // 603979777 WMIC 'Boot Manager Default Objects'; Bcdedit 'Displayorder'
		public const uint BCDBootMgr_BootSequence = 0x24000002; // 603979778 WMIC 'Boot Manager Bootsequence'; Bcdedit 'Bootsequence'
		/// <summary>
		/// This shares 0x23000003 with BCDOSLoader_ResumeObject; which one it means depends on
		/// whether the object is the boot manager or an OS loader.
		/// </summary>
		public const uint BCDBootMgr_DefaultObject = 0x23000003; // 587202563 WMIC 'Default'; Bcdedit 'Default'
		/// <summary>
		/// This shares 0x25000004 with BCDMemoryDiagnostics_TestToFail.
		/// </summary>
		public const uint BCDBootMgr_Timeout = 0x25000004; // 620756996 WMIC 'Boot Manager External Environment Variable Name'; Bcdedit 'Timeout'
		public const uint BCDBootMgr_AttemptResume = 0x26000005; // 637534213 WMIC 'Auto Resume Boot'; Bcdedit 'Resume'
		public const uint BCDBootMgr_ResumeObject = 0x23000006; // 587202566 WMIC 'Boot Selected External Environment Variable Name'; Bcdedit 'Resumeobject'
		public const uint BCDBootMgr_ToolsDisplayOrder = 0x24000010; // 603979792 WMIC 'Boot Manager Tools Display Order'; Bcdedit 'Toolsdisplayorder'
		public const uint BCDBootMgr_DisplayBootMenu = 0x26000020; // 637534240 WMIC 'Display'; Bcdedit 'Displaybootmenu'
		public const uint BCDBootMgr_NoErrorDisplay = 0x26000021; // 637534241 WMIC 'No Error Display'; Bcdedit 'Noerrordisplay'
		public const uint BCDBootMgr_BCDDevice = 0x21000022; // 553648162 WMIC 'BCD Device Name'; Bcdedit 'Bcddevice'
		public const uint BCDBootMgr_BCDFilePath = 0x22000023; // 570425379 WMIC 'BCD File Name'; Bcdedit 'Bcdfilepath'
		public const uint BCDBootMgr_CustomActions = 0x27000030; // 654311472 (found by WinBCD)

		// BCD OS Loader Application Class
		public const uint BCDOSLoader_OSDevice = 0x21000001; // 553648129 WMIC 'OS Partition'; Bcdedit 'Osdevice'
		public const uint BCDOSLoader_SystemRoot = 0x22000002; // 570425346 WMIC 'NT OS Source Folder'; Bcdedit 'Systemroot'
		public const uint BCDOSLoader_ResumeObject = 0x23000003; // 587202563 (found by WinBCD)
		/// <summary>
		/// This and BCDResume_X86PAEMode are both 0x26000004.
		/// </summary>
		public const uint BCDOSLoader_StampRawDisks = 0x26000004; // 637534212 WMIC 'WIM Bootable Media Flag'; Bcdedit 'Winpe'
		public const uint BCDOSLoader_DetectKernelAndHal = 0x26000010; // 637534224 [unlisted] WMIC 'Autodetect HAL'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_KernelPath = 0x22000011; // 570425361 [unlisted] WMIC 'Kernel'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_HalPath = 0x22000012; // 570425362 [unlisted] WMIC 'Hal'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_DebugTransportPath = 0x22000013; // 570425363 [unlisted] WMIC 'Debug Transport'; Bcdedit '[unlisted]'

		/// <summary>
		/// This takes one of the BCDOSLoader_NxPolicy_* values defined below, 0 to 3.
		/// </summary>
		public const uint BCDOSLoader_NxPolicy = 0x25000020; // 620757024 [unlisted] WMIC 'No-execute policy'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_PAEPolicy = 0x25000021; // 620757025 [unlisted] WMIC 'PAE'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_WinPE = 0x26000022; // 637534242 WMIC 'WIM Bootable Media Flag' and/or 'System root with no device element'; Bcdedit 'Winpe'
		public const uint BCDOSLoader_DisableCrashAutoReboot = 0x26000024; // 637534244 [unlisted] WMIC 'Disable Automatic Reboot After System Crashes'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_UseLastGoodSettings = 0x26000025; // 637534245 [unlisted] WMIC 'Never use the ''Last Known Good'' configuration'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_DisableCodeIntegrityChecks = 0x26000026; // 637534246	[unlisted] WMIC 'Disable Code Integrity Check'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_AllowPrereleaseSignatures = 0x26000027; // 637534247 [unlisted] WMIC 'Test Signing'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_NoLowMemory = 0x26000030; // 637534256 WMIC 'No Low Physical Memory Ranges' and/or 'Remove Memory'; Bcdedit '[unlisted]'

		public const uint BCDOSLoader_RemoveMemory = 0x25000031; // 620757041 [unlisted] WMIC 'Remove Memory'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_IncreaseUserVA = 0x25000032; // 620757042 [unlisted] WMIC 'Increase User VA'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_PerformanceDataMemory = 0x25000033; // 620757043 [unlisted] WMIC 'Performance Data Memeory'; Bcdedit '[unlisted]'

		public const uint BCDOSLoader_UseVGADriver = 0x26000040; // 637534272 [unlisted] WMIC 'VGA'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_DisableBootDisplay = 0x26000041; // 637534273 [unlisted] WMIC 'Disable Boot Display'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_DisableVESABIOS = 0x26000042; // 637534274 [unlisted] WMIC 'Disable VESA BIOS: {Boot Loader Settings'; Bcdedit '[unlisted]'

		public const uint BCDOSLoader_ClusterModeAddressing = 0x25000050; // 620757072 [unlisted] WMIC 'Force Number of APICs'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_UsePhysicalDestination = 0x26000051; // 637534289 [unlisted] WMIC 'Use physical destination mode for IPI''s'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_RestrictAPICCluster = 0x25000052; // 620757074 [unlisted] WMIC 'Restrict APICs to the physical APIC cluster'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_EVStore = 0x22000053; // 570425427 [unlisted] WMIC 'Firmware Environment Export File'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_UseLegacyAPICMode = 0x26000054; // 637534292 [unlisted] WMIC 'Never use local or I/O APIC'; Bcdedit '[unlisted]'

		public const uint BCDOSLoader_BootProcessorOnly = 0x26000060; // 637534304 [unlisted] WMIC 'Allow Boot Processor Only'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_NumberOfProcessors = 0x25000061; // 620757089 [unlisted] WMIC 'Number of CPU's: {Memory'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_ForceMaximumProcessors = 0x26000062; // 637534306 [unlisted] WMIC 'Force Maximum Number of Processors'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_ProcessorConfigurationFlags = 0x25000063; // 620757091 [unlisted] WMIC 'Processor Configuration Flags'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_MaximizeGroupsCreated = 0x26000064; // 637534308 [unlisted] WMIC 'Maximize Groups Created'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_ForceGroupAwareness = 0x26000065; // 637534309 [unlisted] WMIC 'Force Group Aware'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_GroupSize = 0x25000066; // 620757094 [unlisted] WMIC 'Group Size'; Bcdedit '[unlisted]'

		public const uint BCDOSLoader_UseFirmwarePCISettings = 0x26000070; // 637534320 [unlisted] WMIC 'Use Firmware PCI Settings'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_MSIPolicy = 0x25000071; // 620757105 [unlisted] WMIC 'Message-Signaled Interrupts'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_PCIExpressPolicy = 0x25000072; // 620757106 [unlisted] !!! WMIC 'PCI Express Policy' off By One Error !!!; Bcdedit '[unlisted]'

		/// <summary>
		/// This takes one of the BCDOSLoader_SafeBoot_* values, 0 to 2.
		/// </summary>
		public const uint BCDOSLoader_SafeBoot = 0x25000080; // 620757120 [unlisted] WMIC '[unknown]'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_SafeBootAlternateShell = 0x26000081; // 637534337 [unlisted] WMIC 'Alternative Shell'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_BootLogInitialization = 0x26000090; // 637534352 [unlisted] WMIC 'Boot Log'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_VerboseObjectLoadMode = 0x26000091; // 637534353 [unlisted] WMIC 'Verbosemode'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_KernelDebuggerEnabled = 0x260000A0; // 637534368 [unlisted] WMIC 'Debug'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_DebuggerHalBreakpoint = 0x260000A1; // 637534369 [unlisted] WMIC 'Debugger Hal Breakpoint'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_UsePlatformClock = 0x260000A2; // 637534370 [unlisted] WMIC 'Use platform clock for sync'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_KernelEMSEnabled = 0x260000B0; // 637534384 [unlisted] WMIC 'EMS Enabled'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_ForceFailure = 0x250000C0; // 620757184 [unlisted] WMIC 'Break on Load Failure'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_LoadFailurePolicy = 0x250000C1; // 620757185 [unlisted] WMIC 'Driver Load Failure Policy'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_BootStatusPolicy = 0x250000E0; // 620757216 [unlisted] WMIC 'Boot Status Policy'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_HypervisorLaunchType = 0x250000F0; // 620757232 [unlisted] WMIC 'Hypervisor Launch Type'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_HypervisorPath = 0x220000F1; // 570425585 [unlisted] WMIC 'Hypervisor File Path'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_HypervisorDebuggerEnabled = 0x260000F2; // 637534450 [unlisted] WMIC 'Hypervisor Debug'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_HypervisorDebuggerType = 0x250000F3; // 620757235 [unlisted] WMIC 'Hypervisor Debugger Type'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_HypervisorDebuggerPort = 0x250000F4; // 620757236 [unlisted] WMIC 'Hypervisor Debugger Port Number'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_HypervisorDebuggerBaudRate = 0x250000F5; // 620757237 [unlisted] WMIC 'Hypervisor Debugger Baud Rate'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_HypervisorDebugger1394Channel = 0x250000F6; // 620757238 [unlisted] WMIC 'Hypervisor Debugger Channel'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_BootUxPolicy = 0x250000F7; // 620757239 [unlisted] WMIC 'Bootux'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_HypervisorSlatDisabled = 0x260000F8; // 637534456 [unlisted] N/A
		public const uint BCDOSLoader_BootEntropyPolicy = 0x25000100; // 620757248 [unlisted] WMIC 'Boot Entropy Policy'; Bcdedit '[unlisted]'
		public const uint BCDOSLoader_XSavePolicy = 0x25000120; // 620757280 [unlisted] WMIC 'Extended Processor State Configuration'; Bcdedit '[unlisted]'
		/// <summary>
		/// The XSave feature codes 0x25000121 to 0x25000128 are consecutive, so feature n is
		/// 0x25000121 + n for n from 0 to 7.
		/// </summary>
		public const uint BCDOSLoader_XSaveAddFeature0 = 0x25000121; // 620757281 [unlisted] N/A
		public const uint BCDOSLoader_XSaveAddFeature1 = 0x25000122; // 620757282 [unlisted] N/A
		public const uint BCDOSLoader_XSaveAddFeature2 = 0x25000123; // 620757283 [unlisted] N/A
		public const uint BCDOSLoader_XSaveAddFeature3 = 0x25000124; // 620757284 [unlisted] N/A
		public const uint BCDOSLoader_XSaveAddFeature4 = 0x25000125; // 620757285 [unlisted] N/A
		public const uint BCDOSLoader_XSaveAddFeature5 = 0x25000126; // 620757286 [unlisted] N/A
		public const uint BCDOSLoader_XSaveAddFeature6 = 0x25000127; // 620757287 [unlisted] N/A
		public const uint BCDOSLoader_XSaveAddFeature7 = 0x25000128; // 620757288 [unlisted] N/A
		public const uint BCDOSLoader_XSaveRemoveFeature = 0x25000129; // 620757289 [unlisted] N/A
		public const uint BCDOSLoader_XSaveProcessorsMask = 0x2500012A; // 620757290 [unlisted] N/A
		public const uint BCDOSLoader_XSaveDisable = 0x2500012B; // 620757291 [unlisted] N/A

		// BCD OS Resume Boot Application Class
		public const uint BCDResume_HiberFileDevice = 0x21000001; // 553648129 WMIC 'OS Resume Partition'; Bcdedit 'Hiberfiledevice'
		public const uint BCDResume_HiberFilePath = 0x22000002; // 570425346 WMIC 'Hibernation File Name'; Bcdedit 'Hiberfilepath'
		public const uint BCDResume_UseCustomSettings = 0x26000003; // 637534211 WMIC 'Resume Sets Loader Options'; Bcdedit 'Usecustomsettings'
		public const uint BCDResume_X86PAEMode = 0x26000004; // 637534212 WMIC 'X86 PAE Mode'; Bcdedit '[unlisted]'
		public const uint BCDResume_AssociatedOSDevice = 0x21000005; // 553648133 WMIC 'Resume Associated OS'; Bcdedit '[unlisted]'
		public const uint BCDResume_DebugOptionEnabled = 0x26000006; // 637534214 WMIC 'Debug'; Bcdedit '[unlisted]'
		public const uint BCDResume_BootUxPolicy = 0x25000007; // 620756999 WMIC 'Bootux'; Bcdedit '[unlisted]'

		// BCD Memory Diagnostics Application Class
		public const uint BCDMemoryDiagnostics_PassCount = 0x25000001; // 620756993 WMIC 'Memory Tests to use (1 or more)'; Bcdedit/CB 'passcount'
		public const uint BCDMemoryDiagnostics_TestMix = 0x25000002; // 620756994 WMIC 'Memory Tests to Run'; Bcdedit/CB 'testmix'
		public const uint BCDMemoryDiagnostics_FailureCount = 0x25000003; // 620756995 WMIC 'Number of Continuous Errors to Stop'; Bcdedit/CB 'stopononerror'
		public const uint BCDMemoryDiagnostics_TestToFail = 0x25000004; // 620756996 WMIC 'Memory Test to Fail'; Bcdedit/CB 'testtofail'
		public const uint BCDMemoryDiagnostics_CacheEnable = 0x26000005; // 637534213 WMIC 'Cache'; Bcdedit/CB 'cacheenable'

		// BCD Legacy OS Loader Application Class
		public const uint BCDLegacyLoader_BPBString = 0x22000001; // 570425345 WMIC 'BPB String'; Bcdedit 'SectorStart'

		// BCD Startup Application Class
		public const uint BCDStartup_PXESoftReboot = 0x26000001; // 637534209
		public const uint BCDStartup_PXEApplicationName = 0x22000002; // 570425346

		// BCD Device Elements
		public const uint BCDDevice_RamDiskImageOffset = 0x35000001; // 889192449 WMIC 'RamDisk Image Offset'; Bcdedit/CB 'ramdiskimageoffset'
		public const uint BCDDevice_TFTPClientPort = 0x35000002; // 889192450 WMIC 'RamDisk Client Port Number'; Bcdedit/CB 'tftpclientport'
		public const uint BCDDevice_SDIDevice = 0x31000003; // 822083587 WMIC 'SDI Device'; Bcdedit/CB 'sdidevice'
		public const uint BCDDevice_SDIPath = 0x32000004; // 838860804 WMIC 'SDI File Path'; Bcdedit/CB 'sdipath'
		public const uint BCDDevice_RamDiskImageLength = 0x35000005; // 889192453 WMIC 'No Low Physical Memory Ranges'; Bcdedit/CB 'ramdiskimagelength'
		public const uint BCDDevice_RamDiskExportAsCD = 0x36000006; // 905969670 WMIC 'Export RamDisk as CD'; Bcdedit/CB 'ramdiskexportascd'
		public const uint BCDDevice_TFTPBlockSize = 0x35000007; // 889192455 [unlisted] WMIC 'TFTP Block Size'; Bcdedit/CB '[unlisted]'
		public const uint BCDDevice_TFTPWindowSize = 0x35000008; // 889192456 [unlisted] WMIC 'TFTP Window Size'; Bcdedit/CB '[unlisted]'
		public const uint BCDDevice_MulticastEnabled = 0x36000009; // 905969673 [unlisted] WMIC 'Multicast Enable'; Bcdedit/CB '[unlisted]'
		public const uint BCDDevice_MulticastTFTPFallback = 0x3600000a; // 905969674 [unlisted] WMIC 'Multicast TryTFPT'; Bcdedit/CB '[unlisted]'

		// BCD Setup Elements
		public const uint BCDSetup_DeviceType = 0x41000001; // 1090519041 [unlisted] WMIC 'Device Type'; Bcdedit '[unlisted]'
		public const uint BCDSetup_ApplicationRelativePath = 0x42000002; // 1107296258 [unlisted] WMIC 'Path'; Bcdedit '[unlisted]'
		public const uint BCDSetup_RamDiskDeviceRelativePath = 0x42000003; // 1107296259 WMIC 'Ramdisk Option - Specify Path of Disk'; Bcdedit '[unlisted]'
		public const uint BCDSetup_OmitOSLoaderElements = 0x46000004; // 1174405124 [unlisted] WMIC 'Exclude OS Loader Elements from May Modified by Windows Updates'; Bcdedit '[unlisted]'
		public const uint BCDSetup_RecoveryOS = 0x46000010; // 1174405136 [unlisted] WMIC (In virtual machines only)'Recovery OS'; Bcdedit '[unlisted]'


		/// <summary>
		/// BCD Values
		/// </summary>
		public const uint BCDLibrary_FirstMegabytePolicy_UseNone = 0;
		public const uint BCDLibrary_FirstMegabytePolicy_UseAll = 1;
		public const uint BCDLibrary_FirstMegabytePolicy_UsePrivate = 2;
		public const uint BCDLibrary_DebuggerType_Serial = 0;
		public const uint BCDLibrary_DebuggerType_1394 = 1;
		public const uint BCDLibrary_DebuggerType_USB = 2;
		public const uint BCDLibrary_DebuggerStartPolicy_Active = 0;
		public const uint BCDLibrary_DebuggerStartPolicy_AutoEnable = 1;
		public const uint BCDLibrary_DebuggerStartPolicy_Disable = 2;
		public const uint BCDLibrary_ConfigAccessPolicy_Default = 0;
		public const uint BCDLibrary_ConfigAccessPolicy_DisallowMmConfig = 1;
		public const uint BCDLIbrary_SIPolicy_Default = 0;
		public const uint BCDLIbrary_SIPolicy_Enable = 1;
		public const uint BCDLIbrary_SIPolicy_Disable = 2;
		public const uint BCDLibrary_GraphicsResolution_1024x768 = 0;
		public const uint BCDLibrary_GraphicsResolution_800x600 = 1;
		public const uint BCDOSLoader_NxPolicy_OptIn = 0;
		public const uint BCDOSLoader_NxPolicy_OptOut = 1;
		public const uint BCDOSLoader_NxPolicy_AlwaysOff = 2;
		public const uint BCDOSLoader_NxPolicy_AlwaysOn = 3;
		public const uint BCDOSLoader_PAEPolicy_Default = 0;
		public const uint BCDOSLoader_PAEPolicy_ForceEnable = 1;
		public const uint BCDOSLoader_PAEPolicy_ForceDisable = 2;
		public const uint BCDOSLoader_MSIPolicy_Default = 0;
		public const uint BCDOSLoader_MSIPolicy_ForceDisable = 1;
		public const uint BCDOSLoader_PCIExpressPolicy_Default = 0;
		public const uint BCDOSLoader_PCIExpressPolicy_ForceDisable = 1;
		public const uint BCDOSLoader_SafeBoot_Minimal = 0;
		public const uint BCDOSLoader_SafeBoot_Network = 1;
		public const uint BCDOSLoader_SafeBoot_DsRepair = 2;
		public const uint BCDOSLoader_ForceFailure_Load = 0;
		public const uint BCDOSLoader_ForceFailure_Hive = 1;
		public const uint BCDOSLoader_ForceFailure_ACPI = 2;
		public const uint BCDOSLoader_ForceFailure_General = 3;
		public const uint BCDOSLoader_DriverLoadFailurePolicy_Fatal = 0;
		public const uint BCDOSLoader_DriverLoadFailurePolicy_UseErrorControl = 1;
		public const uint BCDOSLoader_BootStatusPolicy_DisplayAllFailures = 0;
		public const uint BCDOSLoader_BootStatusPolicy_IgnoreAllFailures = 1;
		public const uint BCDOSLoader_BootStatusPolicy_IgnoreShutdownFailures = 2;
		public const uint BCDOSLoader_BootStatusPolicy_IgnoreBootFailures = 3;
		public const uint BCDOSLoader_HypervisorLaunchType_Off = 0;
		public const uint BCDOSLoader_HypervisorLaunchType_Auto = 1;
		public const uint BCDOSLoader_HypervisorDebuggerType_Serial = 0;
		public const uint BCDOSLoader_HypervisorDebuggerType_1394 = 1;
		public const uint BCDOSLoader_BootEntropyPolicy_Default = 0;
		public const uint BCDOSLoader_BootEntropyPolicy_ForceDisable = 1;
		public const uint BCDOSLoader_BootEntropyPolicy_ForceEnable = 2;
		public const uint BCDResume_BootUXPolicy_Disabled = 0;
		public const uint BCDResume_BootUXPolicy_Basic = 1;
		public const uint BCDResume_BootUXPolicy_Standard = 2;
		public const uint BCDMemoryDiagnostics_TestMix_Basic = 0;
		public const uint BCDMemoryDiagnostics_TestMix_Extended = 1;
		public const uint BCDMemoryDiagnostics_TestToFail_Stride = 0;
		public const uint BCDMemoryDiagnostics_TestToFail_Mats = 1;
		public const uint BCDMemoryDiagnostics_TestToFail_InverseCoupling = 2;
		public const uint BCDMemoryDiagnostics_TestToFail_RandomPattern = 3;
		public const uint BCDMemoryDiagnostics_TestToFail_Checkerboard = 4;
	}
}
