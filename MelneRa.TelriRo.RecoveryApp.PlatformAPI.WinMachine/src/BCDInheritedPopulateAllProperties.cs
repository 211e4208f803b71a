/*
 * Fills in the properties and inheritance links of inherited-settings objects that are already in
 * the shared inheriteds list. NewObject does nothing. Instead, each "identifier" property looks up
 * the matching object by GUID or alias and makes it the current target. An "inherit" property
 * links that target to other inherited objects named in its value. Any other property name is
 * looked up across the element tables and turned into an element through
 * BCDStoreReader.BuildElementFor, which is also given the application, inherited and device lists.
 * Properties that arrive while no target is resolved are logged and dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    /// <summary>
    /// Relies on inheriteds being filled beforehand, as BCDInheritedFirstPass does; this class
    /// never adds to that list.
    /// </summary>
    internal class BCDInheritedPopulateAllProperties : IBCDStoreProcessor
    {
        IBCDStore bcdstore;
        List<BCDInherited> inheriteds;
        /// <summary>
        /// The applications and devices lists are only passed through to BuildElementFor along with
        /// inheriteds.
        /// </summary>
        List<BCDApplication> applications;
        List<BCDDevice> devices;
        BCDInherited current;
        VLLogger logger;

        internal BCDInheritedPopulateAllProperties(
            IBCDStore bcdstore,
            List<BCDInherited> inheriteds,
            List<BCDApplication> applications,
            List<BCDDevice> devices
            )
        {
            this.bcdstore = bcdstore;
            this.inheriteds = inheriteds;
            this.applications = applications;
            this.devices = devices;

            current = null;

            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        /// <summary>
        /// No object is created here; the identifier property selects an existing one instead.
        /// </summary>
        public void NewObject(string title)
        {
            logger.LogDebugMessage("Ignoring new object requests for this pass.");
        }

        public void NewProperty(string name, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(name)) return;

                if (name == "identifier")
                {
                    #region Resolve Target Object...

                    bool foundObj = false;

                    // Clearing current first means that after a failed lookup the following
                    // properties are dropped rather than attached to the previous object.
                    current = null;

                    Guid? id;
                    string alias = string.Empty;

                    // The order is the same as in the first pass: GUID form first, then alias.
                    // foundObj records that the value parsed at all, so the logs can tell an
                    // unknown object from an identifier that could not be parsed.
                    if (BCDStoreReader.TryForObjectGuidValue(value, out id))
                    {
                        foundObj = true;

                        foreach (BCDInherited inherited in inheriteds)
                        {
                            // GUIDs are looked up by Id and aliases by Alias, matching how the
                            // first pass checked for duplicates; the first matching entry wins.
                            if (inherited.Id == id.Value)
                            {
                                current = inherited;

                                break;
                            }
                        }
                    }
                    else if (BCDStoreReader.TryForAliasValue(value, out alias))
                    {
                        foundObj = true;

                        foreach (BCDInherited inherited in inheriteds)
                        {
                            if (inherited.Alias == alias)
                            {
                                current = inherited;

                                break;
                            }
                        }
                    }

                    if (foundObj)
                    {
                        if (current == null)
                        {
                            logger.LogWarningMessage("Failed to find an inherit object for identifier : " + value);
                        }
                        else
                        {
                            logger.LogDebugMessage("Found inherit object for identifier : " + value);
                        }
                    }
                    else
                    {
                        logger.LogWarningMessage("Unrecognized object identifier : " + value);
                    }

                    #endregion

                    // The identifier line itself never becomes an element.
                    return;
                }

                if (current == null)
                {
                    logger.LogErrorMessage("Inherit object property found before object was created : " + name + " " + value);

                    return;
                }

                if (name == "inherit")
                {
                    #region Resolve Inherited Objects...

                    // The value may list several identifiers separated by spaces or commas. Each
                    // piece is resolved on its own, and a piece that fails is logged and skipped
                    // without stopping the rest.
                    string[] identifiers = value.Split(new char[] { ' ', ',' });

                    foreach (string identifier in identifiers)
                    {
                        Guid? inheritid;
                        string inheritalias = null;

                        // When the GUID parse succeeds, the alias parse does not run, so
                        // inheritalias stays null and only the Id comparison below can match.
                        if (!BCDStoreReader.TryForObjectGuidValue(identifier, out inheritid) &&
                            !BCDStoreReader.TryForAliasValue(identifier, out inheritalias)
                            )
                        {
                            logger.LogWarningMessage("Unrecognized inherit object identifier : " + identifier);

                            continue;
                        }

                        // Only objects in inheriteds can be link targets, so an inherit entry
                        // naming any other kind of object is logged as not found.
                        IBCDInherited target = null;

                        foreach (BCDInherited inherited in inheriteds)
                        {
                            if (inheritid.HasValue && inherited.Id == inheritid.Value)
                            {
                                target = inherited;

                                break;
                            }

                            if (inheritalias != null && inherited.Alias == inheritalias)
                            {
                                target = inherited;

                                break;
                            }
                        }

                        if (target == null)
                        {
                            logger.LogWarningMessage("Failed to find an inherit object for identifier : " + identifier);
                        }
                        else
                        {
                            current.AddInherited(target);

                            logger.LogDebugMessage("Added inherit object property for identifier : " + identifier);
                        }
                    }

                    #endregion

                    return;
                }

                #region Setup Property to Build...

                // The six element tables are checked in this fixed order, and the first one that
                // knows the name supplies the element index, friendly name, value format and
                // special datatype values. For example, a name present in both the library and OS
                // loader tables takes the library entry.
                uint index = 0;
                string friendlyname = null;
                BCDElementFormat format = BCDElementFormat.String;
                List<Tuple<uint, string, string>> specialdatatypes = null;

                if (BCDLibraryElements.BCDName2Type.Keys.Contains(name))
                {
                    index = BCDLibraryElements.BCDName2Type[name];
                    friendlyname = BCDLibraryElements.Elements[index].Item1;
                    format = BCDLibraryElements.Elements[index].Item2;
                    specialdatatypes = BCDLibraryElements.SpecialDatatypeValues;
                }
                else if (BCDBootManagerElements.BCDName2Type.Keys.Contains(name))
                {
                    index = BCDBootManagerElements.BCDName2Type[name];
                    friendlyname = BCDBootManagerElements.Elements[index].Item1;
                    format = BCDBootManagerElements.Elements[index].Item2;
                    specialdatatypes = BCDBootManagerElements.SpecialDatatypeValues;
                }
                else if (BCDDeviceElements.BCDName2Type.Keys.Contains(name))
                {
                    index = BCDDeviceElements.BCDName2Type[name];
                    friendlyname = BCDDeviceElements.Elements[index].Item1;
                    format = BCDDeviceElements.Elements[index].Item2;
                    specialdatatypes = BCDDeviceElements.SpecialDatatypeValues;
                }
                else if (BCDMemoryDiagnosticsElements.BCDName2Type.Keys.Contains(name))
                {
                    index = BCDMemoryDiagnosticsElements.BCDName2Type[name];
                    friendlyname = BCDMemoryDiagnosticsElements.Elements[index].Item1;
                    format = BCDMemoryDiagnosticsElements.Elements[index].Item2;
                    specialdatatypes = BCDMemoryDiagnosticsElements.SpecialDatatypeValues;
                }
                else if (BCDOSLoaderElements.BCDName2Type.Keys.Contains(name))
                {
                    index = BCDOSLoaderElements.BCDName2Type[name];
                    friendlyname = BCDOSLoaderElements.Elements[index].Item1;
                    format = BCDOSLoaderElements.Elements[index].Item2;
                    specialdatatypes = BCDOSLoaderElements.SpecialDatatypeValues;
                }
                else if (BCDResumeElements.BCDName2Type.Keys.Contains(name))
                {
                    index = BCDResumeElements.BCDName2Type[name];
                    friendlyname = BCDResumeElements.Elements[index].Item1;
                    format = BCDResumeElements.Elements[index].Item2;
                    specialdatatypes = BCDResumeElements.SpecialDatatypeValues;
                }
                else
                {
                    // A name found in none of the tables adds nothing to the object.
                    logger.LogWarningMessage("Unrecognized inherit object property name : " + name);

                    return;
                }

                #endregion

                #region Create Property and Add to Target...

                // BuildElementFor turns the text value into an element using the chosen format and
                // the shared lists; a null result means nothing is added.
                IBCDElement el = BCDStoreReader.BuildElementFor(
                    bcdstore,
                    index,
                    friendlyname,
                    value,
                    format,
                    applications,
                    inheriteds,
                    devices,
                    specialdatatypes
                    );

                if (el == null)
                {
                    logger.LogWarningMessage("Failed to build new property for : " + value);
                }
                else
                {
                    current.AddProperty(el);

                    logger.LogDebugMessage("Added new property with friendly name : " + friendlyname);
                }

                #endregion
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Processing an inherit object property.",
                    ex
                    );
            }
        }
    }
}
