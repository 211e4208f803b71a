using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// BCD boot manager elements class provides a wrapper for the boot manager element collection.
    /// </summary>
    public static class BCDBootManagerElements
    {
        #region Member variables

        /// <summary>
        /// Collection of elements supported by the boot manager application.
        /// </summary>
        private static SortedList<uint, Tuple<string, BCDElementFormat>> bootManagerElements;

        /// <summary>
        /// BCD name to datatype mapping for boot manager elements.
        /// </summary>
        private static SortedList<string, uint> bcdname2type;

        /// <summary>
        /// Set of special value mappings within a boot manager element datatype.
        /// </summary>
        private static List<Tuple<uint, string, string>> specialDatatypeValues;
        #endregion

        /// <summary>
        /// Static constructor for BCD boot manager elements.
        /// </summary>
        static BCDBootManagerElements()
        {
            // Library entries are added first and boot manager entries after them; SortedList.Add
            // throws on a duplicate key, so the two sets must not share a datatype.
            bootManagerElements = new SortedList<uint, Tuple<string, BCDElementFormat>>();
            BCDLibraryElements.PopulateElementList(bootManagerElements);
            PopulateElementList(bootManagerElements);

            // The names must be unique across library and boot manager tables, because Add throws
            // on duplicate keys.
            bcdname2type = new SortedList<string, uint>();
            BCDLibraryElements.PopulateBCDName2Type(bcdname2type);
            PopulateBCDName2Type(bcdname2type);

            // Library special values are added first; the boot manager adds none of its own.
            specialDatatypeValues = new List<Tuple<uint, string, string>>();
            BCDLibraryElements.PopulateSpecialDatatypeValues(specialDatatypeValues);
            PopulateSpecialDatatypeValues(specialDatatypeValues);
        }

        #region Accessor methods

        /// <summary>
        /// Gets the collection of elements supported by the boot manager application.
        /// </summary>
        /// <returns>Collection of elements supported by the boot manager application.</returns>
        public static SortedList<uint, Tuple<string, BCDElementFormat>> Elements
        {
            // The same mutable instance is returned to every caller, and the applications'
            // SupportedProperties depend on it.
            get { return (bootManagerElements); }
        }

        /// <summary>
        /// Gets the BCD name to datatype mapping for boot manager elements.
        /// </summary>
        /// <returns>BCD name to datatype mapping for boot manager elements.</returns>
        public static SortedList<string, uint> BCDName2Type
        {
            get { return (bcdname2type); }
        }

        /// <summary>
        /// Gets the set of special value mappings within a boot manager element datatype.
        /// </summary>
        /// <returns>Set of special value mappings within a boot manager element datatype.</returns>
        public static List<Tuple<uint, string, string>> SpecialDatatypeValues
        {
            get { return (specialDatatypeValues); }
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Populate the list of boot manager elements.
        /// </summary>
        /// <param name="elementList">Element list to be populated with boot manager elements.</param>
        internal static void PopulateElementList(SortedList<uint, Tuple<string, BCDElementFormat>> elementList)
        {
            // The high byte of each key matches its format across this table, for example 0x24 for
            // ObjectList, 0x23 for Object, 0x25 for Integer and 0x26 for Boolean.
            elementList.Add(0x24000001u, Tuple.Create("Display order", BCDElementFormat.ObjectList));
            elementList.Add(0x24000002u, Tuple.Create("Boot sequence", BCDElementFormat.ObjectList));
            elementList.Add(0x23000003u, Tuple.Create("Default object", BCDElementFormat.Object));

            elementList.Add(0x25000004u, Tuple.Create("Timeout", BCDElementFormat.Integer));
            elementList.Add(0x26000005u, Tuple.Create("Attempt resume", BCDElementFormat.Boolean));
            elementList.Add(0x23000006u, Tuple.Create("Resume application", BCDElementFormat.Object));
            elementList.Add(0x24000010u, Tuple.Create("Tools display order", BCDElementFormat.ObjectList));

            elementList.Add(0x26000020u, Tuple.Create("Display boot menu", BCDElementFormat.Boolean));
            elementList.Add(0x26000021u, Tuple.Create("No error display", BCDElementFormat.Boolean));

            elementList.Add(0x21000022u, Tuple.Create("BCD device", BCDElementFormat.Device));
            elementList.Add(0x22000023u, Tuple.Create("BCD file path", BCDElementFormat.String));

            // 0x26000028 has no name in the name-to-type table below, so it cannot be looked up by
            // name.
            elementList.Add(0x26000028u, Tuple.Create("Process custom actions first", BCDElementFormat.Boolean));
            elementList.Add(0x27000030u, Tuple.Create("Custom actions list", BCDElementFormat.IntegerList));

            elementList.Add(0x26000031u, Tuple.Create("Persist boot sequence", BCDElementFormat.Boolean));
        }

        /// <summary>
        /// Create the BCD name to datatype mapping for boot manager elements.
        /// </summary>
        /// <param name="bcdname2type">BCD name to datatype mapping for boot manager elements.</param>
        internal static void PopulateBCDName2Type(SortedList<string, uint> bcdname2type)
        {
            bcdname2type.Add("displayorder", 0x24000001);
            bcdname2type.Add("bootsequence", 0x24000002);
            bcdname2type.Add("default", 0x23000003);

            bcdname2type.Add("timeout", 0x25000004);
            // The name "resume" maps to the Boolean "Attempt resume" entry, while "resumeobject"
            // maps to the resume application object.
            bcdname2type.Add("resume", 0x26000005);
            bcdname2type.Add("resumeobject", 0x23000006);
            bcdname2type.Add("toolsdisplayorder", 0x24000010);

            bcdname2type.Add("displaybootmenu", 0x26000020);
            bcdname2type.Add("noerrordisplay", 0x26000021);

            bcdname2type.Add("bcddevice", 0x21000022);
            bcdname2type.Add("bcdfilepath", 0x22000023);

            bcdname2type.Add("customactions", 0x27000030);

            bcdname2type.Add("persistbootsequence", 0x26000031);
        }

        /// <summary>
        /// Create the set of special value mappings within a boot manager element datatype.
        /// </summary>
        /// <param name="specialDatatypeValues">Set of special value mappings within a boot manager element datatype.</param>
        internal static void PopulateSpecialDatatypeValues(List<Tuple<uint, string, string>> specialDatatypeValues)
        {
            // None
        }
        #endregion
    }
}
