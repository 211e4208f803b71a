using System;
using System.Linq;
using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;
using System.IO;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Implementation of IImageFile.  IImageFile is a wrapper for information about a
    /// system volume .SDI file. It can either be a path to a .SDI file or a vault AU.
    /// This object contains the OSConfiguration data.
    /// </summary>
    public class ImageFile : IImageFile
    {
        /// <summary>
        /// Represents the path to the .SDI file.
        /// </summary>
        private string path;

        /// <summary>
        /// Points to the specific VIF in the image for which this ImageFile holds information
        /// and is part of a pair (with path) that uniquely identifies a volume image within an image store.
        /// </summary>
        private int imageIndex;

        /// <summary>
        /// Non-null if this is a partition that contains a Windows OS, extracted from the OSConfig.xml file in an image.
        /// </summary>
        private IImageFileOS imageFileOS;

        /// <summary>
        /// Observer pattern
        /// </summary>
        private ObservableImpl<IImageFile> observableImpl;

        /// <summary>
        /// Defaults describe an unplaced image: empty path, index -1 meaning no image chosen, and
        /// no OS configuration.
        /// </summary>
        public ImageFile()
        {
            path = string.Empty;
            imageIndex = -1;
            imageFileOS = null;

            observableImpl = new ObservableImpl<IImageFile>();
        }

        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="imageIndex"></param>
        public ImageFile(string path, int imageIndex)
        {
            // Path and index together pick one volume image inside a store; neither is checked
            // here.
            this.path = path;
            this.imageIndex = imageIndex;
            // The OS configuration starts null; ImageVolume.ImageVolumeType reports Boot only once
            // it is set.
            imageFileOS = null;

            observableImpl = new ObservableImpl<IImageFile>();
        }

        #region IImageFile Members

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                if (path != value)
                {
                    path = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public int ImageIndex
        {
            get
            {
                return imageIndex;
            }
            set
            {
                if (imageIndex != value)
                {
                    imageIndex = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public IImageFileOS OSConfiguration
        {
            get
            {
                return imageFileOS;
            }
            set
            {
                // Reference equality is used on purpose: a different object holding the same OS
                // values still counts as a change and notifies.
                if (!ReferenceEquals(imageFileOS, value))
                {
                    imageFileOS = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// Moves this file to a new drive root when its current root matches oldRoot exactly, e.g.
        /// oldRoot "D:\", newRoot "E:\" turns "D:\imgs\a.sdi" into "E:\imgs\a.sdi". Paths on any
        /// other root are left alone.
        /// </summary>
        public void RerootPath(string oldRoot, string newRoot)
        {
            try
            {
                string volumeRoot = System.IO.Path.GetPathRoot(this.Path);
                // The match is an exact, case-sensitive string compare, so "d:\" will not match a
                // path rooted at "D:\".
                if (volumeRoot == oldRoot)
                {
                    // Only the part after the root is kept; newRoot must carry its own trailing
                    // separator, or the result runs the two together.
                    string newPath = path.Substring(volumeRoot.Length);
                    newPath = newRoot + newPath;
                    // Going through the property, not the field, makes subscribers hear about the
                    // new path.
                    this.Path = newPath;
                }
            }
            catch (TelriRoException)
            {
                // Model exceptions pass through unchanged; anything else, such as an invalid-path
                // error from GetPathRoot, is wrapped below.
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Re-rooting an image file.", ex);
            }
        }

        #endregion

        #region of IObservable<IImageFile> Members

        /// <summary>
        /// Allows external objects to subscribe to this object and receive update notifications of object changes.
        /// </summary>
        /// <param name="observer">The callback object that gets called with notifications of change.</param>
        /// <returns>An observer handle that can be disposed to unsubscribe the current object.</returns>
        public IDisposable Subscribe(IObserver<IImageFile> observer)
        {
            return observableImpl.Subscribe(observer);
        }

        #endregion

    }
}
