using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// The BCD boot manager application class provides an implementation of a BCD boot manager application.
    /// </summary>
    public class BCDBootManagerApplication : BCDApplication, IBCDBootManagerApplication
    {
        #region Private member variables

        /// <summary>
        /// Datatype for BCD boot manager application.
        /// </summary>
        private static uint bcdBootManagerApplicationDatatype = 0x10100002;
        #endregion

        #region Constructors and Property Accessors

        /// <summary>
        /// Creates an empty BCD boot manager application.
        /// </summary>
        public BCDBootManagerApplication()
            : base()
        {
            // The boot manager uses a different datatype from the 0x102000xx application entries.
            this.Datatype = bcdBootManagerApplicationDatatype;
        }

        /// <summary>
        /// Creates a BCD boot manager application element.
        /// </summary>
        /// <param name="bcdstore">Associated BCD store.</param>
        /// <param name="friendlyName">Friendly name for element.</param>
        /// <param name="id">Identifier for element.</param>
        /// <param name="alias">Alias for element.</param>
        public BCDBootManagerApplication(IBCDStore bcdstore, string friendlyName, Guid id, string alias)
            : base(bcdstore, friendlyName, id, alias, bcdBootManagerApplicationDatatype)
        {
        }

        /// <summary>
        /// Gets the sorted list of property datatypes supported by the BCD boot manager application.
        /// </summary>
        /// <returns>Sorted list of property datatypes supported by the BCD boot manager application.</returns>
        public override SortedList<uint, Tuple<string, BCDElementFormat>> SupportedProperties
        {
            // This returns the shared static table of library entries plus boot manager entries.
            get { return (BCDBootManagerElements.Elements); }
        }

        /// <summary>
        /// Gets the boot manager OS loader associated with the {current} alias identifier under the OS loader section.
        /// </summary>
        /// <returns>BCD store OS loader associated with the {current} alias identifier under the OS loader section.</returns>
        public IBCDApplication Current
        {
            // The store's OS loaders are searched for the one whose alias is exactly "{current}";
            // the first match wins.
            get
            {
                BCDOSLoaderApplication current = null;

                // Without a store there is nothing to search, so null is returned.
                if (BCDStore == null)
                {
                    return (current);
                }

                IBCDApplication[] osloaders = BCDStore.GetOSLoaders();
                foreach (IBCDApplication osloader in osloaders)
                {
                    BCDOSLoaderApplication bcdosloader = osloader as BCDOSLoaderApplication;
                    if (bcdosloader != null && bcdosloader.Alias == "{current}")
                    {
                        current = bcdosloader;
                        break;
                    }
                }

                return (current);
            }
        }

        /// <summary>
        /// Gets the boot manager default OS loader associated with the {default} alias identifier under the boot loader section.
        /// </summary>
        /// <returns>BCD store default OS loader associated with the {default} alias identifier under the boot loader section.</returns>
        public IBCDApplication Default
        {
            get
            {
                IBCDApplication defaultosloader = null;

                try
                {
                    // 0x23000003 is the "Default object" entry in the boot manager element table.
                    IBCDElement element = PropertyForDatatype(0x23000003);
                    if (element != null)
                    {
                        BCDObjectElement objectelement = element as BCDObjectElement;
                        if (objectelement != null)
                        {
                            // The object is found again by Id in the store, so if that Id is not
                            // in the store the result is null.
                            defaultosloader = ApplicationForId(objectelement.Value.Id);
                        }
                    }

                    return (defaultosloader);
                }
                catch (TelriRoException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    throw new UnexpectedExceptionCaughtException(
                        "Fetching default OS loader from BCD store boot manager.", exception);
                }
            }
        }

        /// <summary>
        /// Gets the boot manager resume application associated with the {resumeloadersettings} alias identifier under
        /// the resume loader section.
        /// </summary>
        /// <returns>BCD store resume application associated with the {resumeloadersettings} alias identifier under
        /// the resume loader section.</returns>
        public IBCDApplication Resume
        {
            get
            {
                IBCDApplication resume = null;

                try
                {
                    // 0x23000006 is the "Resume application" entry in the boot manager element
                    // table.
                    IBCDElement element = PropertyForDatatype(0x23000006);
                    if (element != null)
                    {
                        BCDObjectElement objectelement = element as BCDObjectElement;
                        if (objectelement != null)
                        {
                            // The result can be any application with a matching Id; its type is
                            // not checked.
                            resume = ApplicationForId(objectelement.Value.Id);
                        }
                    }

                    return (resume);
                }
                catch (TelriRoException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    throw new UnexpectedExceptionCaughtException("Fetching resume application from BCD store boot manager.",
                        exception);
                }
            }
        }

        /// <summary>
        /// Gets the boot manager boot sequence OS loaders from the boot sequence section or display order section,
        /// whichever exists.
        /// </summary>
        /// <returns>BCD store boot sequence OS loaders from the boot sequence section or display order section,
        /// whichever exists.</returns>
        public IBCDApplication[] BootSequence
        {
            get
            {
                IBCDApplication[] bootsequence = null;

                try
                {
                    List<IBCDApplication> bootsequencelist = new List<IBCDApplication>();

                    // 0x24000001 (display order) is read first, and 0x24000002 (boot sequence) is
                    // used only when display order is absent, even though the summary names them
                    // the other way round.
                    IBCDElement element = PropertyForDatatype(0x24000001);
                    if (element == null)
                    {
                        element = PropertyForDatatype(0x24000002);
                    }
                    if (element != null)
                    {
                        IBCDObjectListElement objectlistelement = element as IBCDObjectListElement;
                        if (objectlistelement != null)
                        {
                            IBCDObject[] objects = objectlistelement.Value;
                            foreach (IBCDObject obj in objects)
                            {
                                // List entries that are not OS loaders are skipped without notice,
                                // so the result can be shorter than the stored list.
                                BCDOSLoaderApplication bcdosloader = obj as BCDOSLoaderApplication;
                                if (bcdosloader != null)
                                {
                                    bootsequencelist.Add(bcdosloader);
                                }
                            }
                        }
                    }

                    // An empty array is returned, never null, when neither element is present.
                    bootsequence = new IBCDApplication[bootsequencelist.Count];
                    bootsequencelist.CopyTo(bootsequence);
                }
                catch (TelriRoException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    throw new UnexpectedExceptionCaughtException(
                        "Fetching the boot sequence from the BCD store boot manager.", exception);
                }

                return (bootsequence);
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Clone a BCD boot manager application.
        /// </summary>
        /// <returns>Deep clone copy of BCD boot manager application.</returns>
        public override IBCDApplication Clone()
        {
            BCDBootManagerApplication bcdbootmanagerapplicationclone = null;
            try
            {
                // Create a new BCD boot manager application.
                bcdbootmanagerapplicationclone = new BCDBootManagerApplication(BCDStore, FriendlyName, this.Id, this.Alias);

                // Clone inherited property collections.
                foreach (IBCDInherited inherit in Inherits)
                {
                    bcdbootmanagerapplicationclone.AddInherited(inherit.Clone());
                }

                // Clone properties.
                foreach (IBCDElement property in Properties)
                {
                    bcdbootmanagerapplicationclone.AddProperty(property.Clone());
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new TelriRoException("Failed to clone a BCDBootManagerException.", exception);
            }

            return (bcdbootmanagerapplicationclone);
        }

        /// <summary>
        /// Set the boot sequence.
        /// </summary>
        /// <param name="applicationIds">Application identifiers in boot sequence order.</param>
        public void SetBootSequence(List<Guid> applicationIds)
        {
            try
            {
                // Can only set boot sequence if underlying BCD store.
                if (this.BCDStore == null)
                {
                    throw new TelriRoException("Attempted to set BCD store boot order on boot manager with no associated BCD store.");
                }

                // Check for valid application identifier and valid OS load application.
                List<BCDOSLoaderApplication> applicationlist = new List<BCDOSLoaderApplication>();
                // Every identifier is checked before anything changes, so an unknown or non-loader
                // Id leaves the entry unmodified.
                foreach (Guid applicationid in applicationIds)
                {
                    IBCDApplication application = this.ApplicationForId(applicationid);
                    if (application == null)
                    {
                        throw new TelriRoException(
                            "Attempted to set BCD store boot order with an application that is not in the BCD store.");
                    }

                    BCDOSLoaderApplication bcdosloaderapplication = application as BCDOSLoaderApplication;
                    if (bcdosloaderapplication == null)
                    {
                        throw new TelriRoException(
                            "Attempted to set BCD store boot order with an application that is not an OS loader.");
                    }
                    applicationlist.Add(bcdosloaderapplication);
                }

                // Set current alias identifier to first OS loader in boot sequence.
                BCDOSLoaderApplication currentosloader = Current as BCDOSLoaderApplication;
                // applicationIds[0] assumes at least one Id; an empty list fails here and is
                // wrapped as an unexpected exception.
                BCDOSLoaderApplication firstosloader =
                    ApplicationForId(applicationIds[0]) as BCDOSLoaderApplication;
                if (currentosloader != null)
                {
                    // The "{current}" alias is moved only when it belongs to a different loader,
                    // so only one loader holds it.
                    if (currentosloader.Id != firstosloader.Id)
                    {
                        currentosloader.Alias = String.Empty;
                        firstosloader.Alias = "{current}";
                    }
                }
                else
                {
                    firstosloader.Alias = "{current}";
                }

                // Set default property to first OS loader in boot sequence.
                // If the element exists but is not an object element, remove it and re-add it.
                IBCDElement element = PropertyForDatatype(0x23000003);
                BCDObjectElement defaultelement = null;
                // An existing element of the wrong kind is removed so that an object element can
                // be added in its place.
                if (element != null)
                {
                    defaultelement = element as BCDObjectElement;
                    if (defaultelement == null)
                    {
                        RemoveProperty(element);
                    }
                }

                if (defaultelement == null)
                {
                    // A new default element already points at the first loader, so the check below
                    // does nothing in that case.
                    defaultelement = new BCDObjectElement(BCDStore, 0x23000003, "{default}", firstosloader);
                    AddProperty(defaultelement);
                }

                // ...and if it has not been set to be the first OS load application...
                if (firstosloader.Id != defaultelement.Value.Id)
                {
                    // ...set it to the first OS loader application.
                    defaultelement.Value = firstosloader;
                }

                // Set the boot sequence; if element exists but is not an object list, remove it and re-add it.
                element = PropertyForDatatype(0x24000002);
                BCDObjectListElement bootsequenceelement = null;
                if (element != null)
                {
                    bootsequenceelement = element as BCDObjectListElement;
                    if (bootsequenceelement == null)
                    {
                        RemoveProperty(element);
                    }
                }

                if (bootsequenceelement == null)
                {
                    bootsequenceelement = new BCDObjectListElement(BCDStore, 0x24000002, "bootsequence");
                    AddProperty(bootsequenceelement);
                }

                // ...clear the old list, then for every OS loader application in the boot sequence, add it to the boot sequence list.
                foreach (IBCDObject oldobject in bootsequenceelement.Value)
                {
                    bootsequenceelement.RemoveObject(oldobject);
                }
                foreach (BCDOSLoaderApplication bcdosloaderapplication in applicationlist)
                {
                    bootsequenceelement.AddObject(bcdosloaderapplication);
                }

                // Set the display order; if element exists but is not an object list, remove it and re-add it.
                element = PropertyForDatatype(0x24000001);
                BCDObjectListElement displayorderelement = null;
                if (element != null)
                {
                    displayorderelement = element as BCDObjectListElement;
                    if (displayorderelement == null)
                    {
                        RemoveProperty(element);
                    }
                }

                if (displayorderelement == null)
                {
                    displayorderelement = new BCDObjectListElement(BCDStore, 0x24000001, "displayorder");
                    AddProperty(displayorderelement);
                }

                // ...clear the old list, then for every OS loader application in the boot sequence, add it to the display order list.
                foreach (IBCDObject oldobject in displayorderelement.Value)
                {
                    displayorderelement.RemoveObject(oldobject);
                }
                foreach (BCDOSLoaderApplication bcdosloaderapplication in applicationlist)
                {
                    displayorderelement.AddObject(bcdosloaderapplication);
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException("Setting BCD store OS loader boot order.", exception);
            }
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Check whether a property is supported by the BCD boot manager application.
        /// </summary>
        /// <param name="property">Property element to check for support.</param>
        /// <returns>True if the property is supported by the application, else False.</returns>
        internal override bool IsPropertyAllowed(IBCDElement property)
        {
            bool isallowed = false;

            try
            {
                // Only the datatype key is tested, against the combined table of library and boot
                // manager entries.
                isallowed = SupportedProperties.Keys.Contains(property.Datatype);
            }
            catch (Exception exception)
            {
                TelriRoException ipe = new TelriRoException(
                    "Failed to find an element datatype in the BCD Boot Manager Application supported properties list.",
                    exception);
                ObservableImpl.NotifyOnError(ipe);
                throw ipe;
            }

            return (isallowed);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Get the application for a specific application identifier.
        /// </summary>
        /// <param name="id">Application identifier.</param>
        /// <returns>Application for a specific application identifier, or null.</returns>
        private IBCDApplication ApplicationForId(Guid id)
        {
            IBCDApplication application = null;

            try
            {
                // Without a store the result is null, which callers treat as "not found".
                if (this.BCDStore != null)
                {
                    IBCDApplication[] applications = this.BCDStore.GetApplications();
                    foreach (IBCDApplication app in applications)
                    {
                        // Entries that are not BCDApplication are skipped; the first one with a
                        // matching Id is returned.
                        BCDApplication bcdapp = app as BCDApplication;
                        if (bcdapp != null && bcdapp.Id == id)
                        {
                            application = bcdapp;
                            break;
                        }
                    }
                }

                return (application);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException("Fetching BCD store application for id.", exception);
            }
        }
        #endregion
    }
}
