/*
 * Registers OS loader applications in the shared applications list from object and property
 * callbacks, using only each object's identifier. NewObject creates a BCDOSLoaderApplication in
 * the current field, holding the store and title. The "identifier" property that follows gives it
 * its GUID and adds it unless an application with that Id is already listed. All other properties
 * are skipped in this pass.
 */
using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    internal class BCDOSLoadersFirstPass : IBCDStoreProcessor
    {
        IBCDStore bcdstore;
        List<BCDApplication> applications;
        BCDApplication current;
        VLLogger logger;

        internal BCDOSLoadersFirstPass(
            IBCDStore bcdstore,
            List<BCDApplication> applications
            )
        {
            this.bcdstore = bcdstore;
            this.applications = applications;

            current = null;

            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        public void NewObject(string title)
        {
            try
            {
                // The new object is held only in current until its identifier arrives; a later
                // NewObject replaces it.
                current = new BCDOSLoaderApplication();

                current.BCDStore = bcdstore;
                current.FriendlyName = title;

                logger.LogDebugMessage("Created new OS loader with friendly name : " + title);
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Creating a new OS loader object in the BCD store.",
                    ex
                    );
            }
        }

        public void NewProperty(string name, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(name)) return;

                if (name != "identifier")
                {
                    logger.LogDebugMessage("Ignoring properties other than identifier for this pass.");

                    return;
                }

                // An identifier seen before any NewObject call is logged and dropped.
                if (current == null)
                {
                    logger.LogErrorMessage("OS loader object property found before object was created : " + name + " " + value);

                    return;
                }

                Guid? id;

                // Only the GUID form is accepted here; an alias value is logged as unrecognized
                // and the object is never added.
                if (BCDStoreReader.TryForObjectGuidValue(value, out id))
                {
                    current.Id = id.Value;

                    bool found = false;

                    // Duplicates are found by Id across everything the list already holds, of any
                    // application type. On a match the listed object keeps its place and current
                    // is not added.
                    foreach (BCDApplication app in applications)
                    {
                        if (app.Id == current.Id)
                        {
                            logger.LogDebugMessage("Found an OS loader object for identifier : " + value);

                            found = true;

                            break;
                        }
                    }

                    if (!found)
                    {
                        applications.Add(current);

                        logger.LogDebugMessage("Added a new OS loader object for identifier : " + value);
                    }
                }
                else
                {
                    logger.LogWarningMessage("Unrecognized OS loader object identifier : " + value);
                }
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Processing an OS loader property.",
                    ex
                    );
            }
        }
    }
}
