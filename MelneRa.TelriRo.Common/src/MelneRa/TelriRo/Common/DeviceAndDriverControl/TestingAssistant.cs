/*
 * Builds, for each of three CPU architectures, a map from upper-cased hardware and compatible ids
 * to the .inf files that list them. It writes those maps as XML, checks them against files written
 * earlier, and answers which .inf files fit a device.
 * CreateDeviceDriverDictionariesUsingDriverStoreContents scans a directory tree of .inf files
 * through the SafeNativeMethods wrappers, reads the Manufacturer section, follows each decorated
 * model section it names, and files every id under the architecture of that decoration. The three
 * instance maps it fills are the shared state: FindInstallerFilesForADevice reads them and
 * FillDictionariesUsingPersistedDriverDataAndVerifyEquality compares them with the persisted
 * files, so both need a prior scan on the same instance. StringListEquatable holds the path lists
 * and gives them the order-sensitive equality that TestingAssistant.DictionaryEqual relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Collections;
using System.IO;
using System.Xml;

using MelneRa.TelriRo.Common.DeviceAndDriverControl;

namespace MelneRa.TelriRo.Common.DeviceAndDriverControl
{
    /// <summary>
    /// Holds the extension method used to compare a freshly built id map with one read back from
    /// disk.
    /// </summary>
    public static class TestingAssistant
    {
        /// <summary>
        /// Two dictionaries count as equal when they hold the same key set and each key's values
        /// compare equal through the value type's Equals(object). For StringListEquatable values,
        /// that means the same paths in the same order.
        /// </summary>
        public static bool DictionaryEqual<TKey, TValue>(this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second)
        {
            // The same reference, including both being null, counts as equal before any element is
            // looked at.
            if (first == second) return true;
            if ((first == null) || (second == null)) return false;
            // With equal counts, finding every key of the first in the second proves the key sets
            // are identical, since a dictionary cannot hold a key twice, so the reverse direction
            // needs no check.
            if (first.Count != second.Count) return false;

            TValue value;
            // Returns false at the first key that is missing from the second dictionary or whose
            // value differs.
            foreach (var kvp in first)
            {
                // check key exists
                if (!second.TryGetValue(kvp.Key, out value)) return false;

                // check values are the same
                if (!kvp.Value.Equals(value)) return false;
            }

            // Reached only when every key of the first was found in the second with an equal
            // value.
            return true;
        }
    } 

    /// <summary>
    /// Wraps a list of .inf file paths so that two lists compare by content, position by position,
    /// when the id maps are checked for equality.
    /// </summary>
    public class StringListEquatable  : IEquatable<List<string>>
    {
        /// <summary>
        /// The public get and set let DataContractSerializer write and restore the list. This is
        /// also the list FindInstallerFilesForADevice copies paths out of.
        /// </summary>
        public List<string> internalRep { get; set; }

        /// <summary>
        /// Starts with an empty list so Add can be called at once.
        /// </summary>
        public StringListEquatable()
        {
            internalRep = new List<string>();
        }

        /// <summary>
        /// Appends without checking for duplicates; the scan avoids repeats for one file by
        /// collecting that file's ids in a set first.
        /// </summary>
        public void Add(string newValueToAdd)
        {
            internalRep.Add(newValueToAdd);
        }

        /// <summary>
        /// The argument is cast to StringListEquatable, so a null argument reaches the typed
        /// overload and yields false, while an object of another type makes the cast throw
        /// InvalidCastException. DictionaryEqual reaches this overload through TValue.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals((StringListEquatable)obj);
        }

        /// <summary>
        /// Equal means both lists have the same count and the same strings at each position,
        /// compared with default string equality. A different order of the same paths therefore
        /// makes two entries unequal.
        /// </summary>
        public bool Equals(StringListEquatable other)
        {
            if (object.ReferenceEquals(other, null))
                return false;

            // An instance equals itself without walking the list.
            if (object.ReferenceEquals(this, other))
                return true;

            return internalRep.SequenceEqual(other.internalRep);
        }

        /// <summary>
        /// Hashes by reference, as object does; in this file the instances serve only as dictionary
        /// values, whose hashes are never taken.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Every call throws a SetupException with a zero code; nothing in this file calls it.
        /// </summary>
        public int GetHashCode(StringListEquatable stringList)
        {
            var exception = new SetupException("bogus call to GetHashCode - bug!!!!", null, 0);
            throw exception;
        }

        /// <summary>
        /// Satisfies IEquatable&lt;List&lt;string&gt;&gt;, but every call throws a SetupException.
        /// Comparisons in this file go through Equals(object) and Equals(StringListEquatable)
        /// instead.
        /// </summary>
        public bool Equals(List<string> stringList)
        {
            var exception = new SetupException("bogus call to Equals - bug!!!!", null, 0);
            throw exception;
        }
    }

    /// <summary>
    /// Keeps three architecture-specific maps from an upper-cased hardware or compatible id to the
    /// full paths of the .inf files that declare it. It fills them from a driver store, persists
    /// them as XML, and answers lookups for a device.
    /// </summary>
    [DataContract()]
    public class DriverCacheManager
    {
        /// <summary>
        /// Selects which of the three maps FindInstallerFilesForADevice searches. Any other numeric
        /// value cast to this enum reaches that method's default branch and throws.
        /// </summary>
        public enum CPUId
        {
            x86, amd64, ia64
        };

        /// <summary>
        /// File names shared by the writer and the verifier. Both combine them with a caller-given
        /// directory, so the same directory must be passed to both.
        /// </summary>
        public const string filenameOfx86DriverDictionary = "x86DriverCacheDictionary.xml";
        public const string filenameOfamd64DriverDictionary = "amd64DriverCacheDictionary.xml";
        public const string filenameOfia64DriverDictionary = "ia64DriverCacheDictionary.xml";

        /// <summary>
        /// Only the x86 map carries [DataMember]; the writer and the verifier serialize the three
        /// maps directly as dictionaries, not through this class.
        /// </summary>
        [DataMember()]
        private Dictionary<string, StringListEquatable> x86HardwareAndCompatibleIds = new Dictionary<string, StringListEquatable>();
        /// <summary>
        /// Filled by the scan from sections decorated NTamd64; FindInstallerFilesForADevice reads
        /// it for CPUId.amd64.
        /// </summary>
        private Dictionary<string, StringListEquatable> amd64HardwareAndCompatibleIds = new Dictionary<string, StringListEquatable>();
        /// <summary>
        /// Same role as the amd64 map, for sections decorated NTia64 and lookups with CPUId.ia64.
        /// </summary>
        private Dictionary<string, StringListEquatable> ia64HardwareAndCompatibleIds = new Dictionary<string, StringListEquatable>();

        /// <summary>
        /// Starts with three empty maps, so a scan must run before lookups return anything.
        /// </summary>
        public DriverCacheManager()
        {

        }

        /// <summary>
        /// Scans the .inf files of the driver store and associates the hardware ids and compatible ids they declare
        /// with those .inf files, separately for each cpu architecture (x86, amd64 and ia64).
        /// </summary>
        /// <param name="directoryForStoringDictionaries">Directory the dictionary files are written to.</param>
        /// <param name="pathToDriverStore">
        /// Directory searched (including subdirectories) for .inf files. 
        /// When empty, %WINDIR%\System32\DriverStore\FileRepository is used.</param>
        /// <remarks>
        /// The dictionaries are serialized and written to a file per cpu architecture. The files can then be used to
        /// re-associate device descriptions with potential driver install (.inf) files.
        /// </remarks>
        public void CreateDeviceDriverDictionariesUsingDriverStoreContents(string directoryForStoringDictionaries,
 string pathToDriverStore = "")
        {

            // Walks every .inf file under the driver store, collects each file's ids per
            // architecture into local sets, merges them into the instance maps, and then
            // serializes the three maps to files in directoryForStoringDictionaries. An error
            // opening a file or reading one of its lines throws and ends the scan before any
            // dictionary file is written. The maps are not cleared first, so a second call on the
            // same instance appends each file path again under its ids.
            int hr = 0;

            // Only the exact empty string selects the default folder.
            if (pathToDriverStore == "")
            {
                var windowsSystemDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.System);
                // The repository is taken relative to the system folder; for example, a system
                // folder of C:\Windows\System32 gives
                // C:\Windows\System32\DriverStore\FileRepository.
                pathToDriverStore = Path.Combine(windowsSystemDirectory, @"DriverStore\FileRepository");
            }

            DirectoryInfo driverStorePathDir = new DirectoryInfo(pathToDriverStore);
            // Searches the whole subtree, so each package folder of the repository contributes its
            // .inf files; the list is fetched once, before any file is opened.
            FileInfo[] files = driverStorePathDir.GetFiles("*.inf", SearchOption.AllDirectories);

            System.Console.WriteLine("\r\n\r\n****--> files.count: " + files.Count<FileInfo>() + "\r\n\r\n");

            foreach (var file in files)
            {
                uint errline = 0U;
                var infHandle = SafeNativeMethods.SetupOpenInfFile(file.FullName, null, 3, out errline);
                // A file that cannot be opened throws with the Win32 error and the reported line
                // in errline, which stops the whole scan.
                if (infHandle == SafeNativeMethods.INVALID_HANDLE)
                {
                    // Read at once, before another call can overwrite the thread's last error.
                    hr = Marshal.GetLastWin32Error();
                    var bogusException = "Error opening .INF file '" + file.FullName + "',\r\n  bad line = " + errline.ToString();
                    var windowsErrorException = new SetupException(bogusException, null, hr);
                    throw windowsErrorException;
                }

                SafeNativeMethods.INFCONTEXT context = new SafeNativeMethods.INFCONTEXT();

                // This builder names the section to read. It starts as the Manufacturer section
                // and is rewritten for each model section below.
                var applicableSubKeyStrings = new StringBuilder("Manufacturer");
                // Passed as the key argument to the line-reading calls and left empty throughout.
                var listOfCoInstaller = new StringBuilder("");

                // Pre-filled 1024-character string handed by ref to GetFirstLineInInfSection;
                // after a successful call its content is treated as the text of the section's
                // first line.
                String returnValueForFinding = new string('z', 1024);
                // hr is tested with the HRESULT helpers, so a negative value counts as failure,
                // and the whole file is then only reported as not processed.
                hr = SafeNativeMethods.GetFirstLineInInfSection(infHandle, ref applicableSubKeyStrings, ref listOfCoInstaller, out context, ref returnValueForFinding);


                // Per-file sets of ids, one per architecture, keyed by upper-cased id with a
                // placeholder value. They hold each id once per file, so the merge below adds a
                // file path at most once under any id.
                Dictionary<string, string> hardwareIdsFoundPer = new Dictionary<string, string>();
                Dictionary<string, string> hardwareIdsFoundAMD64 = new Dictionary<string, string>();
                Dictionary<string, string> hardwareIdsFoundIA64 = new Dictionary<string, string>();

                 // Collects the text of every line of the Manufacturer section, the first line
                 // included.
                 var sectionsToLookIn = new List<string>();

                // Manufacturer strings, e.g.
                // [Manufacturer]
                // Acer=Acer.NTx86,NT/WLK
                // Acer AMD64=Acer.NTamd64,NT
                // Acer IA64=Acer.NTia64,NT
                // SM501 DisplayCodecPDK=UpdDisp.NTx86.6.1,NTx86.5.1,NT/WLK,NTx86.5, NT
                // Toshiba=A35_MAXIMILIAN,NTx86.5.1, NT, NT/WLK
                
                if (Microsoft.VisualStudio.ErrorHandler.Succeeded(hr))
                {
                    sectionsToLookIn.Add(returnValueForFinding); // return value has the original 'section' that will be looked inside to determine the hardware and compatible ids.

                    // Trace for C:\a\b\x.inf: the last backslash is at index 6, the search in the
                    // first five characters finds index 4, and the console shows ...\b\x.inf.
                    var lastIndexOfBackslash = file.FullName.LastIndexOf('\\');
                    var lastIndexOfParentDir = file.FullName.Substring(0, lastIndexOfBackslash - 1).LastIndexOf("\\");

                    System.Console.WriteLine("\r\n\r\n\tProcessed file: ..." + file.FullName.Substring(lastIndexOfParentDir));

                    var contextNext = new SafeNativeMethods.INFCONTEXT();

                    var hasMoreLines = 0;


                    // Each nonzero return gives the next line in contextNext. Copying it back into
                    // context at the end of the body advances the walk.
                    while ((hasMoreLines = SafeNativeMethods.SetupFindNextLine(ref context, ref contextNext)) != 0)
                    {
                        // A new 1024-character buffer for each line; its capacity is the size
                        // passed to SetupGetLineText.
                        var textOutputBuffer = new StringBuilder(1024);
                        var requiredSize2 = 0U;

                        int result1 = SafeNativeMethods.SetupGetLineText(ref contextNext, infHandle,
                                                        applicableSubKeyStrings.ToString(), listOfCoInstaller.ToString(),
                                                            textOutputBuffer, textOutputBuffer.Capacity, out requiredSize2);

                        // A zero result closes the handle before throwing, so the open .inf is
                        // released even though the scan stops.
                        if (result1 == 0)
                        {
                            var errorCode = Marshal.GetLastWin32Error();
                            var potentialException = new SetupException("Failed to get a line in this .INF: " + file.FullName, null, errorCode);
                            SafeNativeMethods.SetupCloseInfFile(infHandle);
                            throw potentialException;
                        }

                        // Lines are only gathered here and parsed after the walk, because context
                        // and the section-name builder are reused for the model sections below.
                        sectionsToLookIn.Add(textOutputBuffer.ToString());

                        context = contextNext;
                    }

                    // Each gathered line names a base section and optional decorations. The base
                    // section and each decorated variant are read in turn, and their ids are filed
                    // by architecture.
                    foreach (var sectionStringToLookAt in sectionsToLookIn)
                    {
                        // we broke up the main section into it's subsections. Look at them each in turn.
                        // but first we check to see if it's a manufacturer string, or a hardware/ compatible ids string
                        // i.e. the curly braces are differnet.

                        var manufacturerStrings = sectionStringToLookAt.Split(new[] {' ', ','});

                        // Emptied so the first token can be appended to a blank name.
                        applicableSubKeyStrings.Clear();

                        // The first token is the base section name; every other token is treated
                        // as a decoration appended to it after a dot.
                        var firstInArray = manufacturerStrings[0];
                        // Starts empty for each gathered line, so ids read from the undecorated
                        // base section match no architecture and are dropped.
                        var mostRecentCPUSpecificationForManufacturerString = String.Empty;

                        Console.WriteLine("\t\tsection: " + sectionStringToLookAt);

                        // Trace for the line "Acer,NTamd64, NT": the tokens are Acer, NTamd64, an
                        // empty token and NT. The sections Acer, Acer.NTamd64, "Acer." and Acer.NT
                        // are read. Only ids from Acer.NTamd64 are kept, under amd64, because a
                        // decoration must start with NTx86, NTamd64 or NTia64, ignoring case; a
                        // decoration such as NTx86.6.1 still counts as x86.
                        foreach (var manufactureTag in manufacturerStrings)
                        {
                            // Compared by value, so a later token equal to the first is also
                            // treated as the base section.
                            if (manufactureTag == firstInArray)
                            {
                                applicableSubKeyStrings.Append(firstInArray);
                            }
                            else
                            {
                                // Rebuilt from scratch for each decoration, giving
                                // base.decoration, and the decoration becomes the architecture
                                // used for filing.
                                applicableSubKeyStrings.Clear();
                                applicableSubKeyStrings.Append(firstInArray);
                                applicableSubKeyStrings.Append(".");
                                applicableSubKeyStrings.Append(manufactureTag);
                                mostRecentCPUSpecificationForManufacturerString = manufactureTag;
                            }

                            // copy compatible id and hardware id sections - limited by cpu architecture. .NTx86, .NTamd64, .NTia64 (actually we do x86, amd64, and ia64) 

                            hr = SafeNativeMethods.GetFirstLineInInfSection(infHandle, ref applicableSubKeyStrings, ref listOfCoInstaller, out context, ref returnValueForFinding);
                            // When the section cannot be read, the decoration is skipped and the
                            // next token is tried.
                            if (!Microsoft.VisualStudio.ErrorHandler.Failed(hr))
                            {

                                // Splitting on '=', space and comma breaks a line into its key and
                                // its values; for example, "A=B, C" gives A, B, an empty token and
                                // C.
                                var charsToSplitHardwareOrComIdsLine = new[] { '=', ' ', ',' };
                                var theHardwareOrCompatibleIds = returnValueForFinding.ToString().Split(charsToSplitHardwareOrComIdsLine);
                                // if we're here, we could have both hardware and compatible ids on the same line - that's kindof cool.
                                var hardwareOrCompatibleIdValue = string.Empty;

                                theHardwareOrCompatibleIds = returnValueForFinding.ToString().Split(charsToSplitHardwareOrComIdsLine); // split[0] has the hardware id section name e.g. PCI\VEN_8086&DEV_0116&CC_0300=Section025, Section026, Section027 

                                // track the CPU dependency for each hardware id
                                var firstInIDArray = false;
                                // The first token is skipped and empty tokens are dropped, so from
                                // "A=B, C" only B and C are stored, upper-cased, in the set for
                                // the current decoration's architecture.
                                foreach (var idValue in theHardwareOrCompatibleIds) // parse out the = which are left in.
                                {
                                    if (!firstInIDArray)
                                    {
                                        firstInIDArray = true;
                                    }
                                    else
                                    {
                                        if (idValue.Length > 0)
                                        {
                                            // The decoration prefix picks the set. The TryGetValue
                                            // check before Add keeps a repeated id from throwing
                                            // ArgumentException on a duplicate key.
                                            if (mostRecentCPUSpecificationForManufacturerString.StartsWith("NTx86", StringComparison.OrdinalIgnoreCase))
                                            {
                                                var valueToStore = idValue.ToUpper();
                                                if (!hardwareIdsFoundPer.TryGetValue(valueToStore, out hardwareOrCompatibleIdValue))
                                                {
                                                    hardwareIdsFoundPer.Add(valueToStore, "don't care");
                                                }
                                            }
                                            else if (mostRecentCPUSpecificationForManufacturerString.StartsWith("NTamd64", StringComparison.OrdinalIgnoreCase))
                                            {
                                                var valueToStore = idValue.ToUpper();
                                                if (!hardwareIdsFoundAMD64.TryGetValue(valueToStore, out hardwareOrCompatibleIdValue))
                                                {
                                                    hardwareIdsFoundAMD64.Add(valueToStore, "don't care");
                                                }
                                            }
                                            else if (mostRecentCPUSpecificationForManufacturerString.StartsWith("NTia64", StringComparison.OrdinalIgnoreCase))
                                            {
                                                var valueToStore = idValue.ToUpper();
                                                if (!hardwareIdsFoundIA64.TryGetValue(valueToStore, out hardwareOrCompatibleIdValue))
                                                {
                                                    hardwareIdsFoundIA64.Add(valueToStore, "don't care");
                                                }
                                            }
                                        }
                                    }
                                }


                                // Fresh context for walking the rest of the model section from the
                                // first line found above.
                                contextNext = new SafeNativeMethods.INFCONTEXT();

                                while ((hasMoreLines = SafeNativeMethods.SetupFindNextLine(ref context, ref contextNext)) != 0)
                                {
                                    // The remaining lines of the model section are read with a
                                    // larger, 4096-character buffer and parsed the same way as its
                                    // first line.
                                    var textOutputBuffer = new StringBuilder(4096);
                                    var requiredSize2 = 0U;

                                    int result1 = SafeNativeMethods.SetupGetLineText(ref contextNext, infHandle,
                                                                    applicableSubKeyStrings.ToString(), listOfCoInstaller.ToString(),
                                                                        textOutputBuffer, textOutputBuffer.Capacity, out requiredSize2);

                                    // As for the Manufacturer lines, the handle is closed before
                                    // the exception leaves.
                                    if (result1 == 0)
                                    {
                                        var errorCode = Marshal.GetLastWin32Error();
                                        var potentialException = new SetupException("Failed to get a line in this .INF: " + file.FullName, null, errorCode);
                                        SafeNativeMethods.SetupCloseInfFile(infHandle);
                                        throw potentialException;
                                    }

                                    

                                    theHardwareOrCompatibleIds = textOutputBuffer.ToString().Split(charsToSplitHardwareOrComIdsLine);

                                    // Reset so the first token of each line is skipped again.
                                    firstInIDArray = false;
                                    foreach (var idValue in theHardwareOrCompatibleIds) // parse out the = which are left in.
                                    {
                                        if (!firstInIDArray)
                                        {
                                            firstInIDArray = true;
                                        }
                                        else
                                        {
                                            if (idValue.Length > 0)
                                            {
                                                if (mostRecentCPUSpecificationForManufacturerString.StartsWith("NTx86", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    var valueToStore = idValue.ToUpper();
                                                    if (!hardwareIdsFoundPer.TryGetValue(valueToStore, out hardwareOrCompatibleIdValue))
                                                    {
                                                        hardwareIdsFoundPer.Add(valueToStore, "don't care");
                                                    }
                                                }
                                                else if (mostRecentCPUSpecificationForManufacturerString.StartsWith("NTamd64", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    var valueToStore = idValue.ToUpper();
                                                    if (!hardwareIdsFoundAMD64.TryGetValue(valueToStore, out hardwareOrCompatibleIdValue))
                                                    {
                                                        hardwareIdsFoundAMD64.Add(valueToStore, "don't care");
                                                    }
                                                }
                                                else if (mostRecentCPUSpecificationForManufacturerString.StartsWith("NTia64", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    var valueToStore = idValue.ToUpper();
                                                    if (!hardwareIdsFoundIA64.TryGetValue(valueToStore, out hardwareOrCompatibleIdValue))
                                                    {
                                                        hardwareIdsFoundIA64.Add(valueToStore, "don't care");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                   
                                    // Advances to the line just read; without this the loop would
                                    // keep finding the same next line.
                                    context = contextNext;
                                }


                            }
                        }
                        // Restores the base name after the last decoration; the next gathered line
                        // clears it again.
                        applicableSubKeyStrings.Clear();
                        applicableSubKeyStrings.Append(firstInArray);
                    }

                }
                else
                {
                    // A failed Manufacturer read leaves the per-file sets empty, so this file adds
                    // nothing to the maps.
                    System.Console.WriteLine("\r\n!!!!failed to process:\r\n\t" + file.FullName + "\r\n");
                }
                // Reached on both branches, so each opened handle is closed before the next file.
                SafeNativeMethods.SetupCloseInfFile(infHandle);

                // Merges the file's ids: each id gets a path list created on first sight, and this
                // file's full path is appended to it.
                foreach (var hid in hardwareIdsFoundPer.Keys)
                {
                    if (hid.Length != 0)
                    {
                        // Keeps the map keys in the upper-case form that the lookups use.
                        var key = hid.ToUpper();
                        StringListEquatable valueList;
                        if (!x86HardwareAndCompatibleIds.TryGetValue(key, out valueList))
                        {
                            valueList = new StringListEquatable();
                            x86HardwareAndCompatibleIds.Add(key, valueList);
                        }
                        valueList.Add(file.FullName);
                    }
                }
                // Same merge for ids found under NTamd64 decorations.
                foreach (var hid in hardwareIdsFoundAMD64.Keys)
                {
                    if (hid.Length != 0)
                    {
                        var key = hid.ToUpper();
                        StringListEquatable valueList;
                        if (!amd64HardwareAndCompatibleIds.TryGetValue(key, out valueList))
                        {
                            valueList = new StringListEquatable();
                            amd64HardwareAndCompatibleIds.Add(key, valueList);
                        }
                        valueList.Add(file.FullName);
                    }
                }
                // Same merge for ids found under NTia64 decorations.
                foreach (var hid in hardwareIdsFoundIA64.Keys)
                {
                    if (hid.Length != 0)
                    {
                        var key = hid.ToUpper();
                        StringListEquatable valueList;
                        if (!ia64HardwareAndCompatibleIds.TryGetValue(key, out valueList))
                        {
                            valueList = new StringListEquatable();
                            ia64HardwareAndCompatibleIds.Add(key, valueList);
                        }
                        valueList.Add(file.FullName);
                    }
                }
            }

            {

                // Each map is serialized to XML in memory, read back as text and written to its
                // own file: x86 first, then amd64, then ia64. StreamWriter replaces any existing
                // file of that name, and an empty map still produces a file.
                MemoryStream mem = new MemoryStream();
                {
                    // One serializer serves all three maps, since they share one type.
                    DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<string, StringListEquatable>));
                    ser.WriteObject(mem, x86HardwareAndCompatibleIds);
                    // Rewinds the stream so the reader starts at the beginning of the XML just
                    // written.
                    mem.Seek(0, SeekOrigin.Begin);
                    {
                        var x86DictionaryString = new StreamReader(mem).ReadToEnd();
                        {
                            var thePath = Path.Combine(directoryForStoringDictionaries, filenameOfx86DriverDictionary);

                            {
                                StreamWriter writeFile = new StreamWriter(thePath);
                                writeFile.Write(x86DictionaryString);
                                writeFile.Close();

                                // A new stream for each map; x86DictionaryString is reused to
                                // carry the amd64 and ia64 text.
                                mem = new MemoryStream();
                                ser.WriteObject(mem, amd64HardwareAndCompatibleIds);
                                mem.Seek(0, SeekOrigin.Begin);
                                x86DictionaryString = new StreamReader(mem).ReadToEnd();
                                {
                                    var amd64FilePath = Path.Combine(directoryForStoringDictionaries, filenameOfamd64DriverDictionary);
                                    writeFile = new StreamWriter(amd64FilePath);
                                    writeFile.Write(x86DictionaryString);
                                    writeFile.Close();

                                    mem = new MemoryStream();
                                    ser.WriteObject(mem, ia64HardwareAndCompatibleIds);
                                    mem.Seek(0, SeekOrigin.Begin);
                                    x86DictionaryString = new StreamReader(mem).ReadToEnd();
                                    {
                                        var ia64FilePath = Path.Combine(directoryForStoringDictionaries, filenameOfia64DriverDictionary);
                                        writeFile = new StreamWriter(ia64FilePath);
                                        writeFile.Write(x86DictionaryString);
                                        writeFile.Close();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the .inf paths filed under the given ids in the map for theCPUIdToUse.
        /// Hardware-id matches come first, in input order and with repeats if several ids name the
        /// same file, followed by compatible-id matches not yet in the list. Ids are upper-cased
        /// before lookup, so case does not matter. Both lists must be non-null, and the maps must
        /// have been filled by a scan on this instance.
        /// </summary>
        public List<string> FindInstallerFilesForADevice( List<string>hardwareIds, List<string>compatibleIds, CPUId theCPUIdToUse)
        {
            List<string> hardwareAndCompatibleListMatchedToInstallerFileName = new List<string>();

            // Example: if hardware id PCI\VEN_1 is filed under p1 and compatible id PCI\CC_03
            // under p1 and p2, the result is p1, p2.
            foreach (string hardwareId in hardwareIds)
            {
                StringListEquatable outAnswerList;
                var hardwareIdUpper = hardwareId.ToUpper();

                // The architecture switch sits inside the loop, so each id is looked up only in
                // the selected map.
                switch (theCPUIdToUse)
                {
                    case CPUId.amd64:
                        if (this.amd64HardwareAndCompatibleIds.TryGetValue(hardwareIdUpper, out outAnswerList))
                        {
                            var justALIst = outAnswerList.internalRep;
                            foreach (var path in justALIst)
                            {
                                hardwareAndCompatibleListMatchedToInstallerFileName.Add(path);
                            }
                        }
                        break;
                    case CPUId.x86:
                        if (this.x86HardwareAndCompatibleIds.TryGetValue(hardwareIdUpper, out outAnswerList))
                        {
                            var justALIst = outAnswerList.internalRep;
                            foreach (var path in justALIst)
                            {
                                hardwareAndCompatibleListMatchedToInstallerFileName.Add(path);
                            }
                        }
                        break;
                    case CPUId.ia64:
                        if (this.ia64HardwareAndCompatibleIds.TryGetValue(hardwareIdUpper, out outAnswerList))
                        {
                            var justALIst = outAnswerList.internalRep;
                            foreach (var path in justALIst)
                            {
                                hardwareAndCompatibleListMatchedToInstallerFileName.Add(path);
                            }
                        }
                        break;
                    // Reached only for a CPUId value outside x86, amd64 and ia64, and it throws.
                    default:
                        var exception = new SetupException("Invalid OS designation - definitely a bug to fix!", null, 0);
                        throw exception;
                }
            }

            // Compatible-id matches are appended after all hardware-id matches, and only when the
            // path is not in the list yet.
            foreach (string compatibleId in compatibleIds)
            {
                StringListEquatable outAnswerList;
                var compatibleIdUpper = compatibleId.ToUpper();

                switch (theCPUIdToUse)
                {
                    case CPUId.amd64:
                        if (this.amd64HardwareAndCompatibleIds.TryGetValue(compatibleIdUpper, out outAnswerList))
                        {
                            var justALIst = outAnswerList.internalRep;
                            foreach (var path in justALIst)
                            {
                                // A linear scan of the result so far, using ordinal string
                                // equality; this pass adds each path at most once.
                                var missingPath = true;
                                foreach (var alreadyAddedPath in hardwareAndCompatibleListMatchedToInstallerFileName)
                                {
                                    if (path == alreadyAddedPath)
                                    {
                                        missingPath = false;
                                    }
                                }
                                if (missingPath)
                                {
                                    hardwareAndCompatibleListMatchedToInstallerFileName.Add(path);
                                }
                            }
                        }

                        break;
                    case CPUId.x86:
                        if (this.x86HardwareAndCompatibleIds.TryGetValue(compatibleIdUpper, out outAnswerList))
                        {
                            var justALIst = outAnswerList.internalRep;
                            foreach (var path in justALIst)
                            {
                                var missingPath = true;
                                foreach (var alreadyAddedPath in hardwareAndCompatibleListMatchedToInstallerFileName)
                                {
                                    if (path == alreadyAddedPath)
                                    {
                                        missingPath = false;
                                    }
                                }
                                if (missingPath)
                                {
                                    hardwareAndCompatibleListMatchedToInstallerFileName.Add(path);
                                }
                            }
                        }
                        break;
                    case CPUId.ia64:
                        if (this.ia64HardwareAndCompatibleIds.TryGetValue(compatibleIdUpper, out outAnswerList))
                        {
                            var justALIst = outAnswerList.internalRep;
                            foreach (var path in justALIst)
                            {
                                var missingPath = true;
                                foreach (var alreadyAddedPath in hardwareAndCompatibleListMatchedToInstallerFileName)
                                {
                                    if (path == alreadyAddedPath)
                                    {
                                        missingPath = false;
                                    }
                                }
                                if (missingPath)
                                {
                                    hardwareAndCompatibleListMatchedToInstallerFileName.Add(path);
                                }
                            }
                        }
                        break;
                    default:
                        var exception = new SetupException("Invalid OS designation - definitely a bug to fix!", null, 0);
                        throw exception;
                }
            }

            // The list is new for each call; an empty list means none of the ids was found.
            return hardwareAndCompatibleListMatchedToInstallerFileName;
        }


        /// <summary>
        /// Reads the three persisted files from pathToPersistedData and checks each against the
        /// matching map of this instance, in x86, amd64, ia64 order, stopping at the first
        /// mismatch. The files are only compared: the locals declared below shadow the fields, and
        /// the fields are left unchanged. A missing file, unreadable XML or a mismatch all surface
        /// as one SetupException whose inner exception holds the cause.
        /// </summary>
        public void FillDictionariesUsingPersistedDriverDataAndVerifyEquality(string pathToPersistedData)
        {
            try {
                // These locals share the field names; the comparisons below reach the fields
                // through this.
                Dictionary<string, StringListEquatable> x86HardwareAndCompatibleIds = new Dictionary<string, StringListEquatable>();
                Dictionary<string, StringListEquatable> ia64HardwareAndCompatibleIds = new Dictionary<string, StringListEquatable>();
                Dictionary<string, StringListEquatable> amd64HardwareAndCompatibleIds = new Dictionary<string, StringListEquatable>();

                XmlDictionaryReader r = null;
                var mem2 = new MemoryStream();

                // Same dictionary type the scan serialized with, so the XML read back maps to it.
                System.Runtime.Serialization.DataContractSerializer ser = new System.Runtime.Serialization.DataContractSerializer(typeof(Dictionary<string, StringListEquatable>));

                var filePath = Path.Combine(pathToPersistedData, filenameOfx86DriverDictionary);
                // FileMode.Open requires the file to exist; the using block closes it after one
                // read.
                using (FileStream filestream = new FileStream(filePath, FileMode.Open))
                {
                    r = XmlDictionaryReader.CreateTextReader(filestream, new XmlDictionaryReaderQuotas());
                    x86HardwareAndCompatibleIds = (Dictionary<string, StringListEquatable>)ser.ReadObject(r);
                }

                // Equality means the same ids and, for each id, the same paths in the same order.
                if (!this.x86HardwareAndCompatibleIds.DictionaryEqual<string, StringListEquatable>(x86HardwareAndCompatibleIds))
                {
                    // Caught by the handler below and kept as the inner exception of the one that
                    // leaves the method.
                    var exception = new SetupException("x86 not equal!", null, 0);
                    throw exception;
                }


                var filePath3 = Path.Combine(pathToPersistedData, filenameOfamd64DriverDictionary);
                using (FileStream filestream = new FileStream(filePath3, FileMode.Open))
                {
                    r = XmlDictionaryReader.CreateTextReader(filestream, new XmlDictionaryReaderQuotas());
                    amd64HardwareAndCompatibleIds = (Dictionary<string, StringListEquatable>)ser.ReadObject(r);
                }

                if (!this.amd64HardwareAndCompatibleIds.DictionaryEqual<string, StringListEquatable>(amd64HardwareAndCompatibleIds))
                {
                    var exception = new SetupException("amd64 not equal!", null, 0);
                    throw exception;
                }


                var filePath2 = Path.Combine(pathToPersistedData, filenameOfia64DriverDictionary);
                using (FileStream filestream = new FileStream(filePath2, FileMode.Open))
                {
                    r = XmlDictionaryReader.CreateTextReader(filestream, new XmlDictionaryReaderQuotas());
                    ia64HardwareAndCompatibleIds = (Dictionary<string, StringListEquatable>)ser.ReadObject(r);
                }

                if (!this.ia64HardwareAndCompatibleIds.DictionaryEqual<string, StringListEquatable>(ia64HardwareAndCompatibleIds))
                {
                    var exception = new SetupException("ia64 not equal!", null, 0);
                    throw exception;
                }
            }

            catch (Exception e)
            {
                // Wraps every exception, including the mismatch exceptions thrown above, so
                // callers must read InnerException to learn which map differed or what failed.
                var newE = new SetupException("Unexpected exception in FillDictionariesUsingPersistedDriverDataAndVerifyEquality", e, 0);
                throw newE;
            }
        }

    }
}
