using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// This class provides the definition of all inherited elements for the BCD application.
    /// </summary>
    /// 
    public static class BCDInheritedElements
    {
        /// <summary>
        /// The inherited elements sorted by datatype.
        /// </summary>
        /// 
        public static SortedList<uint, Tuple<string, BCDElementFormat>> Elements { get { return inheritedElements; } }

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

        #region Private Members
        private static SortedList<uint, Tuple<string, BCDElementFormat>> inheritedElements;
        private static SortedList<string, uint> bcdname2type;
        private static List<Tuple<uint, string, string>> specialDatatypeValues;

        static BCDInheritedElements()
        {
            // The lookup tables are built once, when the type is first used. They combine the
            // library, OS loader and resume tables in that order; SortedList.Add throws if two
            // tables define the same key.
            inheritedElements = new SortedList<uint, Tuple<string, BCDElementFormat>>();
            BCDLibraryElements.PopulateElementList(inheritedElements);
            BCDOSLoaderElements.PopulateElementList(inheritedElements);
            BCDResumeElements.PopulateElementList(inheritedElements);

            bcdname2type = new SortedList<string, uint>();
            BCDLibraryElements.PopulateBCDName2Type(bcdname2type);
            BCDOSLoaderElements.PopulateBCDName2Type(bcdname2type);
            BCDResumeElements.PopulateBCDName2Type(bcdname2type);

            specialDatatypeValues = new List<Tuple<uint, string, string>>();
            BCDLibraryElements.PopulateSpecialDatatypeValues(specialDatatypeValues);
            BCDOSLoaderElements.PopulateSpecialDatatypeValues(specialDatatypeValues);
            BCDResumeElements.PopulateSpecialDatatypeValues(specialDatatypeValues);
        }
        #endregion
    }
}
