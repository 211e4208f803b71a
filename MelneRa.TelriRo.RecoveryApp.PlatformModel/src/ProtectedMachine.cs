/*
 * Models one backed-up machine within an image profile. It holds identity and backup details, the
 * OS, HAL and kernel versions and firmware recorded for it, and the list of image volumes taken
 * from it. Each scalar setter stores a new value only when it differs from the current one, then
 * raises NotifyOnNext on this machine's ObservableImpl. The volume list is reached through
 * Volumes, and ImageStore.RerootPath walks it to re-root each volume's image file. AddVolume and
 * RemoveVolume report failures through NotifyOnError before throwing, but a successful add or
 * remove raises no notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Implementation of IProtectedMachine. Represents a single machine whose images are in the store.
    /// </summary>
    public class ProtectedMachine : IProtectedMachine
    {
        /// <summary>
        /// Link to the parent image profile.
        /// </summary>
        private IImageProfile imageProfile;
        
        /// <summary>
        /// Name of the machine the image was taken from.
        /// </summary>
        private string name;

        /// <summary>
        /// Name of the vault image was uploaded to.
        /// </summary>
        private string vault;

        /// <summary>
        /// Username image was taken under.
        /// </summary>
        private string login;

        /// <summary>
        /// Backup set id from when the image was taken.
        /// </summary>
        private ulong backupSetId;

        /// <summary>
        /// Unlike ImageFileOS, this class stores the service pack level as a string; the numeric
        /// version fields start at -1 from the empty constructor.
        /// </summary>
        private int majorOSVersion;
        private int minorOSVersion;
        private int buildNumberOS;
        private string servicePackLevel;
        private int servicePackBuild;
        /// <summary>
        /// Starts as Firmware.Unknown until a caller assigns the real firmware.
        /// </summary>
        private Firmware firmware;
        private string halName;
        /// <summary>
        /// The HAL and kernel build numbers also use -1 to mean unset.
        /// </summary>
        private int halBuild;
        private string kernelName;
        private int kernelBuild;

        /// <summary>
        /// List of VIF with the actual image data and partition information.
        /// </summary>
        private List<IImageVolume> volumes;

        /// <summary>
        /// Per-machine observable; its notifications carry this machine, not the changed value.
        /// </summary>
        private ObservableImpl<IProtectedMachine> observableImpl;

        public ProtectedMachine(IImageProfile imageProfile)
        {
            // There is no setter for the parent profile, so this link cannot change after
            // construction.
            this.imageProfile = imageProfile;
            name = string.Empty;
            vault = string.Empty;
            login = string.Empty;
            backupSetId = 0;
            majorOSVersion = -1;
            minorOSVersion = -1;
            buildNumberOS = -1;
            this.servicePackLevel = string.Empty;
            servicePackBuild = -1;
            firmware = Firmware.Unknown;
            this.halName = string.Empty;
            this.halBuild = -1;
            this.kernelName = string.Empty;
            this.kernelBuild = -1;
            // Each machine owns a fresh, empty volume list.
            volumes = new List<IImageVolume>();

            observableImpl = new ObservableImpl<IProtectedMachine>();
        }

        /// <summary>
        /// The full constructor stores its arguments directly, bypassing the setters, so no
        /// notification fires and null strings are kept as given.
        /// </summary>
        public ProtectedMachine(IImageProfile imageProfile, string name, string vault, string login, ulong backupSetId, int majorOSVersion, int minorOSVersion, int buildNumberOS, string servicePackLevel, int servicePackBuild,
                             Firmware firmware, string halName, int halBuild, string kernelName, int kernelBuild)
        {
            this.imageProfile = imageProfile;
            this.name = name;
            this.vault = vault;
            this.login = login;
            this.backupSetId = backupSetId;
            this.majorOSVersion = majorOSVersion;
            this.minorOSVersion = minorOSVersion;
            this.buildNumberOS = buildNumberOS;
            this.servicePackLevel = servicePackLevel;
            this.servicePackBuild = servicePackBuild;
            this.firmware = firmware;
            this.halName = halName;
            this.halBuild = halBuild;
            this.kernelName = kernelName;
            this.kernelBuild = kernelBuild;
            // The volume list is not a parameter; it starts empty even when every other value is
            // supplied.
            volumes = new List<IImageVolume>();

            observableImpl = new ObservableImpl<IProtectedMachine>();
        }


        #region IProtectedMachine Members

        /// <summary>
        /// ImageProfile.AddProtectedMachine does not touch this link; it stays whatever was passed
        /// at construction.
        /// </summary>
        public IImageProfile ImageProfile
        {
            get
            {
                return imageProfile;
            }
        }


        /// <summary>
        /// IProtectedMachine
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // String comparison is case-sensitive, so renaming "PC1" to "pc1" counts as a
                // change and notifies.
                if (name != value)
                {
                    name = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string Vault
        {
            get
            {
                return vault;
            }
            // Like the other setters, changing the vault updates the field and raises a
            // notification.
            set
            {
                // Vault works like Name: an equal string is a no-op, and null versus empty is a
                // change.
                if (vault != value)
                {
                    vault = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string Login
        {
            get
            {
                return login;
            }
            set
            {
                if (login != value)
                {
                    login = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public ulong BackupSetId
        {
            get
            {
                return backupSetId;
            }
            set
            {
                // BackupSetId is unsigned, so its starting value is 0 rather than the -1 used by
                // the signed version fields.
                if (backupSetId != value)
                {
                    backupSetId = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public int OSVersionMajor
        {
            get
            {
                return majorOSVersion;
            }
            set
            {
                // For example, setting 6 over the starting -1 stores 6 and sends one OnNext;
                // setting 6 again sends nothing.
                if (majorOSVersion != value)
                {
                    majorOSVersion = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public int OSVersionMinor
        {
            get
            {
                return minorOSVersion;
            }
            set
            {
                if (minorOSVersion != value)
                {
                    minorOSVersion = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public int OSVersionBuild
        {
            get
            {
                return buildNumberOS;
            }
            set
            {
                // Compares through the OSVersionBuild getter, which returns buildNumberOS, so the
                // result is the same as comparing the field directly.
                if (OSVersionBuild != value)
                {
                    buildNumberOS = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string ServicePackLevel
        {
            get
            {
                return servicePackLevel;
            }
            set
            {
                // Setting null over the empty string from the empty constructor counts as a change
                // and notifies.
                if (servicePackLevel != value)
                {
                    servicePackLevel = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public int ServicePackBuild
        {
            get
            {
                return servicePackBuild;
            }
            set
            {
                if (servicePackBuild != value)
                {
                    servicePackBuild = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public Firmware Firmware
        {
            get
            {
                return firmware;
            }
            set
            {
                // Enum values are compared by their underlying value.
                if (firmware != value)
                {
                    firmware = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string HALName
        {
            get
            {
                return halName;
            }
            set
            {
                if (halName != value)
                {
                    halName = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public int HALBuild
        {
            get
            {
                return halBuild;
            }
            set
            {
                if (halBuild != value)
                {
                    halBuild = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string KernelName
        {
            get
            {
                return kernelName;
            }
            set
            {
                if (kernelName != value)
                {
                    kernelName = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public int KernelBuild
        {
            get
            {
                return kernelBuild;
            }
            set
            {
                if (kernelBuild != value)
                {
                    kernelBuild = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public List<IImageVolume> Volumes
        {
            get
            {
                // Returns the live list, not a copy. Adding or removing through it skips
                // AddVolume's duplicate check and raises no notification, and
                // ImageStore.RerootPath iterates this same list.
                return volumes;
            }
        }

        public void AddVolume(IImageVolume volume)
        {
            try
            {
                // ImageVolume defines no Equals, so for its instances this is a reference check;
                // adding the same object twice is silently ignored.
                if (volumes.Contains(volume) == false)
                    volumes.Add(volume);
            }
            catch (Exception ex)
            {
                // Any exception from the check or the add is wrapped, with the original kept as
                // the inner exception.
                TelriRoException newEx = new TelriRoException("Failed to add an image volume to a protected machine.", ex);
                // Observers receive OnError before the caller sees the exception.
                observableImpl.NotifyOnError(newEx);
                throw newEx;
            }
        }

        public void RemoveVolume(IImageVolume volume)
        {
            try
            {
                // Removing a volume that is not in the list is an error, unlike AddVolume, which
                // ignores a duplicate.
                if (volumes.Contains(volume) == false)
                {
                    throw new TelriRoException("Failed to remove an image volume from a protected machine.");
                }
                // On success no OnNext is raised, so subscribers are not told that the list
                // shrank.
                volumes.Remove(volume);
            }
            catch (TelriRoException ex)
            {
                // The not-found exception thrown above lands here, so it is reported to observers
                // once and then rethrown.
                observableImpl.NotifyOnError(ex);
                throw ex;
            }
            catch (Exception ex)
            {
                // Other exceptions are wrapped with the same message and the original as the inner
                // exception.
                TelriRoException newEx = new TelriRoException("Failed to remove an image volume from a protected machine.", ex);
                observableImpl.NotifyOnError(newEx);
                throw newEx;
            }
        }

        #endregion


        #region IObservable<IProtectedMachine> Members

        /// <summary>
        /// Allows external objects to subscribe to this object and receive update notifications of object changes.
        /// </summary>
        /// <param name="observer">The callback object that gets called with notifications of change.</param>
        /// <returns>An observer handle that can be disposed to unsubscribe the current object.</returns>
        public IDisposable Subscribe(IObserver<IProtectedMachine> observer)
        {
            // Delegates to this machine's ObservableImpl, the same object that the setters and the
            // error paths of AddVolume and RemoveVolume notify.
            return observableImpl.Subscribe(observer);
        }

        #endregion

    }
}
