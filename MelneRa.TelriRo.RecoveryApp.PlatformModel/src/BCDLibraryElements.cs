/*
 * Builds three static lookup tables for BCD element Datatype values, once, in the static
 * constructor before any member is first used. The first maps a Datatype to a description and a
 * BCDElementFormat. The second maps a lowercase BCD name to a Datatype. The third lists named
 * meanings for some integer values. The public properties hand out these same collection
 * instances, so the tables are shared across the process. The tables share Datatype numbers, but
 * nothing here checks that they agree, so editing one does not update the others.
 */
using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// This static class provides the ability to look up a BCD element descriptio and format, and the
    /// embedded BCD name,  by its numerical Datatype value
    /// </summary>
    public static class BCDLibraryElements
    {
#pragma warning disable 1591

        /// <summary>
        /// Keyed by Datatype. SortedList keeps its keys in ascending numeric order, so enumerating
        /// Elements yields entries by Datatype, not in the order they were added.
        /// </summary>
        private static SortedList<UInt32, Tuple<string, BCDElementFormat>> libraryElements;
        /// <summary>
        /// Keyed by name with the default string comparer, which is case-sensitive, so a lookup
        /// must use the stored lowercase spelling: "bootdebug" finds 0x16000010 but "BootDebug"
        /// does not.
        /// </summary>
        private static SortedList<string, UInt32> bcdname2type;
        /// <summary>
        /// Each tuple is (Datatype, stored value as text, display name). A plain List lets one
        /// Datatype have several entries, so finding a name means scanning for a match on both the
        /// first and second items.
        /// </summary>
        private static List<Tuple<UInt32, string, string>> specialDatatypeValues;

        /// <summary>
        /// Static constructor
        /// </summary>
        static BCDLibraryElements()
        {
            // Each field is created just before its populate call because the populate methods
            // fill a collection they are given rather than returning one.
            libraryElements = new SortedList<UInt32, Tuple<string, BCDElementFormat>>();
            // A duplicate key makes SortedList.Add throw here. Because this is a static
            // constructor, the whole type then becomes unusable, and every later access throws
            // TypeInitializationException.
            PopulateElementList(libraryElements);

            bcdname2type = new SortedList<string, UInt32>();
            PopulateBCDName2Type(bcdname2type);

            specialDatatypeValues = new List<Tuple<UInt32, string, string>>();
            // List.Add accepts duplicates, so a repeated tuple in PopulateSpecialDatatypeValues is
            // kept silently instead of failing like the two sorted lists.
            PopulateSpecialDatatypeValues(specialDatatypeValues);
        }

#pragma warning restore 1591

        /// <summary>
        /// Gets a list of all supported BCD element types and their descriptions and format
        /// </summary>
        public static SortedList<UInt32, Tuple<string, BCDElementFormat>> Elements
        {
            get
            {
                // Returns the live table, not a copy, so an Add or Remove by any caller changes
                // what every later caller sees.
                return libraryElements;
            }
        }

        /// <summary>
        /// Gets a list of the BCD name of the element associated with each Datatype value.
        /// </summary>
        public static SortedList<string, UInt32> BCDName2Type
        {
            get
            {
                return bcdname2type;
            }
        }

        /// <summary>
        /// Gets a list of the named values of elements whose Datatype value has special meanings.
        /// </summary>
        public static List<Tuple<UInt32, string, string>> SpecialDatatypeValues
        {
            get
            {
                // The same shared instance as the field, with its entries in the insertion order
                // from PopulateSpecialDatatypeValues.
                return specialDatatypeValues;
            }
        }

        /// <summary>
        /// Populates a list with all supported BCD library element types, their descriptions and format
        /// </summary>
        internal static void PopulateElementList(SortedList<UInt32, Tuple<string, BCDElementFormat>> elementList)
        {
            // In this table the second hex digit of each key tracks the format: every 0x11 key is
            // Device, 0x12 String, 0x14 ObjectList, 0x15 Integer, 0x16 Boolean and 0x17
            // IntegerList.
            elementList.Add(0x11000001, Tuple.Create("Application device", BCDElementFormat.Device));
            elementList.Add(0x12000002, Tuple.Create("Application path", BCDElementFormat.String));
            elementList.Add(0x12000004, Tuple.Create("Description", BCDElementFormat.String));
            elementList.Add(0x12000005, Tuple.Create("Preferred locale", BCDElementFormat.String));
            elementList.Add(0x14000006, Tuple.Create("Inherited objects", BCDElementFormat.ObjectList));
            elementList.Add(0x15000007, Tuple.Create("Truncate physical memory", BCDElementFormat.Integer));

            // Blank lines only group entries visually. The SortedList reorders entries by key, so
            // where an entry sits in this method does not affect lookup or enumeration order.
            elementList.Add(0x14000008, Tuple.Create("Recovery sequence", BCDElementFormat.ObjectList));
            elementList.Add(0x16000009, Tuple.Create("Auto recovery enabled", BCDElementFormat.Boolean));
            elementList.Add(0x1700000a, Tuple.Create("Bad memory list", BCDElementFormat.IntegerList));
            elementList.Add(0x1600000b, Tuple.Create("Allow bad memory access", BCDElementFormat.Boolean));
            elementList.Add(0x1500000c, Tuple.Create("First megabyte policy", BCDElementFormat.Integer));
            elementList.Add(0x1500000d, Tuple.Create("Relocate physical memory", BCDElementFormat.Integer));
            elementList.Add(0x1500000e, Tuple.Create("Avoid low physical memory", BCDElementFormat.Integer));
            elementList.Add(0x1600000f, Tuple.Create("Traditional KSEG mappings", BCDElementFormat.Boolean));

            elementList.Add(0x16000010, Tuple.Create("Debugger enabled", BCDElementFormat.Boolean));
            elementList.Add(0x15000011, Tuple.Create("Debugger type", BCDElementFormat.Integer));
            elementList.Add(0x15000012, Tuple.Create("Serial debugger port address", BCDElementFormat.Integer));
            elementList.Add(0x15000013, Tuple.Create("Serial debugger port", BCDElementFormat.Integer));
            elementList.Add(0x15000014, Tuple.Create("Serial debugger baud rate", BCDElementFormat.Integer));
            elementList.Add(0x15000015, Tuple.Create("1394 debugger channel", BCDElementFormat.Integer));
            elementList.Add(0x12000016, Tuple.Create("USB debugger target name", BCDElementFormat.String));
            elementList.Add(0x16000017, Tuple.Create("Debugger ignore user mode exceptions", BCDElementFormat.Boolean));
            elementList.Add(0x15000018, Tuple.Create("Debugger start policy", BCDElementFormat.Integer));
            elementList.Add(0x12000019, Tuple.Create("Debugger bus parameters", BCDElementFormat.String));
            elementList.Add(0x1500001a, Tuple.Create("Debugger net host IP", BCDElementFormat.Integer));
            elementList.Add(0x1500001b, Tuple.Create("Debugger net port", BCDElementFormat.Integer));
            elementList.Add(0x1600001c, Tuple.Create("Debugger net DHCP", BCDElementFormat.Boolean));
            elementList.Add(0x1200001d, Tuple.Create("Debugger net key", BCDElementFormat.String));

            elementList.Add(0x16000020, Tuple.Create("EMS enabled", BCDElementFormat.Boolean));
            elementList.Add(0x15000022, Tuple.Create("EMS port", BCDElementFormat.Integer));
            elementList.Add(0x15000023, Tuple.Create("EMS baud rate", BCDElementFormat.Integer));
            elementList.Add(0x12000030, Tuple.Create("Load options string", BCDElementFormat.String));
            elementList.Add(0x16000031, Tuple.Create("Attempt non-BCD start", BCDElementFormat.Boolean));
            elementList.Add(0x16000040, Tuple.Create("Display advanced options", BCDElementFormat.Boolean));
            elementList.Add(0x16000041, Tuple.Create("Display options edit", BCDElementFormat.Boolean));

            elementList.Add(0x15000042, Tuple.Create("FVE keyring address", BCDElementFormat.Integer));
            elementList.Add(0x11000043, Tuple.Create("BSD log device", BCDElementFormat.Device));
            elementList.Add(0x12000044, Tuple.Create("BSD log path", BCDElementFormat.String));
            elementList.Add(0x16000045, Tuple.Create("Append to boot status data log", BCDElementFormat.Boolean));

            elementList.Add(0x16000046, Tuple.Create("Graphics node disabled", BCDElementFormat.Boolean));
            elementList.Add(0x15000047, Tuple.Create("Config access policy", BCDElementFormat.Integer));
            elementList.Add(0x16000048, Tuple.Create("Disable integrity checks", BCDElementFormat.Boolean));
            elementList.Add(0x16000049, Tuple.Create("Allow pre-release signatures", BCDElementFormat.Boolean));
            elementList.Add(0x1200004a, Tuple.Create("Font path", BCDElementFormat.String));
            elementList.Add(0x1500004b, Tuple.Create("SI policy", BCDElementFormat.Integer));
            elementList.Add(0x1500004c, Tuple.Create("FVE band id", BCDElementFormat.Integer));

            elementList.Add(0x16000050, Tuple.Create("Console extended input", BCDElementFormat.Boolean));
            elementList.Add(0x15000051, Tuple.Create("Initial console input", BCDElementFormat.Integer));
            elementList.Add(0x15000052, Tuple.Create("Graphics resolution", BCDElementFormat.Integer));
            elementList.Add(0x16000053, Tuple.Create("Restart on failure", BCDElementFormat.Boolean));
            elementList.Add(0x16000054, Tuple.Create("Graphics force highest mode", BCDElementFormat.Boolean));

            elementList.Add(0x16000060, Tuple.Create("Isolated execution context", BCDElementFormat.Boolean));

            elementList.Add(0x1600006c, Tuple.Create("Boot UX disable", BCDElementFormat.Boolean));

            elementList.Add(0x16000074, Tuple.Create("Boot shutdown disabled", BCDElementFormat.Boolean));

            // Gaps in the key sequence, such as between 0x1600006c and 0x16000074, are Datatypes
            // with no entry. The SortedList indexer throws KeyNotFoundException on a missing key,
            // so callers need TryGetValue or ContainsKey before indexing.
            elementList.Add(0x17000077, Tuple.Create("Allowed in memory settings", BCDElementFormat.IntegerList));

            elementList.Add(0x16000079, Tuple.Create("Force FIPS crypto", BCDElementFormat.Boolean));
        }

#pragma warning disable 1591

        /// <summary>
        /// Covers only part of PopulateElementList: 0x16000031, 0x11000043 and 0x17000077, among
        /// others, have a description but no name here, so turning a known Datatype back into a
        /// name can fail. No two names here share a Datatype.
        /// </summary>
        internal static void PopulateBCDName2Type(SortedList<string, UInt32> bcdname2type)
        {
            // Every value in this map is also a key in libraryElements, so a resolved name can
            // then be described. For example, "path" gives 0x12000002, which Elements lists as
            // "Application path" in String format.
            bcdname2type.Add("device", 0x11000001);
            bcdname2type.Add("path", 0x12000002);
            bcdname2type.Add("description", 0x12000004);
            bcdname2type.Add("locale", 0x12000005);
            bcdname2type.Add("inherit", 0x14000006);
            bcdname2type.Add("truncatememory", 0x15000007);
            bcdname2type.Add("recoverysequence", 0x14000008);
            bcdname2type.Add("recoveryenabled", 0x16000009);
            bcdname2type.Add("badmemorylist", 0x1700000a);
            bcdname2type.Add("badmemoryaccess", 0x1600000b);
            bcdname2type.Add("firstmegabytepolicy", 0x1500000c);
            bcdname2type.Add("relocatephysical", 0x1500000d);
            bcdname2type.Add("avoidlowmemory", 0x1500000e);
            bcdname2type.Add("traditionalksegmappings", 0x1600000f);
            bcdname2type.Add("bootdebug", 0x16000010);
            bcdname2type.Add("debugtype", 0x15000011);
            bcdname2type.Add("debugaddress", 0x15000012);
            bcdname2type.Add("debugport", 0x15000013);
            bcdname2type.Add("baudrate", 0x15000014);
            bcdname2type.Add("channel", 0x15000015);
            bcdname2type.Add("targetname", 0x12000016);
            bcdname2type.Add("noumex", 0x16000017);
            bcdname2type.Add("debugstart", 0x15000018);
            bcdname2type.Add("busparams", 0x12000019);
            bcdname2type.Add("hostip", 0x1500001a);
            bcdname2type.Add("port", 0x1500001b);
            bcdname2type.Add("dhcp", 0x1600001c);
            bcdname2type.Add("key", 0x1200001d);
            bcdname2type.Add("bootems", 0x16000020);
            bcdname2type.Add("emsport", 0x15000022);
            bcdname2type.Add("emsbaudrate", 0x15000023);
            bcdname2type.Add("loadoptions", 0x12000030);
            bcdname2type.Add("advancedoptions", 0x16000040);
            bcdname2type.Add("optionsedit", 0x16000041);
            bcdname2type.Add("keyringaddress", 0x15000042);
            bcdname2type.Add("graphicsmodedisabled", 0x16000046);
            bcdname2type.Add("configaccesspolicy", 0x15000047);
            bcdname2type.Add("nointegritychecks", 0x16000048);
            bcdname2type.Add("testsigning", 0x16000049);
            bcdname2type.Add("fontpath", 0x1200004a);
            bcdname2type.Add("integrityservices", 0x1500004b);
            bcdname2type.Add("extendedinput", 0x16000050);
            bcdname2type.Add("initialconsoleinput", 0x15000051);
            bcdname2type.Add("graphicsresolution", 0x15000052);
            bcdname2type.Add("highestmode", 0x16000054);
            bcdname2type.Add("bootuxdisabled", 0x1600006c);
            bcdname2type.Add("bootshutdowndisabled", 0x16000074);
        }

        /// <summary>
        /// Every Datatype used here is an Integer-format key in libraryElements. The value is
        /// stored as the decimal text of the integer, so matching is a string comparison, not a
        /// numeric one.
        /// </summary>
        internal static void PopulateSpecialDatatypeValues(List<Tuple<UInt32, string, string>> specialDatatypeValues)
        {
            // Example: element 0x1500000c with value "2" is shown as "UsePrivate". A value with no
            // tuple, such as "3", gets no name from this list.
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x1500000c, "0", "UseNone"));
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x1500000c, "1", "UseAll"));
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x1500000c, "2", "UsePrivate"));

            // Display names such as "1394" are text, not stored values; only the second item holds
            // the value.
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x15000011, "0", "Serial"));
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x15000011, "1", "1394"));
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x15000011, "2", "USB"));

            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x15000018, "0", "Active"));
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x15000018, "1", "AutoEnable"));
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x15000018, "2", "Disable"));

            // Names are not unique across Datatypes: "Default" names "0" under both 0x15000047 and
            // 0x1500004b, so mapping a name back to a value also needs the Datatype.
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x15000047, "0", "Default"));
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x15000047, "1", "DisallowMmConfig"));

            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x1500004b, "0", "Default"));
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x1500004b, "1", "Enable"));
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x1500004b, "2", "Disable"));

            // Only "0" and "1" are named for 0x15000052; any other stored value for this element
            // has no entry here.
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x15000052, "0", "1024x768"));
            specialDatatypeValues.Add(new Tuple<UInt32, string, string>(0x15000052, "1", "800x600"));
        }

#pragma warning restore 1591
    }
}
