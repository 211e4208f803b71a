using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Implementation of IImageProfile. Currently directly maps to image store directories on Vault (/vol) and in RERO (/imps).
    /// </summary>
    public class ImageProfile : IImageProfile
    {
        /// <summary>
        /// ImageStore that contains thisImageProfile.
        /// </summary>
        private IImageStore imageStore;

        /// <summary>
        /// The name of the profile is the name of the directory that conttains the protected machines.
        /// </summary>
        private string name;

        /// <summary>
        /// List of protected machine.
        /// </summary>
        private List<IProtectedMachine> protectedMachines;

        /// <summary>
        /// Observer pattern
        /// </summary>
        private ObservableImpl<IImageProfile> observableImpl;

        /// <summary>
        /// The owning store is fixed at construction and has no setter; the profile name starts
        /// empty.
        /// </summary>
        public ImageProfile(IImageStore imageStore)
        {
            this.imageStore = imageStore;
            name = string.Empty;
            protectedMachines = new List<IProtectedMachine>();

            observableImpl = new ObservableImpl<IImageProfile>();
        }

        /// <summary>
        /// Neither the store nor the name is checked for null.
        /// </summary>
        public ImageProfile(IImageStore imageStore, string name)
        {
            this.imageStore = imageStore;
            this.name = name;
            protectedMachines = new List<IProtectedMachine>();

            observableImpl = new ObservableImpl<IImageProfile>();
        }

        #region IImageProfile Members

        /// <summary>
        /// IImageStoreRelationships
        /// </summary>
        public IImageStore ImageStore
        {
            get
            {
                return imageStore;
            }
        }

        /// <summary>
        /// IImageProfile type members... these will be allowed to be modified because not Image information.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// IImageStoreRelationships
        /// </summary>
        public List<IProtectedMachine> ProtectedMachines
        {
            // The live list is returned, so items added through it directly bypass the duplicate
            // check and raise no notification; AddProtectedMachine and RemoveProtectedMachine do
            // both.
            get
            {
                return protectedMachines;
            }
        }

        public void AddProtectedMachine(IProtectedMachine protectedMachine)
        {
            try
            {
                // Contains uses the machine's Equals, so adding the same machine twice is a silent
                // no-op with no event.
                if (protectedMachines.Contains(protectedMachine) == false)
                {
                    protectedMachines.Add(protectedMachine);
                    observableImpl.NotifyOnNext(this);
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported to subscribers as an error before it is thrown, so
                // observers and the caller both see it.
                TelriRoException newEx = new TelriRoException("Failed to add a protected machine to an image profile.", ex);
                observableImpl.NotifyOnError(newEx);
                throw newEx;
            }
        }

        public void RemoveProtectedMachine(IProtectedMachine protectedMachine)
        {
            try
            {
                // Removing a machine that is not present is treated as an error rather than
                // ignored, unlike a duplicate add.
                if (protectedMachines.Contains(protectedMachine) == false)
                {
                    throw new TelriRoException("Failed to remove a protected machine from an image profile.");
                }
                protectedMachines.Remove(protectedMachine);
                observableImpl.NotifyOnNext(this);
            }
            catch (TelriRoException ex)
            {
                // Observers are told of the error, then it is rethrown to the caller.
                observableImpl.NotifyOnError(ex);
                throw ex;
            }
            catch (Exception ex)
            {
                TelriRoException newEx = new TelriRoException("Failed to remove a protected machine from an image profile.", ex);
                observableImpl.NotifyOnError(newEx);
                throw newEx;
            }
        }

        #endregion

        #region of IObservable<IImageProfile> Members

        /// <summary>
        /// Allows external objects to subscribe to this object and receive update notifications of object changes.
        /// </summary>
        /// <param name="observer">The callback object that gets called with notifications of change.</param>
        /// <returns>An observer handle that can be disposed to unsubscribe the current object.</returns>
        public IDisposable Subscribe(IObserver<IImageProfile> observer)
        {
            return observableImpl.Subscribe(observer);
        }

        #endregion
    }
}
