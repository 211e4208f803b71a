using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// BCD memory diagnostics elements class provides a wrapper for the BCD memory diagnostics element collection.
    /// </summary>
    public static class BCDMemoryDiagnosticsElements
    {
        #region Member variables

        /// <summary>
        /// Collection of elements supported by the BCD memory diagnostics application.
        /// </summary>
        private static SortedList<uint, Tuple<string, BCDElementFormat>> memoryDiagnosticsElements;

        /// <summary>
        /// BCD name to datatype mapping for BCD memory diagnostics elements.
        /// </summary>
        private static SortedList<string, uint> bcdname2type;

        /// <summary>
        /// Set of special value mappings within a BCD memory diagnostics element datatype.
        /// </summary>
        private static List<Tuple<uint, string, string>> specialDatatypeValues;
        #endregion

        /// <summary>
        /// Static constructor for BCD memory diagnostics elements.
        /// </summary>
        static BCDMemoryDiagnosticsElements()
        {
            // The five memory diagnostics keys are added after the library entries; a key shared
            // by both sets would make SortedList.Add throw.
            memoryDiagnosticsElements = new SortedList<uint, Tuple<string, BCDElementFormat>>();
            BCDLibraryElements.PopulateElementList(memoryDiagnosticsElements);
            PopulateElementList(memoryDiagnosticsElements);

            // Names must not repeat across the library and memory diagnostics sets.
            bcdname2type = new SortedList<string, uint>();
            BCDLibraryElements.PopulateBCDName2Type(bcdname2type);
            PopulateBCDName2Type(bcdname2type);

            // Library special values come first and are followed by the memory diagnostics values.
            specialDatatypeValues = new List<Tuple<uint, string, string>>();
            BCDLibraryElements.PopulateSpecialDatatypeValues(specialDatatypeValues);
            PopulateSpecialDatatypeValues(specialDatatypeValues);
        }

        #region Accessor methods

        /// <summary>
        /// Gets the collection of elements supported by the memory diagnostics application.
        /// </summary>
        /// <returns>Collection of elements supported by the memory diagnostics application.</returns>
        public static SortedList<uint, Tuple<string, BCDElementFormat>> Elements
        {
            // The shared mutable table is returned; changes made through it affect every memory
            // diagnostics application.
            get { return (memoryDiagnosticsElements); }
        }

        /// <summary>
        /// Gets the BCD name to datatype mapping for memory diagnostics elements.
        /// </summary>
        /// <returns>BCD name to datatype mapping for memory diagnostics elements.</returns>
        public static SortedList<string, uint> BCDName2Type
        {
            get { return (bcdname2type); }
        }

        /// <summary>
        /// Gets the set of special value mappings within a memory diagnostics element datatype.
        /// </summary>
        /// <returns>Set of special value mappings within a memory diagnostics element datatype.</returns>
        public static List<Tuple<uint, string, string>> SpecialDatatypeValues
        {
            get { return (specialDatatypeValues); }
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Populate the list of BCD memory diagnostics elements.
        /// </summary>
        /// <param name="elementList">Element list to be populated with BCD memory diagnostics elements.</param>
        internal static void PopulateElementList(SortedList<uint, Tuple<string, BCDElementFormat>> elementList)
        {
            // Datatype 0x25000004 also means "Timeout" in the boot manager table; the keys are
            // unique only within each application's table.
            elementList.Add(0x25000001u, Tuple.Create("Pass count", BCDElementFormat.Integer));
            elementList.Add(0x25000002u, Tuple.Create("Test mix", BCDElementFormat.Integer));
            elementList.Add(0x25000003u, Tuple.Create("Failure count", BCDElementFormat.Integer));
            elementList.Add(0x25000004u, Tuple.Create("Test to fail", BCDElementFormat.Integer));
            elementList.Add(0x26000005u, Tuple.Create("Enable cache", BCDElementFormat.Boolean));
        }

        /// <summary>
        /// Create the BCD name to datatype mapping for memory diagnostics elements.
        /// </summary>
        /// <param name="bcdname2type">BCD name to datatype mapping for memory diagnostics elements.</param>
        internal static void PopulateBCDName2Type(SortedList<string, uint> bcdname2type)
        {
            bcdname2type.Add("passcount", 0x25000001);
            bcdname2type.Add("testmix", 0x25000002);
            bcdname2type.Add("failurecount", 0x25000003);
            bcdname2type.Add("testtofail", 0x25000004);
            // The name "cacheenable" differs from the display name "Enable cache".
            bcdname2type.Add("cacheenable", 0x26000005);
        }

        /// <summary>
        /// Create the set of special value mappings within a memory diagnostics element datatype.
        /// </summary>
        /// <param name="specialDatatypeValues">Set of special value mappings within a memory diagnostics element datatype.</param>
        internal static void PopulateSpecialDatatypeValues(List<Tuple<uint, string, string>> specialDatatypeValues)
        {
            // Each tuple is (datatype, stored value, display name); for example, Test mix value
            // "1" is shown as "Extended".
            specialDatatypeValues.Add(new Tuple<uint, string, string>(0x25000002, "0", "Basic"));
            specialDatatypeValues.Add(new Tuple<uint, string, string>(0x25000002, "1", "Extended"));
            // Test to fail values 0 to 4 map to the five names below.
            specialDatatypeValues.Add(new Tuple<uint, string, string>(0x25000004, "0", "Stride"));
            specialDatatypeValues.Add(new Tuple<uint, string, string>(0x25000004, "1", "Mats"));
            specialDatatypeValues.Add(new Tuple<uint, string, string>(0x25000004, "2", "InverseCoupling"));
            specialDatatypeValues.Add(new Tuple<uint, string, string>(0x25000004, "3", "RandomPattern"));
            specialDatatypeValues.Add(new Tuple<uint, string, string>(0x25000004, "4", "Checkerboard"));
        }
        #endregion
    }
}
