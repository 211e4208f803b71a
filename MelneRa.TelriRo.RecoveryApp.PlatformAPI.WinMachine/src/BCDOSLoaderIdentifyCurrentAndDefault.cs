/*
 * Finds which OS loader applications the {current} and {default} entries point at and copies that
 * alias onto them. NewObject clears the per-object state. An identifier property lets processing
 * continue only when it is one of those two aliases, and then that object's device and path
 * properties are built into elements. Once both are held, the shared applications list is scanned
 * for an OS loader whose own device and path elements match, and the first match has its Alias
 * set. The applications and their properties must already be loaded by earlier passes for any
 * match to be found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    internal class BCDOSLoaderIdentifyCurrentAndDefault : IBCDStoreProcessor
    {
        private IBCDStore bcdstore;
        private List<BCDApplication> applications;
        private List<BCDInherited> inheriteds;
        private List<BCDDevice> devices;

        /// <summary>
        /// The device and path of the aliased object seen so far. They are cleared only by
        /// NewObject, so they carry across identifiers within one object.
        /// </summary>
        private BCDDeviceElement device;
        private BCDStringElement path;

        /// <summary>
        /// Null or empty means the current object is not {current} or {default}, and its properties
        /// are ignored.
        /// </summary>
        private string alias;

        private VLLogger logger;

        internal BCDOSLoaderIdentifyCurrentAndDefault(IBCDStore bcdstore, List<BCDApplication> applications, List<BCDInherited> inheriteds, List<BCDDevice> devices)
        {
            this.bcdstore = bcdstore;
            this.applications = applications;
            this.inheriteds = inheriteds;
            this.devices = devices;

            this.device = null;
            this.path = null;
            this.alias = null;

            this.logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        public void NewObject(string title)
        {
            // We cannot process the object until we have a way of keying on it.

            this.device = null;
            this.path = null;
            this.alias = null;

            this.logger.LogDebugMessage("Cleared current object state.");
        }

        public void NewProperty(string name, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    return;
                }

                if (name == "identifier")
                {
                    // Store the alias if we have one.

                    if (!BCDStoreReader.TryForAliasValue(value, out this.alias))
                    {
                        this.logger.LogDebugMessage("Ignoring non-alias identifiers for this pass.");
                        return;
                    }

                    // Any other alias is cleared, so the check below rejects this object's
                    // properties.
                    if (this.alias != "{current}" && this.alias != "{default}")
                    {
                        this.logger.LogDebugMessage("Ignoring object aliases other than {current} and {default} for this pass.");
                        this.alias = null;
                        return;
                    }

                    this.logger.LogDebugMessage("Found alias : " + value);
                    this.alias = value;
                    return;
                }

                if (string.IsNullOrEmpty(this.alias))
                {
                    // Can't compare to this object anyway.

                    this.logger.LogDebugMessage("Ignoring properties for objects other than {current} and {default} for this pass.");
                    return;
                }

                // Only device and path matter for matching, so everything else is dropped before
                // any element is built.
                if (name != "device" && name != "path")
                {
                    // Not interested in these.

                    this.logger.LogDebugMessage("Ignoring properties other than device and path for this pass.");
                    return;
                }

                if (!BCDOSLoaderElements.BCDName2Type.Keys.Contains(name))
                {
                    this.logger.LogWarningMessage("Unrecognized OS loader property : " + name);
                    return;
                }

                // The datatype codes for device and path from this table are also what the scan
                // below compares each element's Datatype against.
                uint type = BCDOSLoaderElements.BCDName2Type[name];
                string friendly = BCDOSLoaderElements.Elements[type].Item1;
                BCDElementFormat format = BCDOSLoaderElements.Elements[type].Item2;

                // We do not need to save these objects because we are keeping track of aliases in the form of the 
                // current and default boot applications that we care about.

                IBCDElement element = BCDStoreReader.BuildElementFor(this.bcdstore, type, friendly, value, format, this.applications, this.inheriteds, this.devices, BCDOSLoaderElements.SpecialDatatypeValues);

                // The slot is picked by the element's runtime type, not by the property name. A
                // null element passes neither test and leaves both slots unchanged.
                if (element is BCDDeviceElement)
                {
                    this.device = element as BCDDeviceElement;

                    this.logger.LogDebugMessage("Created a device property from : " + value);
                }

                if (element is BCDStringElement)
                {
                    this.path = element as BCDStringElement;

                    this.logger.LogDebugMessage("Created a path property from : " + value);
                }

                // Device and path may arrive in either order. The search runs only once both are
                // held, and it runs again if a later device or path replaces one of them.
                if (this.device == null || this.path == null)
                {
                    // Not yet there.

                    return;
                }

                // Look for a match to store the alias on.

                BCDOSLoaderApplication bootapp = null;

                // Entries that are not OS loader applications are skipped, because the as cast
                // yields null for them.
                foreach (BCDApplication e in this.applications)
                    {
                   
                    BCDOSLoaderApplication osBCDApp = e as BCDOSLoaderApplication;
                    
                    if (osBCDApp != null)
                    {
                        BCDDeviceElement x = null;
                        BCDStringElement y = null;

                        // If an application has several elements of one datatype, the last one
                        // wins.
                        foreach (IBCDElement f in osBCDApp.Properties)
                        {
                            if (f.Datatype == BCDOSLoaderElements.BCDName2Type["device"])
                            {
                                x = f as BCDDeviceElement;
                            }

                            if (f.Datatype == BCDOSLoaderElements.BCDName2Type["path"])
                            {
                                y = f as BCDStringElement;
                            }
                        }

                        if (x == null || y == null)
                        {
                            continue;
                        }

                        // Paths must be equal as strings, and the comparison is ordinal and
                        // case-sensitive.
                        if (y.Value != this.path.Value)
                        {
                            continue;
                        }

                        // We must compare the id fields of our device element since this compare will be decided on comparing the magic numbers only.
                        // The guid and other data memebers will be elided along with any extra data if the value types are none of the four that require extra data.

                        if (!BCDStoreUtility.SameDevice(x.Value, this.device.Value))
                        {
                            continue;
                        }

                        // Only the first application that matches both path and device gets the
                        // alias. If none matches, nothing is changed or logged.
                        bootapp = osBCDApp;
                        break;
                    }
                }

                if (bootapp != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Setting alias for application object ");
                    sb.Append("with identifier : ");
                    sb.Append(bootapp.Id.ToString("B"));
                    sb.Append(" to : ");
                    sb.Append(this.alias);

                    this.logger.LogDebugMessage(sb.ToString());

                    bootapp.Alias = this.alias;
                }
            }
            catch (TelriRoException)
            {
                // Project exceptions are rethrown as they are. Any other exception is wrapped with
                // a message naming the store read.
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Reading the BCD store.", e);
            }
        }
    }
}
