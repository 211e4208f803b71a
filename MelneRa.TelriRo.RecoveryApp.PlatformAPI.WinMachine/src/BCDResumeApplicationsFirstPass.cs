/*
 * Registers resume applications in the shared applications list using only each object's
 * identifier. NewObject creates a BCDResumeApplication in the current field, holding the store and
 * title. The "identifier" property that follows sets its GUID and adds it unless an application
 * with that Id is already listed. All other properties are left for a later pass.
 */
using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    internal class BCDResumeApplicationsFirstPass : IBCDStoreProcessor
    {
        IBCDStore bcdstore;
        List<BCDApplication> applications;
        BCDApplication current;
        VLLogger logger;

        internal BCDResumeApplicationsFirstPass(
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
                // Replaces any earlier object that never received an identifier; only NewProperty
                // adds to the list.
                current = new BCDResumeApplication();

                current.BCDStore = bcdstore;
                current.FriendlyName = title;

                logger.LogDebugMessage("Created a new resume application object with friendly name : " + title);
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Creating a new resume application object in the BCD store.",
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

                // A property with no preceding NewObject has nothing to attach to, so it is logged
                // and dropped.
                if (current == null)
                {
                    logger.LogErrorMessage("Resume application object property found before object was created : " + name + " " + value);

                    return;
                }

                Guid? id;

                // Alias values are not accepted; only a GUID identifier registers the object.
                if (BCDStoreReader.TryForObjectGuidValue(value, out id))
                {
                    current.Id = id.Value;

                    bool found = false;

                    // The Id check runs over the whole list whatever the application type; on a
                    // match the listed object stays and current is not added.
                    foreach (BCDApplication app in applications)
                    {
                        if (app.Id == current.Id)
                        {
                            logger.LogDebugMessage("Resume application object found for identifier : " + value);

                            found = true;

                            break;
                        }
                    }

                    if (!found)
                    {
                        applications.Add(current);

                        logger.LogDebugMessage("New resume application object added for identifier : " + value);
                    }
                }
                else
                {
                    logger.LogWarningMessage("Unrecognized resume application object identifier : " + value);
                }
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Processing a resume application object property.",
                    ex
                    );
            }
        }
    }
}
