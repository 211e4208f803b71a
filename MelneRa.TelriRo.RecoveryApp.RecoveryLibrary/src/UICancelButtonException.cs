/*
 * Defines an exception type that adds no fields or behaviour of its own; each constructor passes
 * its arguments unchanged to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    public class UICancelButtonException : Exception
    {  
        public UICancelButtonException()
        {
        }

        public UICancelButtonException(string message)
            : base(message)
        {
        }

        public UICancelButtonException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data; being protected, it can be chained to by
        /// derived types.
        /// </summary>
        protected UICancelButtonException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
