using System;

namespace MelneRa.TelriRo.Common.Exceptions
{
	/// <summary>
	/// Wraps an exception of no expected kind, caught where the model or the platform reads or
	/// changes the machine.
	/// </summary>
	[Serializable]
	public class UnexpectedExceptionCaughtException : TelriRoException
	{
		public UnexpectedExceptionCaughtException(string message, Exception inner) : base(message, inner) { }
	}
}
