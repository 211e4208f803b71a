using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// This class provides the definition of all NtLoader application elements for the BCD application.
    /// </summary>
    /// 
    public static class BCDLegacyOSLoaderElements
    {
        #region Public Members
        /// <summary>
        /// The NtLoader elements sorted by datatype.
        /// </summary>
        /// 
        public static SortedList<uint, Tuple<string, BCDElementFormat>> Elements { get { return legacyOSLoaderElements; } }

        /// <summary>
        /// Maps the BCD element name to the BCD element datatype.
        /// </summary>
        /// 
        public static SortedList<string, uint> BCDName2Type { get { return bcdname2type; } }

        /// <summary>
        /// All the special datatype values.
        /// </summary>
        /// 
        public static List<Tuple<uint, string, string>> SpecialDatatypeValues { get { return specialDatatypeValues; } }
        #endregion

        #region Internal Members
        /// <summary>
        /// Populates the known NtLoader elements.
        /// </summary>
        /// 
        /// <param name="elementList">The NtLoader elements.</param>
        /// 
        internal static void PopulateElementList(SortedList<uint, Tuple<string, BCDElementFormat>> elementList)
        {
            // The NtLoader table extends the library table, so this key must not also appear in
            // the library table, or SortedList.Add throws during static initialisation.
            elementList.Add(0x22000001, new Tuple<string, BCDElementFormat>("BPB string", BCDElementFormat.String));
        }

        /// <summary>
        /// Maps the BCD element name to the BCD element datatype name.
        /// </summary>
        /// 
        /// <param name="bcdname2type">The mapping.</param>
        /// 
        internal static void PopulateBCDName2Type(SortedList<string, uint> bcdname2type)
        {
            // The name key must be unique across the library table and this one, for the same
            // reason.
            bcdname2type.Add("bpbstring", 0x22000001);
        }

        /// <summary>
        /// Populates special datatype values.
        /// </summary>
        /// 
        /// <param name="specialDatatypeValues">The special datatype values.</param>
        /// 
        internal static void PopulateSpecialDatatypeValues(List<Tuple<uint, string, string>> specialDatatypeValues)
        {
        }
        #endregion

        #region Private Members
        private static SortedList<uint, Tuple<string, BCDElementFormat>> legacyOSLoaderElements;
        private static SortedList<string, uint> bcdname2type;
        private static List<Tuple<uint, string, string>> specialDatatypeValues;

        static BCDLegacyOSLoaderElements()
        {
            // The library entries are added first and the NtLoader entries after them. A duplicate
            // key in either table makes the type initialiser throw.
            legacyOSLoaderElements = new SortedList<uint, Tuple<string, BCDElementFormat>>();
            BCDLibraryElements.PopulateElementList(legacyOSLoaderElements);
            PopulateElementList(legacyOSLoaderElements);

            bcdname2type = new SortedList<string, uint>();
            BCDLibraryElements.PopulateBCDName2Type(bcdname2type);
            PopulateBCDName2Type(bcdname2type);

            specialDatatypeValues = new List<Tuple<uint, string, string>>();
            BCDLibraryElements.PopulateSpecialDatatypeValues(specialDatatypeValues);
            PopulateSpecialDatatypeValues(specialDatatypeValues);
        }
        #endregion
    }
}
