/*
 * Creates the legacy loader and memory diagnostics applications, which are recognized only by
 * their well-known identifiers, and adds them to the applications list. NewObject does nothing.
 * Each "identifier" property is resolved to both an alias and a GUID through the wellknownids
 * table, and an object of the matching type is built and added only when both are known. Every
 * other property is ignored in this pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    internal class BCDOtherBootApplicationsFirstPass : IBCDStoreProcessor
    {
        IBCDStore bcdstore;
        List<BCDApplication> applications;
        BCDApplication current;
        /// <summary>
        /// Maps each alias this pass handles to its GUID; {legacy} and {ntldr} share one GUID, so
        /// either alias gives the same Id.
        /// </summary>
        SortedList<string, Guid> wellknownids;
        VLLogger logger;

        internal BCDOtherBootApplicationsFirstPass(
            IBCDStore bcdstore,
            List<BCDApplication> applications
            )
        {
            this.bcdstore = bcdstore;
            this.applications = applications;

            current = null;

            wellknownids = new SortedList<string, Guid>();

            wellknownids.Add("{memdiag}", Guid.Parse("{B2721D73-1DB4-4C62-BF78-C548A880142D}"));
            wellknownids.Add("{legacy}", Guid.Parse("{466F5A88-0AF2-4F76-9038-095B170DC21C}"));
            wellknownids.Add("{ntldr}", Guid.Parse("{466F5A88-0AF2-4F76-9038-095B170DC21C}"));

            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        /// <summary>
        /// The object type depends on the identifier, so creation waits until NewProperty sees it.
        /// </summary>
        public void NewObject(string title)
        {
            logger.LogDebugMessage("Deferring object creation until we have an identifier.");
        }

        public void NewProperty(string name, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(name)) return;

                if (name == "identifier")
                {
                    // Cleared so that an identifier which builds nothing does not leave the
                    // previous object as the target.
                    current = null;

                    #region Resolve Target...

                    Guid? id = null;
                    string alias = string.Empty;

                    // Here the alias form is tried first, the reverse of the other passes. An
                    // alias that is not in the table leaves id null, so nothing is built.
                    if (BCDStoreReader.TryForAliasValue(value, out alias))
                    {
                        if (wellknownids.Keys.Contains(alias))
                        {
                            id = wellknownids[alias];
                        }
                    }
                    else if (BCDStoreReader.TryForObjectGuidValue(value, out id))
                    {
                        // Keys are walked in sorted order and the first match wins, so with the
                        // default string comparer the GUID shared by {legacy} and {ntldr} resolves
                        // to "{legacy}"; both aliases build the same loader type.
                        foreach (string key in wellknownids.Keys)
                        {
                            if (wellknownids[key] == id.Value)
                            {
                                alias = key;

                                break;
                            }
                        }
                    }
                    else
                    {
                        logger.LogWarningMessage("Unrecognized boot application identifier : " + value);

                        return;
                    }

                    #endregion

                    #region Build Object for Target...

                    // Both parts must be known: an alias from the table brings its GUID, and a
                    // GUID from the table brings its alias.
                    if (!string.IsNullOrEmpty(alias) && id.HasValue)
                    {
                        string message = string.Empty;

                        if (alias == "{ntldr}" || alias == "{legacy}")
                        {
                            current = new BCDLegacyOSLoaderApplication();

                            message = "Created a legacy loader application for identifier " + value;
                        }
                        else if (alias == "{memdiag}")
                        {
                            current = new BCDMemoryDiagnosticsApplication();

                            message = "Created a memory diagnostics application for identifier " + value;
                        }
                        else
                        {
                            logger.LogDebugMessage("Ignoring this application type on this pass.");

                            return;
                        }

                        current.BCDStore = bcdstore;
                        current.Id = id.Value;
                        current.Alias = alias;

                        // No check for an existing entry is made here, so each qualifying
                        // identifier line adds another object.
                        applications.Add(current);

                        logger.LogDebugMessage(message);
                    }
                    #endregion
                }
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Processing a boot application object property.",
                    ex
                    );
            }
        }
    }
}
