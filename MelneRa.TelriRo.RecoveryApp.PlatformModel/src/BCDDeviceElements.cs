using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	/// <summary>
	/// Same three tables for device entries. Codes here have top hex digit 3, the device element
	/// class, so they cannot clash with the 0x2... application codes of the other classes.
	/// </summary>
	public static class BCDDeviceElements
	{
		private static SortedList<uint, Tuple<string, BCDElementFormat>> deviceElements;
		private static SortedList<string, uint> bcdname2type;
		private static List<Tuple<uint, string, string>> specialDatatypeValues;
		
		/// <summary>
		/// Library entries are added first, then the device ones. A code or name that both add
		/// makes SortedList.Add throw and the type fail to initialize. Every access after that
		/// throws TypeInitializationException.
		/// </summary>
		static BCDDeviceElements()
			{
			deviceElements = new SortedList<uint, Tuple<string, BCDElementFormat>>();
			BCDLibraryElements.PopulateElementList (deviceElements);
			PopulateElementList (deviceElements);

			bcdname2type = new SortedList<string, uint>();
			BCDLibraryElements.PopulateBCDName2Type(bcdname2type);
			PopulateBCDName2Type(bcdname2type);

			specialDatatypeValues = new List<Tuple<uint, string, string>>();
			BCDLibraryElements.PopulateSpecialDatatypeValues(specialDatatypeValues);
			PopulateSpecialDatatypeValues(specialDatatypeValues);
			}
		
		public static SortedList<uint, Tuple<string, BCDElementFormat>> Elements
			{
			get { return deviceElements; }
			}

		public static SortedList<string, uint> BCDName2Type
			{
			get { return bcdname2type; }
			}

		public static List<Tuple<uint, string, string>> SpecialDatatypeValues
			{
			get { return specialDatatypeValues; }
			}

		internal static void PopulateElementList(SortedList<uint, Tuple<string, BCDElementFormat>> elementList)
			{
			// BcdDeviceInteger_RamdiskImageOffset
			elementList.Add (0x35000001, Tuple.Create ("RAMDISK image offset", BCDElementFormat.Integer));

			// BcdDeviceInteger_TftpClientPort
			elementList.Add (0x35000002, Tuple.Create ("TFTP client port", BCDElementFormat.Integer));

			// BcdDeviceInteger_RamdiskSdiDevice
			elementList.Add (0x31000003, Tuple.Create ("SDI device", BCDElementFormat.Device));

			// BcdDeviceString_RamdiskSdiPath
			elementList.Add (0x32000004, Tuple.Create ("SDI path", BCDElementFormat.String));

			// BcdDeviceInteger_RamdiskImageLength
			elementList.Add (0x35000005, Tuple.Create ("RAMDISK image length", BCDElementFormat.Integer));

			// BcdDeviceBoolean_Hypervisor	Dev::ExportAsCd
			elementList.Add (0x36000006, Tuple.Create ("Export RAMDISK as CD", BCDElementFormat.Boolean));

			// BcdDeviceInteger_RamdiskTftpBlockSize
			elementList.Add (0x36000007, Tuple.Create ("RAMDISK TFTP block size", BCDElementFormat.Integer));

			// BcdDeviceInteger_RamdiskTftpWindowSize
			elementList.Add (0x36000008, Tuple.Create ("RAMDISK TFTP window size", BCDElementFormat.Integer));

			// BcdDeviceBoolean_RamdiskMcEnabled
			elementList.Add (0x36000009, Tuple.Create ("RAMDISK multicast enabled", BCDElementFormat.Boolean));

			// BcdDeviceBoolean_RamdiskMcTftpFallback
			elementList.Add (0x3600000a, Tuple.Create ("RAMDISK multicast TFTP fallback", BCDElementFormat.Boolean));

			// BcdDeviceBoolean_RamdiskTftpVarWindow
			elementList.Add (0x3600000b, Tuple.Create ("RAMDISK TFTP var window", BCDElementFormat.Boolean));
			}

		// See https://msdn.microsoft.com/en-us/library/windows/hardware/ff542370.aspx
		internal static void PopulateBCDName2Type(SortedList<string, uint> bcdname2type)
			{
			// Keys are lowercase and the default string comparer is case-sensitive, so looking up
			// "ExportAsCd" would not find 0x36000006.
			bcdname2type.Add("ramdiskimageoffset", 0x35000001);
			bcdname2type.Add("ramdisktftpclientport", 0x35000002);
			bcdname2type.Add("ramdisksdidevice", 0x31000003);
			bcdname2type.Add("ramdisksdipath", 0x32000004);
			bcdname2type.Add("ramdiskimagelength", 0x35000005);
			bcdname2type.Add("exportascd", 0x36000006);
			bcdname2type.Add("ramdisktftpblocksize", 0x36000007);
			bcdname2type.Add("ramdisktftpwindowsize", 0x36000008);
			bcdname2type.Add("ramdiskmcenabled", 0x36000009);
			bcdname2type.Add("ramdiskmctftpfallback", 0x3600000a);
			bcdname2type.Add("ramdisktftpvarwindow", 0x3600000b);
			}
			
		/// <summary>
		/// Device entries add no special values, so SpecialDatatypeValues holds only the tuples the
		/// library adds.
		/// </summary>
		internal static void PopulateSpecialDatatypeValues(List<Tuple<uint, string, string>> specialDatatypeValues)
			{
			}
		}
	}
