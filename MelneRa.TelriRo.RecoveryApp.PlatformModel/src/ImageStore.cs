using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Implementation of IImageStore.
    /// </summary>
    public class ImageStore : IImageStore
    {
        /// <summary>
        /// The full path to the image store on a local machine.
        /// Machine is effectively whatever machine is running the software
        /// (either a RERO booted kernel or a Recovery Appliance).
        /// </summary>
        private string rootPath;

        /// <summary>
        /// List of image profiles. Each image profile contains
        /// protected machines with image volumes.
        /// </summary>
        private List<IImageProfile> profiles;

        /// <summary>
        /// Observer pattern
        /// </summary>
        private ObservableImpl<IImageStore> observableImpl;

        /// <summary>
        /// Empty constructor.  Not meant to be used... creation via
        /// ImageStore Factory is preferred.
        /// </summary>
        public ImageStore()
        {
            // Store with no root and no profiles; the factory builds one from a root path instead.
            rootPath = string.Empty;
            profiles = new List<IImageProfile>();

            observableImpl = new ObservableImpl<IImageStore>();
        }

        public ImageStore(string rootPath)
        {
            this.rootPath = rootPath;
            profiles = new List<IImageProfile>();

            observableImpl = new ObservableImpl<IImageStore>();
        }

        #region IImageStore Members

        /// <summary>
        /// IImageStore
        /// </summary>
        public string RootPath
        {
            get
            {
                return rootPath;
            }
            set
            {
                if (rootPath != value)
                {
                    rootPath = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// IImageStore
        /// </summary>
        public List<IImageProfile> Profiles
        {
            get
            {
                return profiles;
            }
        }

        /// <summary>
        /// Moves the store root and every image file under it to newRoot, but only when the store
        /// root itself is on oldRoot; otherwise nothing changes, not even files that are on
        /// oldRoot.
        /// </summary>
        public void RerootPath(string oldRoot, string newRoot)
        {
            try
            {
                string newPath;
                // Same exact-string root match as ImageFile.RerootPath; for "D:\store" the root is
                // "D:\".
                string volumeRoot = System.IO.Path.GetPathRoot(this.RootPath);
                if (volumeRoot == oldRoot)
                {
                    newPath = rootPath.Substring(volumeRoot.Length);
                    newPath = newRoot + newPath;
                    // Setting the property notifies store subscribers before any file is moved, so
                    // an observer reacting here still sees files on the old root.
                    this.RootPath = newPath;

                    foreach (IImageProfile imageProfile in profiles)
                    {
                        foreach (IProtectedMachine protectedMachine in imageProfile.ProtectedMachines)
                        {
                            // The walk goes profile, then machine, then volume; each image file
                            // decides on its own whether its root matches, so files on other
                            // drives keep their paths.
                            foreach (IImageVolume imageVolume in protectedMachine.Volumes)
                            {
                                IImageFile imageFile = imageVolume.ImageFile;
                                // Volumes without an image file, such as target partitions, are
                                // skipped.
                                if (imageFile != null)
                                {
                                    // If one file throws, files already visited keep their new
                                    // paths and the rest stay old; there is no rollback.
                                    imageFile.RerootPath(oldRoot, newRoot);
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
                throw new UnexpectedExceptionCaughtException("Re-rooting the image store.", ex);
            }

        }

        public void AddProfile(IImageProfile profile)
        {
            try
            {
                // Duplicates are ignored silently, and unlike the profile and machine lists,
                // adding a profile raises no change event.
                if ( profiles.Contains(profile) == false)
                {
                    profiles.Add(profile);
                }
            }
            catch ( Exception ex )
            {
                TelriRoException newEx = new TelriRoException("Failed to add a profile to an image store.", ex);
                observableImpl.NotifyOnError(newEx);
                throw newEx;
            }
        }

        public void RemoveProfile(IImageProfile profile)
        {
            try
            {
                // Removing an unknown profile throws; subscribers get the error first.
                if ( profiles.Contains(profile) == false)
                {
                    throw new TelriRoException("Failed to remove a profile from an image store - profile not found in store.");
                }
                profiles.Remove(profile);
            }
            catch (TelriRoException ex)
            {
                observableImpl.NotifyOnError(ex);
                throw ex;
            }
            catch (Exception ex)
            {
                TelriRoException newEx = new TelriRoException("Failed to remove a profile from an image store.", ex);
                observableImpl.NotifyOnError(newEx);
                throw newEx;
            }
        }

        #endregion

        #region of IObservable<IImageStore> Members

        /// <summary>
        /// Allows external objects to subscribe to this object and receive update notifications of object changes.
        /// </summary>
        /// <param name="observer">The callback object that gets called with notifications of change.</param>
        /// <returns>An observer handle that can be disposed to unsubscribe the current object.</returns>
        public IDisposable Subscribe(IObserver<IImageStore> observer)
        {
            return observableImpl.Subscribe(observer);
        }

        #endregion

    }
}
