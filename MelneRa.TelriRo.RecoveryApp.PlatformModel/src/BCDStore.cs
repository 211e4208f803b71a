using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// This class implements the IBCDStore interface.
    /// </summary>
    public class BCDStore : IBCDStore, IObservable<IBCDStore>
    {
        /// <summary>
        /// A reference to the owning machine
        /// </summary>
        private IMachine machine;

        /// <summary>
        /// Gets the file system path to the XML file (without its .xml extension) that contains the data for this BCD store
        /// </summary>
        private string filePath;

        /// <summary>
        /// A list of the BCD applications in the store
        /// </summary>
        private List<IBCDApplication> applications;

        /// <summary>
        /// The implementation of the observable methods
        /// </summary>
        private Common.ObservableImpl<IBCDStore> observableImpl;

        /// <summary>
        /// Default Constructor - so that we can serialize
        /// </summary>
        public BCDStore()
        {
            // Parameterless constructor for serialization. The machine is left null and is set
            // later through the internal Machine setter; until then GetOSLoadersOtherThanRecovery
            // returns an empty array.
            this.machine = null;
            this.filePath = String.Empty;
            this.applications = new List<IBCDApplication>();
            this.observableImpl = new MelneRa.TelriRo.Common.ObservableImpl<IBCDStore>();
        }

        /// <summary>
        /// Constructs a new instance of this class with default settings
        /// </summary>
        /// <param name="machine">The owning machine</param>
        /// <param name="filePath">The path to the XML file containing the BCD store.</param>
        public BCDStore(IMachine machine, string filePath)
        {
            this.machine = machine;
            this.filePath = filePath;
            this.applications = new List<IBCDApplication>();
            this.observableImpl = new MelneRa.TelriRo.Common.ObservableImpl<IBCDStore>();
        }

        /// <summary>
        /// (Required) Gets the owning machine for the BCD store. Note that this member is
        /// ignored in serialization and is repopulated when the model is deserialized.
        /// </summary>
        public IMachine Machine { get { return this.machine; } internal set { this.machine = value; } }

        /// <summary>
        /// Gets the file system path to the XML file (without its .xml extension) that contains the data for this BCD store
        /// </summary>
        public string FilePath
        {
            get
            {
                return this.filePath;
            }

            set
            {
                // Observers are notified only on a real change; assigning the same path again
                // raises no event.
                if (this.filePath != value)
                {
                    this.filePath = value;
                    this.observableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// (Required) Gets the BCDBootManagerApplication that owns the BCD store
        /// </summary>
        public IBCDBootManagerApplication BootManager
        {
            get
            {
                // Returns the first application whose alias is "{bootmgr}", or null if none
                // exists. It is also null when that application does not implement
                // IBCDBootManagerApplication.
                IBCDBootManagerApplication result = null;
                foreach (IBCDApplication application in this.applications)
                {
                    BCDApplication app = application as BCDApplication;
                    if ((app != null) && (app.Alias == "{bootmgr}"))
                    {
                        result = app as IBCDBootManagerApplication;
                        break;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a 0 or more element array of the Boot Manager, and loaders. 
        /// Implementor Note: This exists for UI access.
        /// </summary>
        public IBCDApplication[] GetApplications()
        {
            // Null entries are filtered out, so the result always holds non-null items and is
            // never null itself. An empty store yields a zero-length array.
            IBCDApplication[] results = null;

            try
            {
                List<IBCDApplication> list = new List<IBCDApplication>();
                foreach (IBCDApplication application in this.applications)
                {
                    if (application != null)
                    {
                        list.Add(application);
                    }
                }

                if (list.Count > 0)
                {
                    results = new IBCDApplication[list.Count];
                    list.CopyTo(results);
                }
                else
                {
                    results = new IBCDApplication[0];
                }
            }
            catch (Exception ex)
            {
                throw new TelriRoException("Failed to get list of applications from the BCD store.", ex);
            }

            return results;
        }

        /// <summary>
        /// Gets a 0 or more element array of BCD applications of type OSLoader from the store
        /// </summary>
        public IBCDApplication[] GetOSLoaders()
        {
            IBCDApplication[] results = null;

            try
            {
                List<IBCDApplication> list = new List<IBCDApplication>();
                foreach (IBCDApplication application in this.applications)
                {
                    // A null entry in the list would throw here and be wrapped as
                    // UnexpectedExceptionCaughtException; GetApplications filters nulls but this
                    // method does not.
                    if (application.ApplicationType == BCDApplicationType.OSLoader)
                    {
                        list.Add(application);
                    }
                }

                results = new IBCDApplication[list.Count()];
                list.CopyTo(results);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Failed to get list of OS loaders from the BCD store.", ex);
            }

            return results;
        }

        /// <summary>
        /// Gets a 0 or more element array of BCD applications of type OSLoader from the store but not including the OS loader from
        /// the recovery partition.
        /// </summary>
        public IBCDApplication[] GetOSLoadersOtherThanRecovery()
        {
            IBCDApplication[] results = null;

            try
            {
                List<IBCDApplication> list = new List<IBCDApplication>();
                // Loaders are collected from each volume of the machine, not from this store's own
                // list, so the result can differ from GetOSLoaders.
                if (this.Machine != null)
                {
                    IVolume[] volumes = this.Machine.GetVolumes();
                    foreach (IVolume volume in volumes)
                    {
                        // A volume is skipped as a whole if any one of its partitions is a
                        // recovery partition. A recovery partition is a GPT partition whose type
                        // is the GPT recovery type, or an MBR partition of type 0x27.
                        bool ignoreThisVolume = false;
                        IPartition[] partitions = volume.GetPartitions();
                        foreach (IPartition partition in partitions)
                        {
                            IPartitionGPT gpt = partition as IPartitionGPT;
                            IPartitionMBR mbr = partition as IPartitionMBR;

                            if (gpt != null)
                            {
                                // A GPT partition that is not the recovery type lets the scan move
                                // on to the volume's next partition.
                                if (gpt.GPTPartitionType != PartitionGPTConstants.GPTPartitionTypeRecovery)
                                {
                                    continue;
                                }
                                else
                                {
                                    ignoreThisVolume = true;
                                    break;
                                }
                            }
                            else if (mbr != null)
                            {
                                if (mbr.MBRPartitionType == 0x27)
                                {
                                    ignoreThisVolume = true;
                                    break;
                                }
                            }
                        }

                        if (!ignoreThisVolume)
                        {
                            IBCDApplication[] loaders = volume.GetBCDApplications();
                            foreach (IBCDApplication application in loaders)
                            {
                                if (application.ApplicationType == BCDApplicationType.OSLoader)
                                {
                                    list.Add(application);
                                }
                            }
                        }
                    }
                }

                results = new IBCDApplication[list.Count()];
                list.CopyTo(results);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Failed to get list of OS loaders other than recovery from the BCD store.", ex);
            }

            return results;
        }

        /// <summary>
        /// Adds an application to the store if it is not a reference
        /// to an application that is already in the store
        /// </summary>
        /// <param name="application">An application to add</param>
        public void AddApplication(IBCDApplication application)
        {
            try
            {
                // Contains uses Equals, so adding the same object twice does nothing and raises no
                // notification.
                if (!this.applications.Contains(application))
                {
                    this.applications.Add(application);
                    this.observableImpl.NotifyOnNext(this);
                }
            }
            catch (Exception ex)
            {
                TelriRoException exNew = new TelriRoException("Failed to add an application to the BCD store.", ex);
                this.observableImpl.NotifyOnError(exNew);
                // Observers get OnError before the exception reaches the caller.
                throw exNew;
            }
        }

        /// <summary>
        /// Removes an application from a BCD store if it actually exists in the store. It also does a 'cascading'
        /// delete by removing all references to this application from everywhere else in the store including:
        /// 1) if application references a resume application then the store is checked to see if any other
        /// OS loader applications also reference the resume application pointed to by the application. If the
        /// resume application is not being referenced then it is also deleted from the BCD store.
        /// 2) all references in the store that point at the application
        /// </summary>
        /// <param name="application">An application to remove cascading deletes if not referenced</param>
        public void RemoveApplication(IBCDApplication application)
        {
            try
            {
                // Removing something that is not in the store is a no-op, with no notification and
                // no error.
                if (!this.applications.Contains(application))
                {
                    return;
                }

                // Delete the resume application if it is no longer referenced by using a helper
                BCDApplication concreteApp = application as BCDApplication;
                // Only an OS loader can carry a resume reference (element 0x23000003). For any
                // other type concreteApp is not dereferenced here, but it is used below and is
                // null unless the application is a BCDApplication.
                if (application.ApplicationType == BCDApplicationType.OSLoader)
                {
                    BCDResumeApplication resumeApp = null;
                    // If several 0x23000003 elements are present, the last one found wins.
                    foreach (IBCDElement prop in concreteApp.Properties)
                    {
                        if (prop.Datatype == 0x23000003)
                        {
                            BCDObjectElement objElem = prop as BCDObjectElement;
                            if (objElem != null)
                            {
                                resumeApp = objElem.Value as BCDResumeApplication;
                            }
                        }
                    }

                    if (resumeApp != null)
                    {
                        bool restOfStoreReferencesResume = false;
                        // Other OS loaders are checked by Id and the application being removed is
                        // excluded. The resume object is deleted only when no other loader still
                        // refers to it, so a resume shared between loaders survives.
                        IBCDApplication[] appsToCheck = GetOSLoaders();
                        foreach (IBCDApplication appToCheck in appsToCheck)
                        {
                            // Skip this check if we are checking references to this application
                            BCDOSLoaderApplication concreteAppToCheck = appToCheck as BCDOSLoaderApplication;
                            if ((concreteAppToCheck != null) && (concreteApp.Id != concreteAppToCheck.Id))
                            {
                                restOfStoreReferencesResume = concreteAppToCheck.RefersTo(resumeApp);
                                if (restOfStoreReferencesResume)
                                {
                                    break;
                                }
                            }
                        }

                        if (!restOfStoreReferencesResume)
                        {
                            // The resume object goes first, then every reference to it is stripped
                            // from the remaining applications. This happens before the loader
                            // itself is removed, so the loader's own pointer to the resume is
                            // cleared in the same pass.
                            this.applications.Remove(resumeApp);
                            foreach (IBCDApplication application1 in this.applications)
                            {
                                IBCDObject appotherstore = application1 as IBCDObject;
                                this.RemoveApplicationReferencesIn(resumeApp, appotherstore);
                            }
                        }
                    }
                }

                // Remove the application
                this.applications.Remove(application);
                // Cascade step: every element elsewhere in the store that refers to the removed
                // application is deleted, so no dangling references are left.
                foreach (IBCDApplication application1 in this.applications)
                {
                    IBCDObject obj = application1 as IBCDObject;
                    this.RemoveApplicationReferencesIn(application, obj);
                }

                // One notification is sent for the whole cascade, and only after every removal has
                // finished.
                this.observableImpl.NotifyOnNext(this);
            }
            catch (TelriRoException ex)
            {
                observableImpl.NotifyOnError(ex);
                throw;
            }
            catch (Exception ex)
            {
                TelriRoException exNew = new TelriRoException("Failed to remove application from BCD store.", ex);
                this.observableImpl.NotifyOnError(exNew);
                throw exNew;
            }
        }

        /// <summary>
        /// Finds all references to an application, if any, in this BCDStore.
        /// </summary>
        /// <param name="application">the application to look for references to in this store</param>
        /// <param name="references">all references found, modified by reference</param>
        public void FindAllReferencesTo(IBCDApplication application, List<IBCDElement> references)
        {
            try
            {
                foreach (IBCDApplication application1 in this.applications)
                {
                    // The target application itself is skipped, so its own self-references are not
                    // reported.
                    if (!BCDStoreUtility.SameBCDApplication(application1, application))
                    {
                        BCDApplication bcdApplication = application1 as BCDApplication;
                        this.FindAllApplicationReferencesIn(bcdApplication.Inherits, application, references);
                        this.FindAllApplicationReferencesIn(bcdApplication.Properties, application, references);
                    }
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Finding all references to a BCD application in the BCD store.", ex);
            }
        }

        /// <summary>
        /// Finds all references to an application, if any, in a given BCDObject
        /// </summary>
        /// <param name="obj">The object to search</param>
        /// <param name="application">The application to look for references to in obj</param>
        /// <param name="references">The list to add references found to, modified by reference</param>
        internal void FindAllApplicationReferencesIn(IBCDObject obj, IBCDApplication application, List<IBCDElement> references)
        {
            try
            {
                BCDApplication possibleApp = obj as BCDApplication;
                BCDDevice possibleDevice = obj as BCDDevice;
                BCDInherited possibleInherited = obj as BCDInherited;

                if (possibleApp != null)
                {
                    this.FindAllApplicationReferencesIn(possibleApp.Inherits, application, references);
                }
                else if (possibleDevice != null)
                {
                    this.FindAllApplicationReferencesIn(possibleDevice.Inherits, application, references);
                }
                else if (possibleInherited != null)
                {
                    this.FindAllApplicationReferencesIn(possibleInherited.Inherits, application, references);
                }

                BCDObject bcdObject = obj as BCDObject;
                // Properties are searched for every object type, after that type's inherited list;
                // a non-BCDObject input makes bcdObject null and throws, which is wrapped.
                this.FindAllApplicationReferencesIn(bcdObject.Properties, application, references);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Finding all references to a BCD application in a BCD object.", ex);
            }
        }

        /// <summary>
        /// Finds all the references to an application, if any, in a given list of IBCDInherited objects
        /// </summary>
        /// <param name="inherits">The collection of objects to examine for references to the application</param>
        /// <param name="application">The application to look for references to</param>
        /// <param name="references">all references found, modified by reference</param>
        internal void FindAllApplicationReferencesIn(List<IBCDInherited> inherits, IBCDApplication application, List<IBCDElement> references)
        {
            try
            {
                foreach (IBCDInherited inherited in inherits)
                {
                    BCDInherited concreteInherited = inherited as BCDInherited;
                    this.FindAllApplicationReferencesIn(concreteInherited.Properties, application, references);
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Finding all references to a BCD application in an inherited properties list.", ex);
            }
        }

        /// <summary>
        /// Finds all references to an application, if any, in a list of IBCDElement
        /// </summary>
        /// <param name="properties">The list to search for references to application</param>
        /// <param name="application">The application to look for references to in properties</param>
        /// <param name="references">The list to add references found to, modified by reference</param>
        internal void FindAllApplicationReferencesIn(List<IBCDElement> properties, IBCDApplication application, List<IBCDElement> references)
        {
            try
            {
                BCDApplication bcdApplication = application as BCDApplication;

                foreach (IBCDElement elem in properties)
                {
                    BCDDeviceElement devElem = elem as BCDDeviceElement;
                    BCDObjectElement objElem = elem as BCDObjectElement;
                    BCDObjectListElement objListElem = elem as BCDObjectListElement;
                    if (devElem != null)
                    {
                        // Do a search in the device
                        BCDDevice device = devElem.Value as BCDDevice;
                        this.FindAllApplicationReferencesIn(device, application, references);
                    }
                    else if (objElem != null)
                    {
                        // Check for a direct application reference
                        BCDApplication notDevApp = objElem.Value as BCDApplication;
                        if (notDevApp != null)
                        {
                            // An application with an alias is matched by alias; one without is
                            // matched by Id. Each element is added at most once.
                            if (!String.IsNullOrEmpty(bcdApplication.Alias))
                            {
                                if (bcdApplication.Alias == notDevApp.Alias)
                                {
                                    if (!references.Contains(elem))
                                    {
                                        references.Add(elem);
                                    }

                                    // A direct hit is not searched any further; only a
                                    // non-matching object is descended into.
                                    continue;
                                }
                            }
                            else if (bcdApplication.Id == notDevApp.Id)
                            {
                                if (!references.Contains(elem))
                                {
                                    references.Add(elem);
                                }

                                continue;
                            }
                        }

                        // Search within the object
                        BCDObject objectelem = objElem.Value as BCDObject;
                        if (objectelem != null)
                        {
                            this.FindAllApplicationReferencesIn(objectelem, application, references);
                        }
                    }
                    else if (objListElem != null)
                    {
                        IBCDObject[] objects = objListElem.Value;
                        foreach (IBCDObject obj in objects)
                        {
                            // Check for a direct application reference
                            BCDApplication notDevApp = obj as BCDApplication;
                            if (notDevApp != null)
                            {
                                // Here it is the alias of the referenced object that is tested,
                                // not the target's. An object with an alias but a different one
                                // falls through to the nested search and is never compared by Id.
                                if (!String.IsNullOrEmpty(notDevApp.Alias))
                                {
                                    if (notDevApp.Alias == bcdApplication.Alias)
                                    {
                                        if (!references.Contains(elem))
                                        {
                                            references.Add(elem);
                                        }

                                        continue;
                                    }
                                }
                                else if (bcdApplication.Id == notDevApp.Id)
                                {
                                    if (!references.Contains(elem))
                                    {
                                        references.Add(elem);
                                    }

                                    continue;
                                }
                            }

                            // Search within the object
                            BCDObject objectelem = obj as BCDObject;
                            this.FindAllApplicationReferencesIn(objectelem, application, references);
                        }
                    }
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Finding all references to a BCD application in a properties list.", ex);
            }
        }

        /// <summary>
        /// Removes all references to an application, if any, in an IBCDObject
        /// </summary>
        /// <param name="application">the app to check for references</param>
        /// <param name="obj">the object to search for references in</param>
        internal void RemoveApplicationReferencesIn(IBCDApplication application, IBCDObject obj)
        {
            try
            {
                this.RemoveApplicationReferencesIn(application, obj.Properties);

                IBCDApplication possibleApp = obj as IBCDApplication;
                IBCDDevice possibleDevice = obj as IBCDDevice;
                IBCDInherited possibleInherited = obj as IBCDInherited;

                if (possibleApp != null)
                {
                    this.RemoveApplicationReferencesIn(application, possibleApp.Inherits);
                }
                else if (possibleDevice != null)
                {
                    this.RemoveApplicationReferencesIn(application, possibleDevice.Inherits);
                }
                else if (possibleInherited != null)
                {
                    this.RemoveApplicationReferencesIn(application, possibleInherited.Inherits);
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                UnexpectedExceptionCaughtException exNew = new UnexpectedExceptionCaughtException("Remove application references from the BCD store.", ex);
                this.observableImpl.NotifyOnError(exNew);
                throw exNew;
            }
        }

        /// <summary>
        /// Removes all references to an application, if any, in an inherits collection
        /// </summary>
        /// <param name="application">the app to check for references</param>
        /// <param name="inherits">the list to search within</param>
        internal void RemoveApplicationReferencesIn(IBCDApplication application, List<IBCDInherited> inherits)
        {
            try
            {
                // Iterating over a copy lets the nested calls change the underlying lists without
                // breaking this enumeration.
                foreach (IBCDInherited inherited in inherits.ToArray())
                {
                    IBCDObject inheritedObject = inherited as IBCDObject;
                    this.RemoveApplicationReferencesIn(application, inheritedObject.Properties);
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                UnexpectedExceptionCaughtException exNew = new UnexpectedExceptionCaughtException("Remove application references from the BCD store.", ex);
                this.observableImpl.NotifyOnError(exNew);
                throw exNew;
            }
        }

        /// <summary>
        /// Removes all references to an application, if any, in a properties list
        /// </summary>
        /// <param name="application">the app to check for references</param>
        /// <param name="properties">the list to search within</param>
        internal void RemoveApplicationReferencesIn(IBCDApplication application, List<IBCDElement> properties)
        {
            try
            {
                // Convert Reference to IBCDApplicaiton to IBCDObject for easier handling
                IBCDObject appObj = application as IBCDObject;

                // The loop runs over a snapshot because matching elements are removed from
                // properties while it iterates.
                foreach (IBCDElement elem in properties.ToArray())
                {
                    BCDDeviceElement devElem = elem as BCDDeviceElement;
                    BCDObjectElement objElem = elem as BCDObjectElement;
                    BCDObjectListElement objListElem = elem as BCDObjectListElement;
                    if (devElem != null)
                    {
                        // Remove any references in the device
                        BCDDevice device = devElem.Value as BCDDevice;
                        if (device != null)
                        {
                            this.RemoveApplicationReferencesIn(application, device.Inherits);
                            this.RemoveApplicationReferencesIn(application, device.Properties);
                        }
                    }
                    else if (objElem != null)
                    {
                        // Check for a direct application reference
                        IBCDObject objInElem = objElem.Value;
                        if (objInElem != null)
                        {
                            if (!String.IsNullOrEmpty(appObj.Alias))
                            {
                                if (appObj.Alias == objInElem.Alias)
                                {
                                    // The whole element is removed, not just its value. An alias
                                    // mismatch here neither compares Ids nor recurses into the
                                    // object.
                                    properties.Remove(elem);
                                }
                            }
                            else if (appObj.Id == objInElem.Id)
                            {
                                properties.Remove(elem);
                            }
                            else
                            {
                                this.RemoveApplicationReferencesIn(application, objInElem);
                            }
                        }
                    }
                    else if (objListElem != null)
                    {
                        IBCDObject[] objInListElems = objListElem.Value;
                        if (objInListElems != null)
                        {
                            // Iterates a snapshot because RemoveObject changes the element's list
                            // during the loop. Only the matching object is dropped; the list
                            // element itself stays, even if it becomes empty.
                            foreach (IBCDObject objInListElem in objInListElems.ToArray())
                            {
                                if (!String.IsNullOrEmpty(appObj.Alias))
                                {
                                    if (appObj.Alias == objInListElem.Alias)
                                    {
                                        objListElem.RemoveObject(objInListElem);
                                    }
                                }
                                else if (appObj.Id == objInListElem.Id)
                                {
                                    objListElem.RemoveObject(objInListElem);
                                }
                                else
                                {
                                    this.RemoveApplicationReferencesIn(application, objInListElem);
                                }
                            }
                        }
                    }
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                UnexpectedExceptionCaughtException exNew = new UnexpectedExceptionCaughtException("Removing application references from the BCD store.", ex);
                this.observableImpl.NotifyOnError(exNew);
                throw exNew;
            }
        }

        /// <summary>
        /// Makes a deep copy of the BCD store.
        /// </summary>
        /// <returns>The copy</returns>
        public IBCDStore Clone()
        {
            IBCDStore newStore = null;
            try
            {
                // The copy keeps the same machine reference and path; only the applications are
                // cloned. Observers are not carried over.
                newStore = new BCDStore(this.machine, this.filePath);
                foreach (IBCDApplication app in this.GetApplications())
                {
                    // Cast is safe since we are using a concrete type
                    BCDApplication concreteApplication = (BCDApplication)app;
                    // Every application must be a BCDApplication, otherwise the cast throws and
                    // the error is rethrown as TelriRoException.
                    newStore.AddApplication(concreteApplication.Clone());
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TelriRoException("Failed to make a deep copy of a BCD store.", ex);
            }

            return newStore;
        }

        /// <summary>
        /// This method registers a an observer
        /// </summary>
        /// <param name="observer">an observer to notify</param>
        /// <returns>A disposable interface that can be called to unsubscribe the observer</returns>
        public IDisposable Subscribe(IObserver<IBCDStore> observer)
        {
            return this.observableImpl.Subscribe(observer);
        }
    }
}
