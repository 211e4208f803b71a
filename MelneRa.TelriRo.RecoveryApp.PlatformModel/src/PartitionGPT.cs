using System;

using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Changes to type, id, name and attributes notify the partition's listeners; the type and id
    /// setters notify only when the value actually changes.
    /// </summary>
    public class PartitionGPT : Partition, IPartitionGPT
    {
        // general properties
        private Guid gptPartitionType;
        private Guid gptPartitionId;
        private UInt64 gptPartitionAttributes;
        private string gptPartitionName;

        #region Constructors
        internal PartitionGPT(IDiskSegment diskSegment, uint number) :
            base(diskSegment, number)
        {
            // A new entry starts with the unused type, an empty id and no attributes set. The name
            // stays null until it is assigned.
            gptPartitionType = PartitionGPTConstants.GPTPartitionTypeUnused;
            gptPartitionId = Guid.Empty;
            gptPartitionAttributes = 0;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Partition type indicates the type of data the partition contains.
        /// The OEM can assign new values, or a value of 0 indicating the slot is unused.
        /// </summary>
        public Guid GPTPartitionType
        {
            get
            {
                return gptPartitionType;
            }

            set
            {
                if (gptPartitionType != value)
                {
                    gptPartitionType = value;

                    // notify the partition listeners of the change
                    observableImpl.NotifyOnNext(this);
                }
            }
        }


        /// <summary>
        /// Partition id is a unique value for each partition.
        /// </summary>
        public Guid GPTPartitionId
        {
            get
            {
                return gptPartitionId;
            }

            set
            {
                if (gptPartitionId != value)
                {
                    gptPartitionId = value;

                    // notify the partition listeners of the change
                    observableImpl.NotifyOnNext(this);
                }
            }
        }


        /// <summary>
        /// Partition attributes - a 64-bit number that allows for up to 64 different attributes.
        /// UEFI spec defines a set of attributes implemented across almost all OEMs.
        /// Each attribute is represented by a single bit in the 64-Bit field.
        /// </summary>
        public UInt64 GPTPartitionAttributes
        {
            get
            {
                return gptPartitionAttributes;
            }
        }


        /// <summary>
        /// Partition name is a human-readable string (up to 36 UTF-16 characters).
        /// System can not interpret this field.
        /// </summary>
        public string GPTPartitionName
        {
            get
            {
                return gptPartitionName;
            }

            set
            {
                if (gptPartitionName != value)
                {
                    gptPartitionName = value;

                    // notify the partition listeners of the change
                    observableImpl.NotifyOnNext(this);
                }
            }
        }
        #endregion

        #region Partition attribute methods
        /// <summary>
        /// Predicate indicating if a particular attribute is set.
        /// </summary>
        /// <returns>true, if yes</returns>
        /// <returns>false, if no</returns>
        public bool IsAttributeSet(UInt64 gptAttribute)
        {
            UInt64 attributeOnlyBits = 0;

            attributeOnlyBits = gptPartitionAttributes & gptAttribute;

            // Returns true if any bit of the mask is set, not only when all of them are. A mask of
            // 0 always returns false.
            return !(attributeOnlyBits == 0);
        }


        /// <summary>
        /// Adds an attribute to the current list, if the attribute is not already set.
        /// </summary>
        /// <param name="gptAttribute"></param>
        /// <returns></returns>
        public UInt64 AddAttribute(UInt64 gptAttribute)
        {
            // The attributes are OR'ed in and listeners are notified even when every bit was
            // already set.
            gptPartitionAttributes |= gptAttribute;

            // notify the partition listeners of the change
            observableImpl.NotifyOnNext(this);

            return gptPartitionAttributes;
        }


        /// <summary>
        /// Clears an attribute (sets it to 0) in the current list, if the attribute is set.
        /// </summary>
        /// <param name="gptAttribute"></param>
        /// <returns></returns>
        public UInt64 ClearAttribute(UInt64 gptAttribute)
        {
            // Only the masked bits are cleared. Listeners are notified even when no bit changed,
            // and the new 64-bit value is returned.
            gptPartitionAttributes &= ~gptAttribute;

            // notify the partition listeners of the change
            observableImpl.NotifyOnNext(this);

            return gptPartitionAttributes;
        }


        /// <summary>
        /// Clears all of the partition attributes, setting the entire 64-bit field to 0.
        /// </summary>
        /// <returns></returns>
        public UInt64 ClearAllAttributes()
        {
            gptPartitionAttributes = 0;

            // notify the partition listeners of the change
            observableImpl.NotifyOnNext(this);

            return gptPartitionAttributes;
        }
        #endregion
    }
}
