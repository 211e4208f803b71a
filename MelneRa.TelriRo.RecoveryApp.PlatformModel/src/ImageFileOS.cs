/*
 * Holds the operating-system configuration of one backup image as a record that reports its own
 * changes. Its fourteen values are set all at once by the full constructor or one at a time
 * through setters: product, edition, installation and product type, suite, both locales, HAL,
 * three version numbers, two service-pack numbers and the system root. Each setter compares the
 * new value with the stored one and calls NotifyOnNext only when they differ. Subscribers
 * registered through Subscribe therefore see one notification per real change and none for a
 * repeated assignment. Neither constructor raises a notification.
 */
using System;
using MelneRa.TelriRo.Common;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Implementation of IImageFileOS, which is a piece of an IImageFile - basically is OSConfig.
    /// </summary>
    public class ImageFileOS : IImageFileOS
    {
        /// <summary>
        /// After the empty constructor these are never null, because it sets each to string.Empty;
        /// the full constructor stores whatever it is passed, null included.
        /// </summary>
        private string productName;
        private string editionId;
        private string installationType;
        private string productType;
        private string productSuite;
        private string locale;
        private string defaultLocale;
        private string hal;
        /// <summary>
        /// The empty constructor sets these to -1, so an unset number can be told apart from any
        /// zero-or-above value a caller assigned.
        /// </summary>
        private int versionMajor;
        private int versionMinor;
        private int versionBuild;
        private int servicePackBuild;
        private int servicePackLevel;
        private string systemRoot;

        /// <summary>
        /// Observer pattern
        /// </summary>
        private ObservableImpl<IImageFileOS> observableImpl;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public ImageFileOS()
        {
            // Strings start empty rather than null, so code reading an unfilled record gets a
            // string it can call methods on.
            productName = string.Empty;
            editionId = string.Empty;
            installationType = string.Empty;
            productType = string.Empty;
            productSuite = string.Empty;
            locale = string.Empty;
            defaultLocale = string.Empty;
            hal = string.Empty;
            // -1 marks every numeric field as not yet set.
            versionMajor = -1;
            versionMinor = -1;
            versionBuild = -1;
            servicePackBuild = -1;
            servicePackLevel = -1;
            systemRoot = string.Empty;

            // Each record gets its own ObservableImpl, so subscribers of one ImageFileOS never
            // hear about changes to another.
            observableImpl = new ObservableImpl<IImageFileOS>();
        }

        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="versionMajor">OS Version Major</param>
        /// <param name="versionMinor">OS Version Minor</param>
        /// <param name="versionBuild">OS Version Build</param>
        /// <param name="servicePackBuild">OS Service Pack Build</param>
        /// <param name="servicePackLevel">OS Service Pack Level</param>
        /// <param name="hal">OS HAL</param>
        public ImageFileOS(string productName, string editionId, string installationType, string productType, string productSuite, string locale, string defaultLocale, string hal, int versionMajor, int versionMinor, int versionBuild, int servicePackBuild, int servicePackLevel, string systemRoot)
        {
            // Fields are assigned directly instead of through the properties, so building a
            // populated record raises no change notification even though every value differs from
            // a default.
            this.productName = productName;
            this.editionId = editionId;
            this.installationType = installationType;
            this.productType = productType;
            this.productSuite = productSuite;
            this.locale = locale;
            this.defaultLocale = defaultLocale;
            this.hal = hal;
            this.versionMajor = versionMajor;
            this.versionMinor = versionMinor;
            this.versionBuild = versionBuild;
            this.servicePackBuild = servicePackBuild;
            this.servicePackLevel = servicePackLevel;
            this.systemRoot = systemRoot;

            // Created after the fields, but this order does not matter for notifications, because
            // direct field writes never notify.
            observableImpl = new ObservableImpl<IImageFileOS>();
        }

        #region IImageFileOS Members

        /// <summary>
        /// OSConfig
        /// </summary>
        public string ProductName
        {
            get
            {
                return productName;
            }
            set
            {
                // The string != operator compares by value and is case-sensitive. Assigning an
                // equal string held in a different instance does not notify, while "x" versus "X",
                // or null versus empty, counts as a change.
                if (productName != value)
                {
                    productName = value;
                    // The notification carries this record itself, not the new value, so an
                    // observer must read the property to learn what changed.
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string EditionId
        {
            get
            {
                return editionId;
            }
            set
            {
                // Same value-compare rule as ProductName: only a real change to the edition
                // reaches observers.
                if ( editionId != value)
                {
                    editionId = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string InstallationType
        {
            get
            {
                return installationType;
            }
            set
            {
                if ( installationType != value)
                {
                    installationType = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string ProductType
        {
            get
            {
                return productType;
            }
            set
            {
                // Each string setter in this class follows the pattern: compare, store, then
                // notify, so an observer that reads the property during the callback already sees
                // the new value.
                if (productType != value)
                {
                    productType = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string ProductSuite
        {
            get
            {
                return productSuite;
            }
            set
            {
                if (productSuite != value)
                {
                    productSuite = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string Locale
        {
            get
            {
                return locale;
            }
            set
            {
                if (locale != value)
                {
                    locale = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string DefaultLocale
        {
            get
            {
                return defaultLocale;
            }
            set
            {
                if (defaultLocale != value)
                {
                    defaultLocale = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// OSConfig
        /// </summary>
        public string HAL
        {
            get
            {
                return hal;
            }
            set
            {
                // For example, setting HAL to a string equal to the one already stored does
                // nothing, while setting it to a different string stores it and sends one OnNext.
                if (hal != value)
                {
                    hal = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// OSConfig
        /// </summary>
        public int VersionMajor
        {
            get
            {
                return versionMajor;
            }
            set
            {
                // This is a plain integer comparison. Setting VersionMajor from 6 to -1 notifies
                // like any other change, so a value can be returned to the unset marker.
                if (versionMajor != value)
                {
                    versionMajor = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public int VersionMinor
        {
            get
            {
                return versionMinor;
            }
            set
            {
                if (versionMinor != value)
                {
                    versionMinor = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public int VersionBuild
        {
            get
            {
                return versionBuild;
            }
            set
            {
                if (versionBuild != value)
                {
                    versionBuild = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// OSConfig
        /// </summary>
        public int ServicePackBuild
        {
            get
            {
                return servicePackBuild;
            }
            set
            {
                // The service-pack numbers are integers here, so setting them to the same number
                // twice sends a single notification.
                if (servicePackBuild != value)
                {
                    servicePackBuild = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// OSConfig
        /// </summary>
        public int ServicePackLevel
        {
            get
            {
                return servicePackLevel;
            }
            set
            {
                if (servicePackLevel != value)
                {
                    servicePackLevel = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string SystemRoot
        {
            get
            {
                return systemRoot;
            }
            set
            {
                // The system root is compared case-sensitively like the other strings, so two
                // spellings of a path that differ only in letter case count as a change.
                if (systemRoot != value)
                {
                    systemRoot = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        #endregion

        #region of IObservable<IImageFileOS> Members

        /// <summary>
        /// Allows external objects to subscribe to this object and receive update notifications of object changes.
        /// </summary>
        /// <param name="observer">The callback object that gets called with notifications of change.</param>
        /// <returns>An observer handle that can be disposed to unsubscribe the current object.</returns>
        public IDisposable Subscribe(IObserver<IImageFileOS> observer)
        {
            // Delegates to the per-instance ObservableImpl, the same object every setter above
            // notifies.
            return observableImpl.Subscribe(observer);
        }

        #endregion
    }
}
