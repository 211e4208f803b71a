/*
 * Builds the list of inherited-settings objects from a stream of object and property callbacks,
 * giving each object its GUID or alias but reading no other properties. NewObject starts a fresh
 * BCDInherited, holding the store and title, in the shared current field. NewProperty acts only on
 * the "identifier" property: it fills in Id and Alias, adds the object to the caller's inheriteds
 * list unless one with the same key is already there, and then sets a datatype. Later passes look
 * objects up in that list by Id or Alias, so an object whose identifier is never seen here cannot
 * be found by them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    internal class BCDInheritedFirstPass : IBCDStoreProcessor
    {
        IBCDStore bcdstore;
        List<BCDInherited> inheriteds;
        BCDInherited current;
        /// <summary>
        /// Maps well-known alias strings to their fixed GUIDs, so an object given in either form
        /// ends up with both Id and Alias set.
        /// </summary>
        SortedList<string, Guid> wellknownids;
        /// <summary>
        /// Datatype for each well-known alias, keyed by the same strings as wellknownids; this
        /// table is checked before any datatype taken from the friendly name.
        /// </summary>
        SortedList<string, uint> wellknowndatatypes;
        VLLogger logger;

        /// <summary>
        /// The inheriteds list belongs to the caller and is filled in place, so the same instance
        /// can be handed to later passes.
        /// </summary>
        internal BCDInheritedFirstPass(
            IBCDStore bcdstore,
            List<BCDInherited> inheriteds
            )
        {
            this.bcdstore = bcdstore;
            this.inheriteds = inheriteds;

            current = null;

            wellknownids = new SortedList<string, Guid>();
            wellknowndatatypes = new SortedList<string, uint>();

            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");

            wellknownids.Add("{emssettings}", Guid.Parse("{0CE4991B-E6B3-4B16-B23C-5E0D9250E5D9}"));
            wellknownids.Add("{resumeloadersettings}", Guid.Parse("{1AFA9C49-16AB-4A5C-901B-212802DA9460}"));
            wellknownids.Add("{dbgsettings}", Guid.Parse("{4636856E-540F-4170-A130-A84776F4C654}"));
            wellknownids.Add("{badmemory}", Guid.Parse("{5189B25C-5558-4BF2-BCA4-289B11BD29E2}"));
            wellknownids.Add("{bootloadersettings}", Guid.Parse("{6EFB52BF-1766-41DB-A6B3-0EE5EFF72BD7}"));
            wellknownids.Add("{globalsettings}", Guid.Parse("{7EA2E1AC-2E61-4728-AAA3-896D9D0A9F0E}"));
            wellknownids.Add("{hypervisorsettings}", Guid.Parse("{7FF607E0-4395-11DB-B0DE-0800200C9A66}"));

            wellknowndatatypes.Add("{emssettings}", 0x20200000);
            wellknowndatatypes.Add("{resumeloadersettings}", 0x20210004);
            wellknowndatatypes.Add("{dbgsettings}", 0x20200000);
            wellknowndatatypes.Add("{badmemory}", 0x20200000);
            wellknowndatatypes.Add("{bootloadersettings}", 0x20210003);
            wellknowndatatypes.Add("{globalsettings}", 0x20200000);
            wellknowndatatypes.Add("{hypervisorsettings}", 0x20210003);
        }

        public void NewObject(string title)
        {
            try
            {
                // Replaces any earlier object; an object whose identifier never arrives is simply
                // dropped, since only NewProperty adds to the list.
                current = new BCDInherited();

                current.BCDStore = bcdstore;
                current.FriendlyName = title;

                logger.LogDebugMessage("Created a new inherit object with friendly name : " + title);
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Creating a new inherit object in the BCD store.",
                    ex
                    );
            }
        }

        public void NewProperty(string name, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(name)) return;

                // Every other property is left for a later pass.
                if (name != "identifier")
                {
                    logger.LogDebugMessage("Ignoring properties other than identifier for this pass.");

                    return;
                }

                // Guards against an identifier that arrives before any NewObject call.
                if (current == null)
                {
                    logger.LogErrorMessage("Inherit object property found before object was created : " + name + " " + value);

                    return;
                }

                Guid? id;
                string alias;

                // The GUID form is tried before the alias form. A GUID equal to a well-known id
                // also picks up that alias, e.g. the {dbgsettings} GUID gives Alias
                // "{dbgsettings}" and then its datatype from the table.
                if (BCDStoreReader.TryForObjectGuidValue(value, out id))
                {
                    current.Id = id.Value;

                    foreach (string key in wellknownids.Keys)
                    {
                        if (id.Value == wellknownids[key])
                        {
                            current.Alias = key;

                            break;
                        }
                    }

                    bool found = false;

                    // In this branch duplicates are found by Id; when one is found, the list keeps
                    // the earlier object and current is not added.
                    foreach (BCDInherited inherited in inheriteds)
                    {
                        if (inherited.Id == current.Id)
                        {
                            logger.LogDebugMessage("Found inherited object with identifier : " + current.Id.ToString("B"));

                            found = true;

                            break;
                        }
                    }

                    if (!found)
                    {
                        inheriteds.Add(current);

                        logger.LogDebugMessage("Adding new inherited object with identifier : " + current.Id.ToString("B"));
                    }
                }
                else if (BCDStoreReader.TryForAliasValue(value, out alias))
                {
                    // An alias with no entry in wellknownids leaves Id at the new object's
                    // starting value, so such objects can be matched by Alias only.
                    current.Alias = alias;

                    if (wellknownids.Keys.Contains(alias))
                    {
                        current.Id = wellknownids[alias];
                    }

                    bool found = false;

                    // In this branch duplicates are found by Alias instead of Id.
                    foreach (BCDInherited inherited in inheriteds)
                    {
                        if (inherited.Alias == alias)
                        {
                            logger.LogDebugMessage("Found inherited object with identifier : " + alias);

                            found = true;

                            break;
                        }
                    }

                    if (!found)
                    {
                        inheriteds.Add(current);

                        logger.LogDebugMessage("Adding new inherited object with identifier : " + alias);
                    }
                }
                else
                {
                    // Returning here skips the datatype step, and the object stays out of the
                    // list.
                    logger.LogWarningMessage("Failed to parse a BCD object identifier for : " + value);

                    return;
                }

                // The datatype is chosen in this order: the well-known table for a known alias,
                // then a datatype written in the friendly name, then the default at the bottom.
                if (!string.IsNullOrEmpty(current.Alias) &&
                    wellknowndatatypes.Keys.Contains(current.Alias)
                    )
                {
                    current.Datatype = wellknowndatatypes[current.Alias];

                    logger.LogDebugMessage("Set inherited object datatype to : " + current.Datatype.ToString("x8"));
                }
                else
                {
                    // For example, the friendly name "Custom settings (12345678)" matches, the
                    // group captures "12345678", and the parse below reads it as hex, giving
                    // 0x12345678. A name with no such suffix takes the default instead.
                    Match match = regexCustomInherited.Match(current.FriendlyName);

                    if (match.Success)
                    {
                        string datatypevalue = string.Empty;

                        // A successful match always fills this group, so the check only guards the
                        // read.
                        if (match.Groups["datatype"].Captures.Count > 0)
                        {
                            datatypevalue = match.Groups["datatype"].Captures[0].Value;
                        }

                        uint datatype;

                        if (!string.IsNullOrEmpty(datatypevalue) &&
                            uint.TryParse(
                                datatypevalue,
                                System.Globalization.NumberStyles.HexNumber,
                                System.Globalization.CultureInfo.CurrentCulture,
                                out datatype
                                )
                            )
                        {
                            current.Datatype = datatype;

                            logger.LogDebugMessage("Set inherited object datatype to : " + current.Datatype.ToString("x8"));
                        }
                    }
                    else
                    {
                        current.Datatype = 0x20200000;

                        logger.LogDebugMessage("Set inherited object datatype to default : " + current.Datatype.ToString("x8"));
                    }
                }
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

        /// <summary>
        /// Matches a name made of letters and whitespace that ends in exactly eight digits in
        /// parentheses, with optional trailing whitespace; the digits form the named group read
        /// above.
        /// </summary>
        static Regex regexCustomInherited = new Regex(@"^[A-Za-z\s]+\((?<datatype>[0-9]{8})\)\s*$");
    }
}
