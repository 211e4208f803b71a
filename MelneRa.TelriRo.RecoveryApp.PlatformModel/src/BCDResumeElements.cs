using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	/// <summary>
	/// Lookup tables for resume entries: element codes to display name and format, option names to
	/// codes, and display text for chosen integer values. Each table starts with the shared library
	/// entries.
	/// </summary>
	public static class BCDResumeElements
	{
		private static SortedList<uint, Tuple<string, BCDElementFormat>> resumeElements;
		private static SortedList<string, uint> bcdname2type;
		private static List<Tuple<uint, string, string>> specialDatatypeValues;

		/// <summary>
		/// Library entries are added first, then the resume ones. SortedList.Add throws on a key
		/// already present. A resume code or name that the library also adds makes type
		/// initialization fail, and every later use of the class then throws
		/// TypeInitializationException.
		/// </summary>
		static BCDResumeElements()
			{
			resumeElements = new SortedList<uint, Tuple<string, BCDElementFormat>>();
			BCDLibraryElements.PopulateElementList (resumeElements);
			PopulateElementList (resumeElements);

			bcdname2type = new SortedList<string, uint>();
			BCDLibraryElements.PopulateBCDName2Type(bcdname2type);
			PopulateBCDName2Type(bcdname2type);

			specialDatatypeValues = new List<Tuple<uint, string, string>>();
			BCDLibraryElements.PopulateSpecialDatatypeValues(specialDatatypeValues);
			PopulateSpecialDatatypeValues(specialDatatypeValues);
			}

		public static SortedList<uint, Tuple<string, BCDElementFormat>> Elements
			{
			get { return resumeElements; }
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
			elementList.Add (0x26000003, Tuple.Create ("Use custom settings", BCDElementFormat.Boolean));

			elementList.Add (0x21000005, Tuple.Create ("Associated OS device", BCDElementFormat.Device));

			elementList.Add (0x26000006, Tuple.Create ("Debug option enabled", BCDElementFormat.Boolean));

			elementList.Add (0x25000008, Tuple.Create ("Boot menu policy", BCDElementFormat.Integer));

			elementList.Add (0x21000001, Tuple.Create ("File device", BCDElementFormat.Device));

			elementList.Add (0x22000002, Tuple.Create ("File path", BCDElementFormat.String));

			elementList.Add (0x26000004, Tuple.Create ("x86 APE mode", BCDElementFormat.Boolean));

			elementList.Add (0x25000007, Tuple.Create ("Graphics support during boot", BCDElementFormat.Integer));
			}

		internal static void PopulateBCDName2Type(SortedList<string, uint> bcdname2type)
			{
			bcdname2type.Add("customsettings", 0x26000003);
			bcdname2type.Add("associatedosdevice", 0x21000005);
			bcdname2type.Add("debugoptionenabled", 0x26000006);
			bcdname2type.Add("bootmenupolicy", 0x25000008);
			bcdname2type.Add("filedevice", 0x21000001);
			bcdname2type.Add("filepath", 0x22000002);
			// These names map to different codes in BCDOSLoaderElements ("pae" there is the
			// integer 0x25000021), so resolve names in the table for the entry's kind.
			bcdname2type.Add("pae", 0x26000004);
			bcdname2type.Add("bootux", 0x25000007);
			}

		internal static void PopulateSpecialDatatypeValues(List<Tuple<uint, string, string>> specialDatatypeValues)
			{
			// Each tuple is (element code, value as decimal text, display name); 0x25000007
			// holding 2 shows as "Standard".
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000007, "0", "Disabled"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000007, "1", "Basic"));
			specialDatatypeValues.Add (new Tuple<uint, string, string> (0x25000007, "2", "Standard"));
			}

		}
	}
