/*
 * Attaches properties and inherit links to RAMdisk options device objects that are already in the
 * devices list. The reader feeds it name and value pairs through NewProperty. An "identifier" pair
 * picks the device that receives the later pairs, by GUID or alias. The "inherit" pair links it to
 * objects in the inheriteds list. Any other known name is built into an element and appended to
 * its Properties. The order of calls matters: an object's identifier must come before its other
 * properties, or they are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    internal class BCDAllObjectsResolveRAMDiskReferences : IBCDStoreProcessor
    {
        private IBCDStore bcdstore;
        private List<BCDApplication> applications;
        private List<BCDInherited> inheriteds;
        private List<BCDDevice> devices;
        private List<BCDRAMDiskDevice> ramDiskDevices;
        /// <summary>
        /// Target for the pairs that follow; it is reset on each "identifier", and while it is null
        /// every non-identifier property is skipped.
        /// </summary>
        private BCDRAMDiskDeviceOptions current;
        private VLLogger logger;

        /// <summary>
        /// The lists are stored as references, so inherit links and properties added here change
        /// the caller's own device objects.
        /// </summary>
        internal BCDAllObjectsResolveRAMDiskReferences(List<BCDRAMDiskDevice> ramdiskDevices, IBCDStore bcdstore, List<BCDApplication> applications, List<BCDInherited> inheriteds, List<BCDDevice> devices)
        {
            this.ramDiskDevices = ramdiskDevices;
            this.bcdstore = bcdstore;
            this.applications = applications;
            this.inheriteds = inheriteds;
            this.devices = devices;
            current = null;

            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        #region IBCDStoreProcessor
        /// <summary>
        /// Objects are chosen by their "identifier" property, not by title, so the title is only
        /// logged.
        /// </summary>
        public void NewObject(string title)
        {
            this.logger.LogDebugMessage("Ignoring new object requests for this pass.");
        }

        public void NewProperty(string name, string value)
        {
            try
            {
                // A null or empty name is dropped without a log entry.
                if (string.IsNullOrEmpty(name)) { return; }

                if (name == "identifier")
                {
                    // Reset before the lookup so a failed lookup cannot leave the previous object
                    // as the target.
                    current = null;
                    Guid? referenceId = null;
                    string referenceIdAlias = string.Empty;

                    // The GUID parse is tried first; the alias parse runs only if it fails,
                    // because && short-circuits.
                    if (BCDStoreReader.TryForObjectGuidValue(value, out referenceId) == false
                        && BCDStoreReader.TryForAliasValue(value, out referenceIdAlias) == false)
                    {
                        logger.LogWarningMessage("Unrecognized object identifier : " + value);
                        return;
                    }

                    // The first matching device wins.
                    foreach (BCDDevice device in devices)
                    {
                        //Check for matches on the object's id or  alias.
                        if (referenceId.HasValue == true)
                        {
                            // When a GUID parsed, aliases are never compared, so the GUID alone
                            // decides the match.
                            if (device.Id != referenceId.Value) { continue; }

                            // If the device with the matching id is not a BCDRAMDiskDeviceOptions,
                            // the cast yields null and the loop still stops, so current stays
                            // null.
                            current = device as BCDRAMDiskDeviceOptions;
                            break;
                        }
                        
                        // The IsNullOrEmpty test stops the empty alias from the GUID branch from
                        // matching a device whose Alias is empty.
                        if (string.IsNullOrEmpty(referenceIdAlias) == false && device.Alias == referenceIdAlias)
                        {
                            current = device as BCDRAMDiskDeviceOptions;
                            break;
                        }
                    }

                    if (current != null) { logger.LogDebugMessage("Found a RAMdisk options device object for : " + value); }
                    else { logger.LogDebugMessage("Failed to find a RAMdisk options device object for : " + value); }
                    return;
                }

                if (current == null)
                {
                    logger.LogDebugMessage("Current object is not a RAMdisk options device.");
                    return;
                }

                if (name == "inherit")
                {
                    // Both "{a} {b}" and "{a},{b}" yield two references, and empty pieces from a
                    // doubled separator are removed.
                    char[] spaceOrComma = new char[] { ' ', ',' };
                    string[] inheritReferences = value.Split(spaceOrComma, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string inheritReference in inheritReferences)
                    {
                        Guid? referenceId = null;
                        string referenceIdAlias = null;
                        if (BCDStoreReader.TryForObjectGuidValue(inheritReference, out referenceId) == false
                            && BCDStoreReader.TryForAliasValue(inheritReference, out referenceIdAlias) == false)
                        {
                            logger.LogWarningMessage("Unrecognized object identifier : " + inheritReference.ToString());
                            // Returns rather than continuing: references after a bad one are not
                            // processed, while links already added stay on the object.
                            return;
                        }

                        BCDInherited referenced = null;
                        foreach (BCDInherited inherit in inheriteds)
                        {
                            //Check for matches on the inherit's id or -- alias.
                            if (referenceId.HasValue == true && inherit.Id == referenceId.Value)
                            {
                                referenced = inherit;
                                break;
                            }
                            // The alias is compared only when the reference parsed as an alias.
                            if (referenceIdAlias != null && inherit.Alias == referenceIdAlias)
                            {
                                referenced = inherit;
                                break;
                            }
                        }

                        if (referenced == null)
                        {
                            // Same early return: one unresolved reference ends the pass over the
                            // rest of this value.
                            logger.LogWarningMessage("No inherit object found for RAMdisk options id : " + inheritReference);
                            return;
                        }

                        current.AddInherited(referenced);
                        logger.LogDebugMessage("Added inherit property for id : " + inheritReference);
                    }
                    return;
                }

                // Only names in the device element table are accepted; anything else is logged and
                // dropped.
                if (BCDDeviceElements.BCDName2Type.Keys.Contains(name) == false)
                {
                    logger.LogWarningMessage("Unrecognized device object property : " + name);
                    return;
                }

                // The name gives the datatype, and the datatype keys the friendly name and format
                // used to parse the value.
                uint datatype = BCDDeviceElements.BCDName2Type[name];
                string friendlyName = BCDDeviceElements.Elements[datatype].Item1;
                BCDElementFormat format = BCDDeviceElements.Elements[datatype].Item2;

                // All the object lists are passed so the element can resolve any object references
                // in its value.
                IBCDElement element = BCDStoreReader.BuildElementFor(bcdstore, datatype, friendlyName, value, format, applications, inheriteds, devices, BCDDeviceElements.SpecialDatatypeValues);
                if (element == null)
                {
                    logger.LogWarningMessage("Failed to build new object property for : " + value);
                    return;
                }

                current.Properties.Add(element);
                logger.LogDebugMessage("Added new object property for friendly name : " + friendlyName);
                
            }
            catch (TelriRoException ipex) { throw; }
            catch (Exception x)
            {
                // Non-TelriRo exceptions are wrapped so callers see a single exception family;
                // TelriRo exceptions pass through unchanged.
                throw new UnexpectedExceptionCaughtException("Resolving RAMdisk object references.", x);
            }
        }
        #endregion
    }
}
