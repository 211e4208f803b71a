/*
 * Builds an image store for a given root path and returns the concrete ImageStore through the
 * IImageStore interface, so callers depend only on the interface.
 */
using System;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Factory class for creation of IImageStore objects.
    /// </summary>
    public static class ImageStoreFactory
    {
        public static IImageStore CreateImageStoreForRootPath(string rootPath)
        {
            try
            {
                // The new store starts with no profiles; the caller adds them afterwards.
                ImageStore imageStore = new ImageStore(rootPath);

                return imageStore;
            }
            catch (TelriRoException)
            {
                // Product exceptions pass through unchanged; any other failure is wrapped in
                // UnexpectedExceptionCaughtException with a description of the step that failed.
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Creating a new image store.", ex);
            }
        }
    }
}
