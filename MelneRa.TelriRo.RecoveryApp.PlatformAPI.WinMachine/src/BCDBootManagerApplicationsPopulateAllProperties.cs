using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    /// <summary>
    /// Processor pass that creates the {bootmgr} and {fwbootmgr} applications, adds them to the
    /// shared list and fills their inherits and properties.
    /// </summary>
    internal class BCDBootManagerApplicationsPopulateAllProperties : IBCDStoreProcessor
    {
        private IBCDStore bcdstore;
        private List<BCDInherited> inheriteds;
        private List<BCDApplication> applications;
        private List<BCDDevice> devices;

        private BCDApplication current;

        // A sorted list of well known aliases and their GUIDs drives our logic surrounding
        // boot manager objects.

        private SortedList<string, Guid> wellknownids;


        private VLLogger logger;

        internal BCDBootManagerApplicationsPopulateAllProperties(IBCDStore bcdstore, List<BCDApplication> applications, List<BCDInherited> inheriteds, List<BCDDevice> devices)
        {
            this.bcdstore = bcdstore;
            this.inheriteds = inheriteds;
            this.applications = applications;
            this.devices = devices;

            this.current = null;

            
            // Both aliases and their GUIDs are recognized in either form, so a section keyed by
            // GUID alone still gets its alias.
            this.wellknownids = new SortedList<string, Guid>();
            this.wellknownids.Add("{bootmgr}", Guid.Parse("{9DEA862C-5CDD-4E70-ACC1-F32B344D4795}"));
            this.wellknownids.Add("{fwbootmgr}", Guid.Parse("{A5A30FA2-3D06-4E9F-B5F4-A01DF9D1FCBA}"));

            this.logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        public void NewObject(string title)
        {
            // We cannot process the boot manager objects until we have an identifier (of some 
            // sort) so we wait for the next pass through the input data.

            this.logger.LogDebugMessage("Deferring object creation until we have an identifier.");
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
                    this.current = null;

                    // This property marks a new boot manager object (not a property on the current object).

                    Guid? id = null;
                    string alias = string.Empty;

                    // An alias outside this table leaves id null, so the creation check below
                    // fails and no object is made.
                    if (BCDStoreReader.TryForAliasValue(value, out alias))
                    {
                        // Map the alias to its well known GUID.

                        if (this.wellknownids.Keys.Contains(alias))
                        {
                            id = this.wellknownids[alias];
                        }
                    }
                    else
                    {
                        if (BCDStoreReader.TryForObjectGuidValue(value, out id))
                        {
                            
                            // This is our attempt to find the applications that have matching GUIDs but not a matching alias.

                            foreach (string a in this.wellknownids.Keys)
                            {
                                if (this.wellknownids[a] == id.Value)
                                {
                                    // We only match GUIDs here not alias+GUID combinations.

                                    alias = a;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            this.logger.LogWarningMessage("Unrecognized object identifier : " + value);
                            return;
                        }
                    }

                    // Creation needs both an alias and a GUID; a plain GUID that is not in the
                    // table leaves alias empty and is skipped.
                    if (!string.IsNullOrEmpty(alias) && id.HasValue)
                    {
                        // Either way we now need to check the alias to detemine what type of boot manager object this is.

                        if (alias == "{bootmgr}")
                        {
                            // Each identifier seen creates a fresh object, so a repeated section
                            // adds a second entry to the applications list.
                            this.current = new BCDBootManagerApplication();
                        }
                        else if (alias == "{fwbootmgr}")
                        {
                            this.current = new BCDFirmwareBootManagerApplication();
                        }
                        else
                        {
                            this.logger.LogDebugMessage("Ignoring identifiers other than {bootmgr} and {fwbootmgr} for this pass.");
                            return;
                        }

                        // Save the object id and alias in the base class that all objects have.

                        this.current.BCDStore = this.bcdstore;
                        this.current.Id = id.Value;
                        this.current.Alias = alias;

                        // We also save the object into the applications list so that boot managers appear
                        // in the list of all applications.

                        this.applications.Add(this.current);

                        this.logger.LogDebugMessage("Added boot manager application for : " + value);
                    }

                    return;
                }

                // Covers sections whose identifier was unrecognized or was not a boot manager, and
                // properties before any identifier.
                if (this.current == null)
                {
                    // Would happen if we did not recognize a type of boot manager object above.

                    this.logger.LogErrorMessage("Boot manager application object property found before object was created : " + name + " " + value);
                    return;
                }

                if (name == "inherit")
                {
                    // Process inhert objects the same way we do for other sets of boot applications.

                    char[] sep = new char[] { ' ', ',' };
                    // Tokens are resolved as in the boot application pass; the first bad token
                    // ends the line, while earlier ones stay added.
                    string[] tokens = value.Split(sep, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string token in tokens)
                    {
                        Guid? id = null;
                        string alias = null;

                        if (BCDStoreReader.TryForObjectGuidValue(token, out id) || BCDStoreReader.TryForAliasValue(token, out alias))
                        {
                            IBCDInherited current = null;

                            foreach (BCDInherited e in this.inheriteds)
                            {
                                if (id.HasValue && e.Id == id.Value)
                                {
                                    current = e;
                                    break;
                                }                                

                                if (alias != null && e.Alias == alias)
                                {
                                    current = e;
                                    break;
                                }
                            }

                            if (current == null)
                            {
                                // The whole value is logged here instead of the failing token.
                                this.logger.LogWarningMessage("Failed to find an inherit object for identifier : " + value);
                                return;
                            }

                            this.current.AddInherited(current);

                            this.logger.LogDebugMessage("Added inherit property for identifier : " + value);
                        }
                        else
                        {
                            this.logger.LogWarningMessage("Invalid inherit object identifier : " + value);
                            return;
                        }
                    }

                    return;
                }

                // Boot manager and firmware boot manager objects share one element table.
                if (!BCDBootManagerElements.BCDName2Type.Keys.Contains(name))
                {
                    this.logger.LogWarningMessage("Unrecognized boot manager application property : " + name);
                    return;
                }

                uint type = BCDBootManagerElements.BCDName2Type[name];
                string friendly = BCDBootManagerElements.Elements[type].Item1;
                BCDElementFormat format = BCDBootManagerElements.Elements[type].Item2;

                IBCDElement element = BCDStoreReader.BuildElementFor(this.bcdstore, type, friendly, value, format, this.applications, this.inheriteds, this.devices, BCDBootManagerElements.SpecialDatatypeValues);

                if (element == null)
                {
                    this.logger.LogWarningMessage("Failed to build a new object property for : " + value);
                    return;
                }

                // Add the property to the boot manager application into our top level properties.

                this.current.Properties.Add(element);

                this.logger.LogDebugMessage("Added a new property for friendly name : " + friendly);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Processing a boot manager application property.", e);
            }
        }
    }
}
