/*
 * Exposes named GPT partition type GUIDs and 64-bit partition attribute flags as read-only static
 * properties. Other code can then classify or build GPT entries by comparing against these names
 * instead of repeating literals.
 */
using System;
using System.Runtime.InteropServices;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public static class PartitionGPTConstants
    {
        /// <summary>
        /// Guid is a value type, so each getter hands out a copy and callers cannot alter the
        /// stored value through it. Compare these with an ImageVolumeGPT's Type using == or Equals.
        /// </summary>
        private static Guid gptPartitionTypeUnused = new Guid("00000000-0000-0000-0000-000000000000");
        private static Guid gptPartitionTypeBasicData = new Guid("ebd0a0a2-b9e5-4433-87c0-68b6b72699c7");
        private static Guid gptPartitionTypeSystem = new Guid("c12a7328-f81f-11d2-ba4b-00a0c93ec93b");
        private static Guid gptPartitionTypeMSR = new Guid("e3c9e316-0b5c-4db8-817d-f92df00215ae");
        private static Guid gptPartitionTypeLDMMetadata = new Guid("5808c8aa-7e8f-42e0-85d2-e1e90434cfb3");
        private static Guid gptPartitionTypeLDMData = new Guid("af9b60a0-1431-4f62-bc68-3311714a69ad");
        private static Guid gptPartitionTypeRecovery = new Guid("de94bba4-06d1-4d40-a16a-bfd50179d6ac");

        /// <summary>
        /// Each attribute is a single bit of the 64-bit attribute field: Required is bit 0, and the
        /// others are bits 63, 62, 61 and 60. Combine them with bitwise OR, for example
        /// NoDriveLetter | Hidden = 0xC000000000000000.
        /// </summary>
        private static UInt64 gptPartitionAttributeRequired = 0x0000000000000001;
        private static UInt64 gptPartitionAttributeNoDriveLetter = 0x8000000000000000;
        private static UInt64 gptPartitionAttributeHidden = 0x4000000000000000;
        private static UInt64 gptPartitionAttributeShadowCopy = 0x2000000000000000;
        private static UInt64 gptPartitionAttributeReadOnly = 0x1000000000000000;

        public static Guid GPTPartitionTypeUnused
        {
            get
            {
                return gptPartitionTypeUnused;
            }
        }

        public static Guid GPTPartitionTypeBasicData
        {
            get
            {
                return gptPartitionTypeBasicData;
            }
        }

        public static Guid GPTPartitionTypeSystem
        {
            get
            {
                return gptPartitionTypeSystem;
            }
        }

        public static Guid GPTPartitionTypeMSR
        {
            get
            {
                return gptPartitionTypeMSR;
            }
        }

        public static Guid GPTPartitionTypeLDMMetadata
        {
            get
            {
                return gptPartitionTypeLDMMetadata;
            }
        }

        public static Guid GPTPartitionTypeLDMData
        {
            get
            {
                return gptPartitionTypeLDMData;
            }
        }

        public static Guid GPTPartitionTypeRecovery
        {
            get
            {
                return gptPartitionTypeRecovery;
            }
        }

        /// <summary>
        /// Test a flag with (attributes &amp; GPTPartitionAttributeRequired) != 0; an == comparison
        /// fails as soon as any other bit is also set.
        /// </summary>
        public static UInt64 GPTPartitionAttributeRequired
        {
            get
            {
                return gptPartitionAttributeRequired;
            }
        }

        public static UInt64 GPTPartitionAttributeNoDriveLetter
        {
            get
            {
                return gptPartitionAttributeNoDriveLetter;
            }
        }

        public static UInt64 GPTPartitionAttributeHidden
        {
            get
            {
                return gptPartitionAttributeHidden;
            }
        }

        public static UInt64 GPTPartitionAttributeShadowCopy
        {
            get
            {
                return gptPartitionAttributeShadowCopy;
            }
        }

        public static UInt64 GPTPartitionAttributeReadOnly
        {
            get
            {
                return gptPartitionAttributeReadOnly;
            }
        }

    }
}
