using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    /// <summary>
    /// Reads a BCD store through bcdedit.exe: runs each /enum listing, splits it into sections and
    /// name/value lines, and feeds every processor pass the listing it needs. Also turns bcdedit
    /// value text into BCD elements for the processors.
    /// </summary>
    internal static class BCDStoreReader
    {
        static Regex regexObjectGuid = new Regex(@"^\{[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}\}$");
        /// <summary>
        /// The first character must be a letter, and hyphens are not allowed, so a braced GUID
        /// never matches this pattern. TryForObjectGuidValue and TryForAliasValue never both
        /// succeed on the same text.
        /// </summary>
        static Regex regexAlias = new Regex(@"^\{[A-Za-z][A-Za-z0-9]*\}$");
        /// <summary>
        /// This matches either a drive letter, as in "partition=C:", or a backslash path, as in
        /// "partition=\Device\HarddiskVolume2". Matching is case-insensitive, and trailing blanks
        /// are allowed.
        /// </summary>
        static Regex regexPartitionDevice = new Regex(
            "^(?i)PARTITION=((?<driveletter>[a-zA-Z]\\:)|(?<drivepath>(\\\\[a-zA-Z0-9]+)+))\\s*$");
        /// <summary>
        /// "file=[C:]\boot\x.sdi" gives parent "C:" and path "\boot\x.sdi".
        /// </summary>
        static Regex regexFileDevice = new Regex(@"^(?i)FILE=\[(?<parent>[^\]]+)\](?<path>.+)$");
        /// <summary>
        /// "ramdisk=[C:]\sources\boot.wim,{guid}" gives parent "C:", path "\sources\boot.wim" (up
        /// to the comma), and the braced options id.
        /// </summary>
        static Regex regexRAMDiskDevice = new Regex(@"^(?i)RAMDISK=\[(?<parent>[^\]]+)\](?<path>[^,]+),(?<options>\{[^\}]+\})$");

        /// <summary>
        /// These are lowercase because BCDSection.Identifier lowercases the value before it is
        /// compared.
        /// </summary>
        static string bootManagerId = "{9dea862c-5cdd-4e70-acc1-f32b344d4795}";
        static string firmwareBootManagerId = "{a5a30fa2-3d06-4e9f-b5f4-a01df9d1fcba}";

        /// <summary>
        /// Reads the store at filePath (empty for the system store) into a new BCDStore of the
        /// machine. The store is not assigned to the machine here: the caller does that once the
        /// machine's volumes exist, so the applications can be linked to them.
        /// </summary>
        internal static BCDStore ReadStore(IMachine machine, string filePath)
        {
            VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");

            try
            {
                logger.LogInfoMessage("Reading the BCD store " + (string.IsNullOrEmpty(filePath) ? "(system store)" : filePath) + "....");

                BCDStore store = new BCDStore(machine, filePath);

                List<BCDApplication> applications = new List<BCDApplication>();
                List<BCDInherited> inheriteds = new List<BCDInherited>();
                List<BCDDevice> devices = new List<BCDDevice>();
                List<BCDRAMDiskDevice> ramDiskDevices = new List<BCDRAMDiskDevice>();

                List<BCDSection> inheritListing = Enumerate(filePath, "inherit /v");
                List<BCDSection> osLoaderListing = Enumerate(filePath, "osloader /v");
                List<BCDSection> resumeListing = Enumerate(filePath, "resume /v");
                List<BCDSection> allListing = Enumerate(filePath, "all /v");
                List<BCDSection> bootManagerListing = Enumerate(filePath, "bootmgr /v");
                // The firmware listing is requested only on UEFI. On BIOS the list stays empty, so
                // no {fwbootmgr} section reaches the boot manager pass.
                List<BCDSection> firmwareListing = (machine.Firmware == Firmware.UEFI) ? Enumerate(filePath, "firmware /v") : new List<BCDSection>();
                List<BCDSection> currentListing = Enumerate(filePath, "osloader");

                // Boot manager sections are filled by their own pass; the application pass gets
                // every other section once.
                List<BCDSection> applicationListing = new List<BCDSection>();
                foreach (BCDSection section in allListing)
                {
                    string identifier = section.Identifier;
                    // Both the GUID and the alias forms are skipped, since a section may be
                    // identified either way.
                    if (identifier == bootManagerId || identifier == firmwareBootManagerId) continue;
                    if (identifier == "{bootmgr}" || identifier == "{fwbootmgr}") continue;
                    applicationListing.Add(section);
                }

                // The firmware listing also holds firmware applications. Only the {fwbootmgr}
                // section is taken from it.
                List<BCDSection> bootManagers = new List<BCDSection>(bootManagerListing);
                foreach (BCDSection section in firmwareListing)
                {
                    if (section.Identifier == firmwareBootManagerId || section.Identifier == "{fwbootmgr}") bootManagers.Add(section);
                }

                // FindObject resolves references only against objects already in the lists. The
                // passes that fill applications and inheriteds therefore run before the populate
                // passes, and a reference to an object not yet added yields null, so that property
                // is dropped.
                Feed(new BCDInheritedFirstPass(store, inheriteds), inheritListing);
                Feed(new BCDOSLoadersFirstPass(store, applications), osLoaderListing);
                Feed(new BCDResumeApplicationsFirstPass(store, applications), resumeListing);
                Feed(new BCDOtherBootApplicationsFirstPass(store, applications), allListing);
                // This pass adds {bootmgr} and {fwbootmgr} to applications, so it runs before the
                // application populate pass. That lets application properties naming a boot
                // manager resolve.
                Feed(new BCDBootManagerApplicationsPopulateAllProperties(store, applications, inheriteds, devices), bootManagers);
                Feed(new BCDInheritedPopulateAllProperties(store, inheriteds, applications, devices), inheritListing);
                Feed(new BCDAllBootApplicationsPopulateAllProperties(store, applications, inheriteds, devices), applicationListing);
                // This runs after the populate passes, because BuildDeviceFor adds placeholder RAM
                // disk options to devices while those passes run.
                Feed(new BCDAllObjectsResolveRAMDiskReferences(ramDiskDevices, store, applications, inheriteds, devices), allListing);
                Feed(new BCDOSLoaderIdentifyCurrentAndDefault(store, applications, inheriteds, devices), currentListing);

                // Applications are handed to the store only after every pass has finished, in list
                // order, which places boot managers after the first-pass objects.
                foreach (BCDApplication application in applications)
                {
                    store.AddApplication(application);
                }

                logger.LogInfoMessage("BCD store read : " + Convert.ToString(applications.Count) + " applications.");

                return store;
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Reading the BCD store.", ex);
            }
        }

        /// <summary>
        /// UEFI when the store has a firmware boot manager or the OS loader the machine runs
        /// ({current}) loads an .efi file, else BIOS.
        /// </summary>
        internal static Firmware ReadFirmware()
        {
            // Without /v, bcdedit shows well-known objects by alias, which is why this compares
            // against {fwbootmgr} and {current} rather than GUIDs.
            foreach (BCDSection section in Enumerate(string.Empty, "all"))
            {
                string identifier = section.Identifier;
                if (identifier == "{fwbootmgr}") return Firmware.UEFI;
                if (identifier != "{current}") continue;

                foreach (Tuple<string, string> property in section.Properties)
                {
                    // The path is compared case-insensitively, so ".EFI" also counts.
                    if (property.Item1 == "path" && property.Item2.Trim().EndsWith(".efi", StringComparison.OrdinalIgnoreCase))
                    {
                        return Firmware.UEFI;
                    }
                }
            }

            return Firmware.BIOS;
        }

        /// <summary>
        /// Runs "bcdedit [/store path] /enum what" and splits its output into sections. A failure
        /// is mapped to the BCD store exceptions from the tool's output.
        /// </summary>
        static List<BCDSection> Enumerate(string filePath, string what)
        {
            string exePath = Module1.BuildExePath("bcdedit.exe");
            // This is checked before launching, so a missing tool raises its own exception rather
            // than a launch failure.
            if (!File.Exists(exePath))
            {
                throw new CannotFindPathToBcdeditExe();
            }

            StringBuilder args = new StringBuilder();
            if (!string.IsNullOrEmpty(filePath))
            {
                args.Append("/store ");
                // The path is quoted because it may contain spaces.
                args.Append(BootAPI.Quote(filePath));
                args.Append(" ");
            }
            args.Append("/enum ");
            args.Append(what);

            string output = null;
            try
            {
                output = Module1.LaunchExe("Reading the BCD store.", exePath, args.ToString());
            }
            catch (ExternalExeException ex)
            {
                // Output may be null. The checks match English message text; any other text
                // becomes BCDStoreCouldNotBeOpened carrying that text.
                string text = ex.Output ?? string.Empty;
                if (text.IndexOf("system device cannot be found", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    throw new BCDStoreCouldNotBeOpenedSystemDeviceNotFound();
                }
                if (text.IndexOf("Access is denied", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    throw new BCDStoreCouldNotBeOpenedAccessDenied();
                }
                throw new BCDStoreCouldNotBeOpened(text);
            }

            return Split(output);
        }

        /// <summary>
        /// A section is a title line followed by a line of dashes, then "name  value" lines; a line
        /// starting with blanks continues the previous value (more displayorder entries).
        /// </summary>
        internal static List<BCDSection> Split(string output)
        {
            List<BCDSection> sections = new List<BCDSection>();
            // CR characters are removed so that CRLF output splits into clean lines. A null output
            // yields an empty list.
            string[] lines = (output ?? string.Empty).Replace("\r", string.Empty).Split('\n');
            BCDSection current = null;

            for (int i = 0; i < lines.Length; ++i)
            {
                string line = lines[i];

                if (line.Trim().Length == 0)
                {
                    continue;
                }

                // A line is a title when the next line is non-blank and made only of dashes, such
                // as "Windows Boot Manager" followed by "----". The ++i skips the dash line.
                if (i + 1 < lines.Length && lines[i + 1].Trim().Length > 0 && lines[i + 1].Trim().Trim('-').Length == 0)
                {
                    current = new BCDSection(line.Trim());
                    sections.Add(current);
                    ++i;
                    continue;
                }

                if (current == null)
                {
                    // Lines before the first title belong to no section and are dropped.
                    continue;
                }

                // line[0] exists because blank lines were skipped above. "displayorder  {a}"
                // followed by "              {b}" becomes the value "{a} {b}". A continuation with
                // no earlier property is dropped.
                if (char.IsWhiteSpace(line[0]))
                {
                    if (current.Properties.Count > 0)
                    {
                        Tuple<string, string> last = current.Properties[current.Properties.Count - 1];
                        current.Properties[current.Properties.Count - 1] = new Tuple<string, string>(last.Item1, last.Item2 + " " + line.Trim());
                    }
                    continue;
                }

                string trimmed = line.Trim();
                // The name ends at the first space or tab, and the rest, trimmed, is the value. A
                // name with nothing after it gets an empty value.
                int blank = trimmed.IndexOfAny(new char[] { ' ', '\t' });
                if (blank < 0)
                {
                    current.Properties.Add(new Tuple<string, string>(trimmed, string.Empty));
                }
                else
                {
                    current.Properties.Add(new Tuple<string, string>(trimmed.Substring(0, blank), trimmed.Substring(blank).Trim()));
                }
            }

            return sections;
        }

        static void Feed(IBCDStoreProcessor processor, List<BCDSection> sections)
        {
            foreach (BCDSection section in sections)
            {
                // Every section gets NewObject and then its properties in listing order;
                // processors rely on the identifier line to start an object.
                processor.NewObject(section.Title);

                foreach (Tuple<string, string> property in section.Properties)
                {
                    processor.NewProperty(property.Item1, property.Item2);
                }
            }
        }

        /// <summary>
        /// One object of a bcdedit listing: its title and its name/value lines in order.
        /// </summary>
        internal class BCDSection
        {
            internal BCDSection(string title)
            {
                Title = title;
                Properties = new List<Tuple<string, string>>();
            }

            internal string Title { get; private set; }
            internal List<Tuple<string, string>> Properties { get; private set; }

            internal string Identifier
            {
                get
                {
                    foreach (Tuple<string, string> property in Properties)
                    {
                        // The first identifier line wins. The result is lowercased, so comparisons
                        // must use lowercase text. It is null when the section has none.
                        if (property.Item1 == "identifier") return property.Item2.ToLower();
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// True for a braced GUID such as {9dea862c-5cdd-4e70-acc1-f32b344d4795}.
        /// </summary>
        internal static bool TryForObjectGuidValue(string value, out Guid? id)
        {
            id = null;

            if (string.IsNullOrEmpty(value)) return false;

            string trimmed = value.Trim();

            if (!regexObjectGuid.IsMatch(trimmed)) return false;

            id = Guid.Parse(trimmed);

            return true;
        }

        /// <summary>
        /// True for a braced name that is not a GUID, such as {current}. The alias keeps its braces.
        /// </summary>
        internal static bool TryForAliasValue(string value, out string alias)
        {
            alias = null;

            if (string.IsNullOrEmpty(value)) return false;

            string trimmed = value.Trim();

            if (!regexAlias.IsMatch(trimmed)) return false;

            // The alias is lowercased, so {BootMgr} and {bootmgr} compare equal everywhere.
            alias = trimmed.ToLower();

            return true;
        }

        /// <summary>
        /// Turns the bcdedit text of one property into an element of the given format. Returns
        /// null when an object reference or a device cannot be resolved; throws
        /// BCDStoreElementParseFailed when the text does not fit the format.
        /// </summary>
        internal static IBCDElement BuildElementFor(
            IBCDStore store,
            uint datatype,
            string friendlyName,
            string value,
            BCDElementFormat format,
            List<BCDApplication> applications,
            List<BCDInherited> inheriteds,
            List<BCDDevice> devices,
            List<Tuple<uint, string, string>> specialDatatypeValues)
        {
            try
            {
                // Null becomes empty. A String element then holds "", while Boolean and Integer
                // parsing throw.
                value = (value == null) ? string.Empty : value.Trim();

                switch (format)
                {
                    case BCDElementFormat.String:
                        return new BCDStringElement(store, datatype, friendlyName, value);

                    case BCDElementFormat.Boolean:
                        // Only Yes and No are accepted, in any case.
                        if (string.Compare(value, "Yes", true) == 0) return new BCDBooleanElement(store, datatype, friendlyName, true);
                        if (string.Compare(value, "No", true) == 0) return new BCDBooleanElement(store, datatype, friendlyName, false);
                        throw new BCDStoreElementParseFailed(format, value);

                    case BCDElementFormat.Integer:
                        return new BCDIntegerElement(store, datatype, friendlyName, ParseInteger(datatype, value, format, specialDatatypeValues));

                    case BCDElementFormat.IntegerList:
                        {
                            BCDIntegerListElement element = new BCDIntegerListElement(store, datatype, friendlyName);
                            foreach (string token in value.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                element.AddValue(ParseInteger(datatype, token, format, specialDatatypeValues));
                            }
                            return element;
                        }

                    case BCDElementFormat.Object:
                        {
                            IBCDObject reference = FindObject(value, applications, inheriteds, devices);
                            if (reference == null) return null;
                            return new BCDObjectElement(store, datatype, friendlyName, reference);
                        }

                    case BCDElementFormat.ObjectList:
                        {
                            // Entries the model has no object for (firmware applications in the
                            // firmware boot manager's list) are left out of the list.
                            BCDObjectListElement element = new BCDObjectListElement(store, datatype, friendlyName);
                            foreach (string token in value.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                IBCDObject reference = FindObject(token, applications, inheriteds, devices);
                                if (reference != null) element.AddObject(reference);
                            }
                            // Null is returned when nothing resolved, so an empty list is never
                            // added as a property.
                            return (element.Value.Length > 0) ? element : null;
                        }

                    case BCDElementFormat.Device:
                        {
                            // bcdedit shows "unknown" for a device it cannot place (a disk that is
                            // gone); such an element is skipped like an unresolved reference.
                            IBCDDevice device = BuildDeviceFor(store, friendlyName, value, devices);
                            if (device == null) return null;
                            return new BCDDeviceElement(store, datatype, friendlyName, device);
                        }
                }

                // A format not handled above yields null, and the caller skips the property.
                return null;
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                // Other failures, such as a special value whose number does not parse, are
                // reported as a parse failure for this value.
                throw new BCDStoreElementParseFailed(format, value, ex);
            }
        }

        static ulong ParseInteger(uint datatype, string value, BCDElementFormat format, List<Tuple<uint, string, string>> specialDatatypeValues)
        {
            ulong number;

            // "0x10" gives 16 using invariant culture, while plain digits are parsed with the
            // current culture. Text that does not parse, including text too large for a ulong,
            // falls through to the special values.
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                if (ulong.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out number)) return number;
            }
            else if (ulong.TryParse(value, out number))
            {
                return number;
            }

            if (specialDatatypeValues != null)
            {
                foreach (Tuple<uint, string, string> special in specialDatatypeValues)
                {
                    // Item1 is the datatype, and Item3 is the text bcdedit shows, matched
                    // case-insensitively. Item2 holds the number as decimal text.
                    if (special.Item1 == datatype && string.Compare(special.Item3, value, true) == 0)
                    {
                        return ulong.Parse(special.Item2);
                    }
                }
            }

            throw new BCDStoreElementParseFailed(format, value);
        }

        static IBCDObject FindObject(string value, List<BCDApplication> applications, List<BCDInherited> inheriteds, List<BCDDevice> devices)
        {
            Guid? id;
            string alias;

            // The search runs through applications, then inheriteds, then devices, and the first
            // match is returned.
            if (TryForObjectGuidValue(value, out id))
            {
                foreach (BCDApplication e in applications) if (e.Id == id.Value) return e;
                foreach (BCDInherited e in inheriteds) if (e.Id == id.Value) return e;
                foreach (BCDDevice e in devices) if (e.Id == id.Value) return e;
            }
            else if (TryForAliasValue(value, out alias))
            {
                foreach (BCDApplication e in applications) if (e.Alias == alias) return e;
                foreach (BCDInherited e in inheriteds) if (e.Alias == alias) return e;
                foreach (BCDDevice e in devices) if (e.Alias == alias) return e;
            }

            return null;
        }

        static IBCDDevice BuildDeviceFor(IBCDStore store, string friendlyName, string value, List<BCDDevice> devices)
        {
            // The partition form is tested first, then the bare keywords, then the bracketed file=
            // and ramdisk= forms.
            Match match = regexPartitionDevice.Match(value);
            if (match.Success)
            {
                string path = match.Groups["driveletter"].Success ? match.Groups["driveletter"].Value : match.Groups["drivepath"].Value;
                return new BCDPartitionDevice(store, friendlyName, path);
            }

            if (string.Compare(value, "boot", true) == 0)
            {
                return new BCDBootDevice(store, friendlyName);
            }

            // This is a prefix test, so any value starting with "locate" takes this branch.
            if (value.StartsWith("locate", StringComparison.OrdinalIgnoreCase))
            {
                return new BCDLocateExDevice(store, friendlyName);
            }

            match = regexFileDevice.Match(value);
            if (match.Success)
            {
                IBCDDevice parent = BuildParentDeviceFor(store, friendlyName, match.Groups["parent"].Value);
                return new BCDFileDevice(store, friendlyName, match.Groups["path"].Value, parent);
            }

            match = regexRAMDiskDevice.Match(value);
            if (match.Success)
            {
                IBCDDevice parent = BuildParentDeviceFor(store, friendlyName, match.Groups["parent"].Value);

                Guid? optionsId;
                BCDRAMDiskDeviceOptions options = null;
                // Options are linked only when given as a GUID. Otherwise options stays null.
                if (TryForObjectGuidValue(match.Groups["options"].Value, out optionsId))
                {
                    foreach (BCDDevice device in devices)
                    {
                        if (device.Id == optionsId.Value)
                        {
                            options = device as BCDRAMDiskDeviceOptions;
                            break;
                        }
                    }

                    if (options == null)
                    {
                        // Added here so the RAM disk references pass can fill it from its own
                        // section of the listing.
                        options = new BCDRAMDiskDeviceOptions(store, "Device options");
                        options.Id = optionsId.Value;
                        devices.Add(options);
                    }
                }

                return new BCDRAMDiskDevice(store, friendlyName, parent, match.Groups["path"].Value, options);
            }

            return null;
        }

        /// <summary>
        /// The bracketed part of a file= or ramdisk= value: a drive letter, an NT device path or
        /// "boot".
        /// </summary>
        static IBCDDevice BuildParentDeviceFor(IBCDStore store, string friendlyName, string parent)
        {
            if (string.Compare(parent, "boot", true) == 0)
            {
                return new BCDBootDevice(store, friendlyName);
            }

            // Any parent other than "boot" is taken as a drive letter or device path.
            return new BCDPartitionDevice(store, friendlyName, parent);
        }
    }
}
