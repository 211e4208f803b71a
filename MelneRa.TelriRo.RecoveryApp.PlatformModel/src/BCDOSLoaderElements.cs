using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	/// <summary>
	/// Same three tables as BCDResumeElements, for OS loader entries. A code or name can mean
	/// something else in another class: 0x21000001 is "OS device" here and "File device" for resume
	/// entries.
	/// </summary>
	public static class BCDOSLoaderElements
	{
		private static SortedList<uint, Tuple<string, BCDElementFormat>> osLoaderElements;
		private static SortedList<string, uint> bcdname2type;
		private static List<Tuple<uint, string, string>> specialDatatypeValues;

		/// <summary>
		/// Order matters only for the special value list, where library tuples come before the
		/// loader ones. For both SortedLists, a code or name the library also adds makes Add throw,
		/// which fails type initialization. Every later access then throws
		/// TypeInitializationException.
		/// </summary>
		static BCDOSLoaderElements()
			{
			osLoaderElements = new SortedList<uint, Tuple<string, BCDElementFormat>>();
			BCDLibraryElements.PopulateElementList (osLoaderElements);
			PopulateElementList (osLoaderElements);

			bcdname2type = new SortedList<string, uint>();
			BCDLibraryElements.PopulateBCDName2Type(bcdname2type);
			PopulateBCDName2Type(bcdname2type);

			specialDatatypeValues = new List<Tuple<uint, string, string>>();
			BCDLibraryElements.PopulateSpecialDatatypeValues(specialDatatypeValues);
			PopulateSpecialDatatypeValues(specialDatatypeValues);
			}

		/// <summary>
		/// These are the live shared instances, so anything a caller adds or removes is seen by
		/// every other user. Enumeration follows ascending uint keys, so entries come grouped by
		/// top byte (all 0x22... before 0x25..., all 0x25... before 0x26...) rather than by the low
		/// id.
		/// </summary>
		public static SortedList<uint, Tuple<string, BCDElementFormat>> Elements
			{
			get { return osLoaderElements; }
			}

		/// <summary>
		/// Keys use the default string comparer, which is case-sensitive. All names here are
		/// lowercase, so a lookup must use a lowercase name.
		/// </summary>
		public static SortedList<string, uint> BCDName2Type
			{
			get { return bcdname2type; }
			}

		public static List<Tuple<uint, string, string>> SpecialDatatypeValues
			{
			get { return specialDatatypeValues; }
			}

		/// <summary>
		/// In a BCD type code the top hex digit is the element class and the next digit the data
		/// format. For example, 0x25000020 is class 2 (application), format 5 (integer), id 0x20.
		/// The BCDElementFormat stored with each code is set by hand and is not checked against
		/// that digit. Add order has no effect: 0x260000f8 is added before 0x250000f7 and still
		/// sorts after it.
		/// </summary>
		internal static void PopulateElementList(SortedList<uint, Tuple<string, BCDElementFormat>> elementList)
			{
			// BcdOSLoaderDevice_OSDevice
			elementList.Add (0x21000001, Tuple.Create ("OS device", BCDElementFormat.Device));

			// BcdOSLoaderString_SystemRoot
			elementList.Add (0x22000002, Tuple.Create ("System root", BCDElementFormat.String));

			// BcdOSLoaderObject_AssociatedResumeObject
			elementList.Add (0x23000003, Tuple.Create ("Associated resume application", BCDElementFormat.Object));

			// BcdOSLoaderBoolean_StampDisks
			elementList.Add (0x26000004, Tuple.Create ("Stamp raw disks", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_DetectHal
			elementList.Add (0x26000010, Tuple.Create ("Detect kernel and HAL", BCDElementFormat.Boolean));

			// BcdOSLoaderString_KernelPath
			elementList.Add (0x22000011, Tuple.Create ("Kernel path", BCDElementFormat.String));

			// BcdOSLoaderString_HalPath
			elementList.Add (0x22000012, Tuple.Create ("HAL path", BCDElementFormat.String));

			// BcdOSLoaderString_DbgTransportPath
			elementList.Add (0x22000013, Tuple.Create ("Debugger transport path", BCDElementFormat.String));

			// BcdOSLoaderInteger_NxPolicy
			elementList.Add (0x25000020, Tuple.Create ("No-execute page policy", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_PAEPolicy
			elementList.Add (0x25000021, Tuple.Create ("Physical address extension policy", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_WinPEMode
			elementList.Add (0x26000022, Tuple.Create ("WinPE mode", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_DisableCrashAutoReboot
			elementList.Add (0x26000024, Tuple.Create ("Disable crash auto-reboot", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_UseLastGoodSettings
			elementList.Add (0x26000025, Tuple.Create ("Use last good settings", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_DisableCodeIntegrityChecks
			elementList.Add (0x26000026, Tuple.Create ("Disable integrity checks", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_AllowPrereleaseSignatures
			elementList.Add (0x26000027, Tuple.Create ("Allow pre-release signatures", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_NoLowMemory
			elementList.Add (0x26000030, Tuple.Create ("No low memory", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_RemoveMemory
			elementList.Add (0x25000031, Tuple.Create ("Remove memory", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_IncreaseUserVa
			elementList.Add (0x25000032, Tuple.Create ("Increase user virtual address space", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_PerformanceDataMemory
			elementList.Add (0x25000033, Tuple.Create ("Performance data memory", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_UseVgaDriver
			elementList.Add (0x26000040, Tuple.Create ("Use VGA driver", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_DisableBootDisplay
			elementList.Add (0x26000041, Tuple.Create ("Disable boot display", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_DisableVesaBios
			elementList.Add (0x26000042, Tuple.Create ("Disable VESA BIOS", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_DisableVgaMode
			elementList.Add (0x26000043, Tuple.Create ("Disable VGA mode", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_ClusterModeAddressing
			elementList.Add (0x25000050, Tuple.Create ("Cluster mode addressing", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_UsePhysicalDestination
			elementList.Add (0x26000051, Tuple.Create ("Use physical destination", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_RestrictApicCluster
			elementList.Add (0x25000052, Tuple.Create ("Restrict APIC cluster", BCDElementFormat.Integer));

			// Its option name in the name map is "evstore".
			elementList.Add (0x22000053, Tuple.Create ("EV store", BCDElementFormat.String));

			// BcdOSLoaderBoolean_UseLegacyApicMode
			elementList.Add (0x26000054, Tuple.Create ("Use legacy APIC mode", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_X2ApicPolicy
			elementList.Add (0x25000055, Tuple.Create ("X2 APIC policy", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_UseBootProcessorOnly
			elementList.Add (0x26000060, Tuple.Create ("Use boot processor only", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_NumberOfProcessors
			elementList.Add (0x25000061, Tuple.Create ("Number of processors", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_ForceMaximumProcessors
			elementList.Add (0x26000062, Tuple.Create ("Force maximum processors", BCDElementFormat.Boolean));
			
			// BcdOSLoaderInteger_ProcessorConfigurationFlags
			elementList.Add (0x25000063, Tuple.Create ("Processor configuration flags", BCDElementFormat.Boolean)); // yep it's wrong in the docs (Boolean).

			// BcdOSLoaderBoolean_MaximizeGroupsCreated
			elementList.Add (0x26000064, Tuple.Create ("Maximize groups created", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_ForceGroupAwareness
			elementList.Add (0x26000065, Tuple.Create ("Force group awareness", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_GroupSize
			elementList.Add (0x25000066, Tuple.Create ("Group size", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_UseFirmwarePciSettings
			elementList.Add (0x26000070, Tuple.Create ("Use firmware PCI settings", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_MsiPolicy
			elementList.Add (0x25000071, Tuple.Create ("MSI policy", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_PciExpressPolicy
			elementList.Add (0x25000072, Tuple.Create ("PCI express policy", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_SafeBoot
			elementList.Add (0x25000080, Tuple.Create ("Safe boot", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_SafeBootAlternateShell
			elementList.Add (0x26000081, Tuple.Create ("Safe boot alternate shell", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_BootLogInitialization
			elementList.Add (0x26000090, Tuple.Create ("Boot log initialization", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_VerboseObjectLoadMode
			elementList.Add (0x26000091, Tuple.Create ("Verbose object load mode", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_KernelDebuggerEnabled
			elementList.Add (0x260000a0, Tuple.Create ("Kernel debugger enabled", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_DebuggerHalBreakpoint
			elementList.Add (0x260000a1, Tuple.Create ("Debugger HAL breakpoint", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_UsePlatformClock
			elementList.Add (0x260000a2, Tuple.Create ("Use platform clock", BCDElementFormat.Boolean));

			// BcdOSLoaderBoolean_ForceLegacyPlatform
			elementList.Add (0x260000a3, Tuple.Create ("Force legacy platform", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_TscSyncPolicy
			elementList.Add (0x250000a6, Tuple.Create ("TSC sync policy", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_EmsEnabled
			elementList.Add (0x260000b0, Tuple.Create ("EMS enabled", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_ForceFailure
			elementList.Add (0x250000c0, Tuple.Create ("Force failure", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_DriverLoadFailurePolicy
			elementList.Add (0x250000c1, Tuple.Create ("Driver load failure policy", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_BootMenuPolicy
			elementList.Add (0x250000c2, Tuple.Create ("Boot menu policy", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_AdvancedOptionsOneTime
			elementList.Add (0x260000c3, Tuple.Create ("Advanced options one time", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_BootStatusPolicy
			elementList.Add (0x250000e0, Tuple.Create ("Boot status policy", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_DisableElamDrivers
			elementList.Add (0x260000e1, Tuple.Create ("Disable ELAM drivers", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_HypervisorLaunchType
			elementList.Add (0x250000f0, Tuple.Create ("Hypervisor launch type", BCDElementFormat.Integer));

			// BcdOSLoaderString_HypervisorPath
			elementList.Add (0x220000f1, Tuple.Create ("Hypervisor path", BCDElementFormat.String));

			// BcdOSLoaderBoolean_HypervisorDebuggerEnabled
			elementList.Add (0x260000f2, Tuple.Create ("Hypervisor debugger enabled", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_HypervisorDebuggerType
			elementList.Add (0x250000f3, Tuple.Create ("Hypervisor debugger type", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_HypervisorDebuggerPortNumber
			elementList.Add (0x250000f4, Tuple.Create ("Hypervisor debugger port number", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_HypervisorDebuggerBaudrate
			elementList.Add (0x250000f5, Tuple.Create ("Hypervisor debugger baud rate", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_HypervisorDebugger1394Channel
			elementList.Add (0x250000f6, Tuple.Create ("Hypervisor debugger 1349 channel", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_HypervisorDisableSlat
			elementList.Add (0x260000f8, Tuple.Create ("Hypervisor slat disabled", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_BootUxPolicy
			elementList.Add (0x250000f7, Tuple.Create ("Boot UX policy", BCDElementFormat.Integer));

			// BcdOSLoaderString_HypervisorDebuggerBusParameters
			elementList.Add (0x220000f9, Tuple.Create ("Hypervisor debugger bus parameters", BCDElementFormat.String));

			// BcdOSLoaderInteger_HypervisorNumProc
			elementList.Add (0x250000fa, Tuple.Create ("Hypervisor number of processors", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_HypervisorRootProcPerNode
			elementList.Add (0x250000fb, Tuple.Create ("Hypervisor root processor per node", BCDElementFormat.Integer));

			// BcdOSLoaderBoolean_HypervisorUseLargeVTlb
			elementList.Add (0x260000fc, Tuple.Create ("Hypervisor use large VTlb", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_HypervisorDebuggerNetHostIp
			elementList.Add (0x250000fd, Tuple.Create ("Hypervisor debugger net host IP address", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_HypervisorDebuggerNetHostPort
			elementList.Add (0x250000fe, Tuple.Create ("Hypervisor debugger net host port number", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_TpmBootEntropyPolicy
			elementList.Add (0x25000100, Tuple.Create ("TPM boot entropy policy", BCDElementFormat.Integer));

			// Bcd0SLoaderString_HypervisorDebuggerNetKey
			elementList.Add (0x22000110, Tuple.Create ("Hypervisor debugger net key", BCDElementFormat.String));
			
			// BcdOSLoaderBoolean_HypervisorDebuggerNetDhcp	
			elementList.Add (0x26000114, Tuple.Create ("Hypervisor debugger net DHCP", BCDElementFormat.Boolean));

			// BcdOSLoaderInteger_HypervisorIommuPolicy
			elementList.Add (0x25000115, Tuple.Create ("Hypervisor Iommu policy", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_XSavePolicy
			elementList.Add (0x25000120, Tuple.Create ("X save policy", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_XSaveProcessorsMask
			elementList.Add (0x2500012a, Tuple.Create ("X save processor mask", BCDElementFormat.Integer));

			// BcdOSLoaderInteger_XSaveDisable
			elementList.Add (0x2500012b, Tuple.Create ("X save disable", BCDElementFormat.Integer));
			}

		// See https://msdn.microsoft.com/en-us/library/windows/hardware/ff542370.aspx
		internal static void PopulateBCDName2Type(SortedList<string, uint> bcdname2type)
			{
			// Maps option names to loader codes. This map is not the inverse of the element list:
			// codes such as 0x250000c0 and 0x260000e1 have no name, so they can be shown but not
			// found by name. Any Add failure, mainly a name the library map already holds, is
			// rethrown as TelriRoException with the original as inner exception. Because this
			// runs from the static constructor, the caller sees it wrapped again in
			// TypeInitializationException. Names added before the failing one stay in the map.
			try
				{
				bcdname2type.Add("osdevice", 0x21000001);
				bcdname2type.Add("systemroot", 0x22000002);
				bcdname2type.Add("resumeobject", 0x23000003);
				bcdname2type.Add("stampdisks", 0x26000004);
				bcdname2type.Add("detecthal", 0x26000010);
				bcdname2type.Add("kernel", 0x22000011);
				bcdname2type.Add("hal", 0x22000012);
				bcdname2type.Add("dbgtransport", 0x22000013);
				bcdname2type.Add("nx", 0x25000020);
				// Here "pae" is an integer policy code; in BCDResumeElements the same name maps to
				// the Boolean 0x26000004.
				bcdname2type.Add("pae", 0x25000021);
				bcdname2type.Add("winpe", 0x26000022);
				bcdname2type.Add("nocrashautoreboot", 0x26000024);
				bcdname2type.Add("lastknowngood", 0x26000025);
				bcdname2type.Add("oslnointegritychecks", 0x26000026);
				bcdname2type.Add("olstestsigning", 0x26000027);

				bcdname2type.Add("nolowmem", 0x26000030);
				bcdname2type.Add("removememory", 0x25000031);
				bcdname2type.Add("increaseuserva", 0x25000032);
				bcdname2type.Add("perfmem", 0x25000033);

				bcdname2type.Add("vga", 0x26000040);
				bcdname2type.Add("quietboot", 0x26000041);
				bcdname2type.Add("novesa", 0x26000042);

				bcdname2type.Add("clustermodeaddressing", 0x25000050);

				bcdname2type.Add("usephysicaldestination", 0x26000051);
				bcdname2type.Add("restrictapiccluster", 0x25000052);
				bcdname2type.Add("evstore", 0x22000053);

				bcdname2type.Add("uselegacyapicmode", 0x26000054);
				bcdname2type.Add("x2apicpolicy", 0x25000055);
				bcdname2type.Add("onecpu", 0x26000060);
				bcdname2type.Add("numproc", 0x25000061);
				bcdname2type.Add("maxproc", 0x26000062);
				bcdname2type.Add("configflags", 0x25000063);

				bcdname2type.Add("maxgroup", 0x26000064);
				bcdname2type.Add("groupaware", 0x26000065);
				bcdname2type.Add("groupsize", 0x25000066);
				bcdname2type.Add("usefirmwarepcisettings", 0x26000070);
				bcdname2type.Add("msi", 0x25000071);
				bcdname2type.Add("pciexpress", 0x25000072);
				bcdname2type.Add("safeboot", 0x25000080);
				bcdname2type.Add("safebootalternateshell", 0x26000081);
				bcdname2type.Add("bootlog", 0x26000090);
				bcdname2type.Add("sos", 0x26000091);
				bcdname2type.Add("debug", 0x260000a0);
				bcdname2type.Add("halbreakpoint", 0x260000a1);
				bcdname2type.Add("useplatformclock", 0x260000a2);
				bcdname2type.Add("forcelegacyplatform", 0x260000a3);
				bcdname2type.Add("tscsyncpolicy", 0x250000a6);
				bcdname2type.Add("ems", 0x260000b0);
				bcdname2type.Add("driverloadfailurepolicy", 0x250000c1);
				// Same name as in BCDResumeElements but a different code: 0x250000c2 here,
				// 0x25000008 there.
				bcdname2type.Add("bootmenupolicy", 0x250000c2);
				bcdname2type.Add("bootstatuspolicy", 0x250000e0);
				bcdname2type.Add("hypervisorlaunchtype", 0x250000f0);

				bcdname2type.Add("hypervisorpath", 0x220000f1);
				bcdname2type.Add("hypervisordebug", 0x260000f2);
				bcdname2type.Add("hypervisordebugtype", 0x250000f3);
				bcdname2type.Add("hypervisordebugport", 0x250000f4);
				bcdname2type.Add("hypervisorbaudrate", 0x250000f5);
				bcdname2type.Add("hypervisorchannel", 0x250000f6);
				bcdname2type.Add("hypervisordisableslat", 0x260000f8);
				// "bootux" also differs by class: 0x250000f7 here, 0x25000007 for resume entries.
				bcdname2type.Add("bootux", 0x250000f7);
				bcdname2type.Add("hypervisorbusparams", 0x220000f9);

				bcdname2type.Add("hypervisoruselargevtlb", 0x260000fc);
				bcdname2type.Add("hypervisorhostip", 0x250000fd);
				bcdname2type.Add("hypervisorhostport", 0x250000fe);
				bcdname2type.Add("tpmbootentropy", 0x25000100);

				bcdname2type.Add("hypervisoriommupolicy", 0x25000115);
				bcdname2type.Add("xsavepolicy", 0x25000120);
				bcdname2type.Add("xsaveprocessorsmask", 0x2500012a);
				bcdname2type.Add("xsavedisable", 0x2500012b);
				}
			catch (Exception ex)
				{
				throw new TelriRoException ("Failed to populate bcdname2type map for BCDOSLoaderElements", ex);
				}
			}
			
		/// <summary>
		/// Adds display text for selected integer values as (element code, value as decimal text,
		/// name). For example, 0x25000080 holding 2 shows as "DsRepair". This is a List, not a
		/// keyed table, so nothing rejects a repeated code and value pair. A value with no tuple,
		/// such as 4 for 0x25000020, has no name here.
		/// </summary>
		internal static void PopulateSpecialDatatypeValues(List<Tuple<uint, string, string>> specialDatatypeValues)
			{
			//
			// Add the special values
			//
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000020, "0", "OptIn"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000020, "1", "OptOut"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000020, "2", "AlwaysOff"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000020, "3", "AlwaysOn"));

			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000021, "0", "Default"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000021, "1", "ForceEnable"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000021, "2", "ForceDisable"));

			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000071, "0", "Default"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000071, "1", "ForceDisable"));

			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000072, "0", "Default"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000072, "1", "ForceDisable"));

			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000080, "0", "Minimal"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000080, "1", "Network"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000080, "2", "DsRepair"));

			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000c0, "0", "Load"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000c0, "1", "Hive"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000c0, "2", "Acpi"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000c0, "3", "General"));

			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000c1, "0", "Fatal"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000c1, "1", "UseErrorControl"));

			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000e0, "0", "DisplayAllFailures"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000e0, "1", "IgnoreAllFailures"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000e0, "2", "IgnoreShutdownFailures"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000e0, "3", "IgnoreBootFailures"));

			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000f0, "0", "Off"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000f0, "1", "On"));

			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000f3, "0", "Serial"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x250000f3, "1", "1394"));

			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000100, "0", "Default"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000100, "1", "ForceDisable"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000100, "2", "ForceEnable"));
			}
		}
	}
