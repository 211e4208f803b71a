/*
 * Attaches properties to boot applications that already exist in the shared applications list,
 * driven by a reader that feeds it name/value pairs. An identifier property picks the target
 * application by GUID or alias, and every later property lands on that application until the next
 * identifier arrives. An inherit property links the application to entries in the shared inherited
 * list. Any other name is looked up in the element table that matches the application's type and
 * turned into an element by BCDStoreReader.BuildElementFor. Nothing is created here, so the lists
 * must already be filled before this processor runs.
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
    internal class BCDAllBootApplicationsPopulateAllProperties : IBCDStoreProcessor
    {
        private IBCDStore bcdstore;
        private List<BCDInherited> inheriteds;
        private List<BCDApplication> applications;
        private List<BCDDevice> devices;

        /// <summary>
        /// The application that receives properties. It is set only by an identifier property, and
        /// it is null when the last identifier matched nothing, which makes NewProperty drop
        /// properties until a later identifier matches.
        /// </summary>
        private BCDApplication current;

        private VLLogger logger;

        internal BCDAllBootApplicationsPopulateAllProperties(IBCDStore bcdstore, List<BCDApplication> applications, List<BCDInherited> inheriteds, List<BCDDevice> devices)
        {
            this.bcdstore = bcdstore;
            this.inheriteds = inheriteds;
            this.applications = applications;
            this.devices = devices;

            this.current = null;

            this.logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        /// <summary>
        /// Only logs. The current field is not cleared here, so the target application changes only
        /// when an identifier property arrives.
        /// </summary>
        public void NewObject(string title)
        {
            // We cannot create objects until we have something we know how to key on.

            this.logger.LogDebugMessage("Ignoring new object requests for this pass.");
        }

        public void NewProperty(string name, string value)
        {
            try
            {
                // A null or empty name is skipped silently, without logging and without touching
                // current.
                if (string.IsNullOrEmpty(name))
                {
                    return;
                }

                if (name == "identifier")
                {
                    // Cleared first so a failed lookup leaves no target. The check further down
                    // then rejects this object's properties instead of adding them to the
                    // previously selected application.
                    this.current = null;

                    Guid? id = null;
                    string alias = string.Empty;

                    // The GUID form is tried before the alias form, and the first application
                    // whose Id or Alias equals it wins. A value that parses as neither returns
                    // with current still null.
                    if (BCDStoreReader.TryForObjectGuidValue(value, out id))
                    {
                        foreach (BCDApplication e in this.applications)
                        {
                            if (e.Id == id.Value)
                            {
                                this.current = e;
                                break;
                            }
                        }
                    }
                    else if (BCDStoreReader.TryForAliasValue(value, out alias))
                    {
                        foreach (BCDApplication e in this.applications)
                        {
                            if (e.Alias == alias)
                            {
                                this.current = e;
                                break;
                            }
                        }
                    }
                    else
                    {
                        this.logger.LogWarningMessage("Unrecognized boot application object identifier : " + value);
                        return;
                    }

                    if (this.current == null)
                    {
                        this.logger.LogWarningMessage("Failed to find a boot application for identifier : " + value);
                        return;
                    }

                    this.logger.LogDebugMessage("Found a boot application with identifier : " + value);
                    return;
                }

                // Reached for any non-identifier property while no application is selected,
                // including every property after an identifier that matched nothing.
                if (this.current == null)
                {
                    this.logger.LogErrorMessage("Boot application object property found before object was created : " + name + " " + value);
                    return;
                }

                if (name == "inherit")
                {
                    // Splitting on both space and comma; empty tokens from repeated
                    // separators are dropped by the split.
                    char[] sep = new char[] { ' ', ',' };
                    // For example, a value of "{a}, {b}" splits into the two tokens "{a}" and
                    // "{b}", and each is resolved and added separately.
                    string[] tokens = value.Split(sep, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string token in tokens)
                    {
                        Guid? id = null;
                        string alias = null;

                        // When the GUID parse succeeds, the || skips the alias parse, so alias
                        // stays null and only the Id test below can match. A token that fits
                        // neither form ends the whole call.
                        if (BCDStoreReader.TryForObjectGuidValue(token, out id) || BCDStoreReader.TryForAliasValue(token, out alias))
                        {
                            // We cannot process the inherits until all the objects types have been found.

                            IBCDInherited current = null;

                            // The local current shadows the field, and the first inherited entry
                            // that matches by Id or by Alias is taken.
                            foreach (BCDInherited e in this.inheriteds)
                            {
                                // An entry can match either by GUID or by alias; the alias test
                                // is only used when the token parsed as an alias.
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

                            // Returning here stops the remaining tokens of this value. Inherited
                            // objects already added for earlier tokens stay on the application.
                            if (current == null)
                            {
                                this.logger.LogWarningMessage("Failed to find an inherit object for identifier : " + token);
                                return;
                            }

                            this.current.AddInherited(current);
                            StringBuilder sb = new StringBuilder();
                            sb.Append("Added inherited object with id : ");
                            sb.Append(token);
                            sb.Append(" to application object with id : ");
                            
                            // The log label uses the alias when one is set, otherwise the Id in
                            // "B" format, which is 32 hex digits with hyphens inside braces.
                            if (!string.IsNullOrEmpty(this.current.Alias))
                            {
                                sb.Append(this.current.Alias);
                            }
                            else
                            {
                                sb.Append(this.current.Id.ToString("B"));
                            }
                            
                            this.logger.LogDebugMessage(sb.ToString());
                        }
                        else
                        {
                            this.logger.LogWarningMessage("Unrecognized inherit object identifier : " + token);
                            return;
                        }
                    }

                    return;
                }

                // Each of these is filled by exactly one branch of the chain below. Every branch
                // returns early when the name is unknown, so they are always assigned before use.
                uint type;
                string friendly;
                BCDElementFormat format;
                List<Tuple<uint, string, string>> specialdatatypes = null;

                // The element table is chosen by application type: legacy OS loader, memory
                // diagnostics, OS loader and resume each have their own, and every other type
                // falls through to the library table. The name must be a key of that table, and
                // its type code then gives the friendly name, format and special datatype values
                // used to build the element.
                if (this.current.ApplicationType == BCDApplicationType.NtLoader)
                {
                    if (!BCDLegacyOSLoaderElements.BCDName2Type.Keys.Contains(name))
                    {
                        this.logger.LogWarningMessage("Unrecognized legacy OS loader application property : " + name);
                        return;
                    }

                    type = BCDLegacyOSLoaderElements.BCDName2Type[name];
                    friendly = BCDLegacyOSLoaderElements.Elements[type].Item1;
                    format = BCDLegacyOSLoaderElements.Elements[type].Item2;
                    specialdatatypes = BCDLegacyOSLoaderElements.SpecialDatatypeValues;
                }
                else if (this.current.ApplicationType == BCDApplicationType.MemoryDiagnostics)
                {
                    if (!BCDMemoryDiagnosticsElements.BCDName2Type.Keys.Contains(name))
                    {
                        this.logger.LogWarningMessage("Unrecognized memory diagnostics application property : " + name);
                        return;
                    }

                    type = BCDMemoryDiagnosticsElements.BCDName2Type[name];
                    friendly = BCDMemoryDiagnosticsElements.Elements[type].Item1;
                    format = BCDMemoryDiagnosticsElements.Elements[type].Item2;
                    specialdatatypes = BCDMemoryDiagnosticsElements.SpecialDatatypeValues;
                }
                else if (this.current.ApplicationType == BCDApplicationType.OSLoader)
                {
                    if (!BCDOSLoaderElements.BCDName2Type.Keys.Contains(name))
                    {
                        this.logger.LogWarningMessage("Unrecognized OS loader application property : " + name);
                        return;
                    }

                    type = BCDOSLoaderElements.BCDName2Type[name];
                    friendly = BCDOSLoaderElements.Elements[type].Item1;
                    format = BCDOSLoaderElements.Elements[type].Item2;
                    specialdatatypes = BCDOSLoaderElements.SpecialDatatypeValues;
                }
                else if (this.current.ApplicationType == BCDApplicationType.Resume)
                {
                    if (!BCDResumeElements.BCDName2Type.Keys.Contains(name))
                    {
                        this.logger.LogWarningMessage("Unrecognized resume application property : " + name);
                        return;
                    }

                    type = BCDResumeElements.BCDName2Type[name];
                    friendly = BCDResumeElements.Elements[type].Item1;
                    format = BCDResumeElements.Elements[type].Item2;
                    specialdatatypes = BCDResumeElements.SpecialDatatypeValues;
                }
                else
                {
                    if (!BCDLibraryElements.BCDName2Type.Keys.Contains(name))
                    {
                        this.logger.LogWarningMessage("Unrecognized BCD store property : " + name);
                        return;
                    }

                    type = BCDLibraryElements.BCDName2Type[name];
                    friendly = BCDLibraryElements.Elements[type].Item1;
                    format = BCDLibraryElements.Elements[type].Item2;
                    specialdatatypes = BCDLibraryElements.SpecialDatatypeValues;
                }

                // The store and the three shared lists are passed on together with the format and
                // special values. A null result is logged and the property is dropped.
                IBCDElement element = BCDStoreReader.BuildElementFor(this.bcdstore, type, friendly, value, format, this.applications, this.inheriteds, this.devices, specialdatatypes);

                if (element == null)
                {
                    this.logger.LogWarningMessage("Failed to build BCD store element for  : " + value);
                    return;
                }

                // These are top level element so they can just be added.

                this.current.Properties.Add(element);

                StringBuilder sb2 = new StringBuilder();

                sb2.Append("Added new property with friendly name : ");
                sb2.Append(friendly);
                sb2.Append(" and datattype : ");
                sb2.Append(type.ToString());
                sb2.Append(" and value : ");
                sb2.Append(value);
                sb2.Append(" to application object with identifier : ");

                if (!string.IsNullOrEmpty(this.current.Alias))
                {
                    sb2.Append(this.current.Alias);
                }
                else
                {
                    sb2.Append(this.current.Id.ToString("B"));
                }

                this.logger.LogDebugMessage(sb2.ToString());
            }
            catch (TelriRoException)
            {
                // Exceptions of the project's own type pass through unchanged, and throw keeps
                // their stack trace. Any other exception is wrapped with a message naming this
                // step.
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Processing a boot application object property.", e);
            }
        }
    }
}
