using System;
using System.Collections.Generic;
using System.Linq;

using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// A base class implementation of the IBCDApplication interface.
    /// </summary>
    /// 
    public abstract class BCDApplication : BCDObject, IBCDApplication, IObservable<IBCDApplication>
    {
        #region Public Members
        /// <summary>
        /// Constructs a BCDApplication instance.
        /// </summary>
        /// 
        internal BCDApplication() : base()
        {
            // The inherited list and the observer hub are built in both constructors, so neither
            // is ever null after construction.
            inherits = new List<IBCDInherited>();
            observableImpl = new ObservableImpl<IBCDApplication>();
        }

        /// <summary>
        /// Constructs a BCDApplication instance.
        /// </summary>
        /// 
        /// <param name="bcdstore">The parent BCD store.</param>
        /// <param name="friendlyName">The plain text name for the BCD object.</param>
        /// <param name="id">The GUID that uniquely identifies the BCD object.</param>
        /// <param name="alias">The name used when BCD object is referenced in element values.</param>
        /// <param name="datatype">The datatype for the BCD object.</param>
        /// 
        internal BCDApplication(IBCDStore bcdstore, string friendlyName, Guid id, string alias, uint datatype) : base(bcdstore, friendlyName, id, alias, datatype)
        {
            inherits = new List<IBCDInherited>();
            observableImpl = new ObservableImpl<IBCDApplication>();
        }

        /// <summary>
        /// The type of image stored in the application.
        /// </summary>
        /// 
        public BCDApplicationImageType ImageType
        {
            get
            {
                BCDApplicationImageType imagetype = BCDApplicationImageType.None;

                // Bits 20 to 23 of the datatype give the image type. For example 0x10300006 gives
                // (0x00300000 >> 20) = 3, which is NtLoader. Values outside 1 to 4 give None.
                switch ((Datatype & 0x00F00000) >> 20)
                {
                    case 1:
                        imagetype = BCDApplicationImageType.Firmware;
                        break;

                    case 2:
                        imagetype = BCDApplicationImageType.Boot;
                        break;

                    case 3:
                        imagetype = BCDApplicationImageType.NtLoader;
                        break;

                    case 4:
                        imagetype = BCDApplicationImageType.RealMode;
                        break;
                }

                return (imagetype);
            }
        }

        /// <summary>
        /// The BCD application type.
        /// </summary>
        /// 
        public BCDApplicationType ApplicationType
        {
            get
            {
                BCDApplicationType apptype = BCDApplicationType.None;

                // The low 20 bits give the application type. For example 0x10100001 gives 1, which
                // is FirmwareBootManager, and 0x10300006 gives 6. Values outside 1 to 9 give None.
                switch (Datatype & 0x000FFFFF)
                {
                    case 1:
                        apptype = BCDApplicationType.FirmwareBootManager;
                        break;

                    case 2:
                        apptype = BCDApplicationType.BootManager;
                        break;

                    case 3:
                        apptype = BCDApplicationType.OSLoader;
                        break;

                    case 4:
                        apptype = BCDApplicationType.Resume;
                        break;

                    case 5:
                        apptype = BCDApplicationType.MemoryDiagnostics;
                        break;

                    case 6:
                        apptype = BCDApplicationType.NtLoader;
                        break;

                    case 7:
                        apptype = BCDApplicationType.SetupLoader;
                        break;

                    case 8:
                        apptype = BCDApplicationType.BootSector;
                        break;

                    case 9:
                        apptype = BCDApplicationType.Startup;
                        break;
                }

                return (apptype);
            }
        }

        /// <summary>
        /// The sorted list of supported properties keyed by datatype.
        /// </summary>
        /// 
        public abstract SortedList<uint, Tuple<string, BCDElementFormat>> SupportedProperties { get; }

        /// <summary>
        /// The list of inherited properties.
        /// </summary>
        /// 
        public List<IBCDInherited> Inherits
        {
            get { return inherits; }
        }

        /// <summary>
        /// The device value for the BCD store application.
        /// </summary>
        /// 
        public string Device
        {
            get
            {
                string device = string.Empty;

                try
                {
                    // 0x11000001 is the element datatype read as the device. The value is turned
                    // into text by BCDStoreUtility.ValueOf; a missing element or an empty value
                    // gives an empty string.
                    IBCDElement element = PropertyForDatatype(0x11000001);
                    if (element != null)
                    {
                        IBCDDeviceElement delement = element as IBCDDeviceElement;
                        if (delement != null)
                        {
                            IBCDDevice value = delement.Value;
                            if (value != null)
                            {
                                device = BCDStoreUtility.ValueOf(value);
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
                    throw new UnexpectedExceptionCaughtException("Retrieving the device value for a BCD store application.", ex);
                }

                return (device);
            }
        }

        /// <summary>
        /// The path value for the BCD store application.
        /// </summary>
        /// 
        public string Path
        {
            get
            {
                string path = string.Empty;

                try
                {
                    // 0x12000002 is the element datatype read as the path; a missing element or a
                    // non-string element gives an empty string.
                    IBCDElement element = PropertyForDatatype(0x12000002);
                    if (element != null)
                    {
                        IBCDStringElement selement = element as IBCDStringElement;
                        if (selement != null)
                        {
                            path = selement.Value;
                        }
                    }
                }
                catch (TelriRoException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new UnexpectedExceptionCaughtException("Retrieving the path value for a BCD store application.", ex);
                }

                return (path);
            }
        }

        /// <summary>
        /// Adds a new inherited properties collection to the BCD application.
        /// </summary>
        /// 
        /// <param name="inherits">The inherited properties collection to add to the BCD application.</param>
        /// 
        public void AddInherited(IBCDInherited inherits)
        {
            try
            {
                // Adding a group that is already present does nothing, and observers are notified
                // only when the list actually changes.
                if (!this.inherits.Contains(inherits))
                {
                    this.inherits.Add(inherits);
                    observableImpl.NotifyOnNext(this);
                }
            }
            catch (Exception ex)
            {
                TelriRoException ipex = new TelriRoException("Failed to add an inherited property collection to an BCD application.", ex);
                // Observers receive the error before it is rethrown to the caller.
                observableImpl.NotifyOnError(ipex);
                throw ipex;
            }
        }

        /// <summary>
        /// Removes an inherited properties collection from the BCD application.
        /// </summary>
        /// 
        /// <param name="inherits">The inherited properties collection to remove from the BCD application.</param>
        /// 
        public void RemoveInherited(IBCDInherited inherits)
        {
            try
            {
                // Removing a group that is absent is an error, and observers hear of it through
                // NotifyOnError before the exception reaches the caller.
                if (!this.inherits.Contains(inherits))
                {
                    throw new TelriRoException("Failed to remove an inherited property collection from a BCD application - the inherited property collection is not found in the application.");
                }

                this.inherits.Remove(inherits);
                observableImpl.NotifyOnNext(this);
            }
            catch (TelriRoException ex)
            {
                observableImpl.NotifyOnError(ex);
                throw;
            }
            catch (Exception ex)
            {
                TelriRoException ipex = new TelriRoException("Failed to remove an inherited property collection from a BCD application.", ex);
                observableImpl.NotifyOnError(ipex);
                throw ipex;
            }
        }

        /// <summary>
        /// Clones the BCD application (shallow copy).
        /// </summary>
        /// 
        public abstract IBCDApplication Clone();

        /// <summary>
        /// Implements the Observable pattern.
        /// </summary>
        /// 
        /// <param name="observer">The observer receiving the notification.</param>
        /// 
        public IDisposable Subscribe(IObserver<IBCDApplication> observer)
        {
            return observableImpl.Subscribe(observer);
        }
        #endregion

        #region Internal Members
        /// <summary>
        /// The observable implementation for the BCDApplication class.
        /// </summary>
        /// 
        internal ObservableImpl<IBCDApplication> ObservableImpl
        {
            get { return observableImpl; }
        }
        #endregion

        #region Private Members
        private List<IBCDInherited> inherits;
        private ObservableImpl<IBCDApplication> observableImpl;
        #endregion
    }
}
