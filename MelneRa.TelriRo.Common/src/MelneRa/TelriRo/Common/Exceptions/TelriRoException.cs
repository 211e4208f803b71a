/*
 * An exception type that adds no members; its four constructors pass a message, an inner exception
 * or serialization data straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace MelneRa.TelriRo.Common.Exceptions
{
	[Serializable]
	public class TelriRoException : Exception
	{
		public TelriRoException() : base() { }
		public TelriRoException(string message) : base(message) { }
		public TelriRoException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
		public TelriRoException(string message, Exception parent) : base(message, parent) { }
	}
}
