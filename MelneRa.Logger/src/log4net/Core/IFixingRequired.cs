using log4net.Util;

namespace log4net.Core
{
	/// <summary>
	/// Required interface for object supporting fixing.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Interface for an object that fixes itself when serializing.
	/// </para>
	/// </remarks>
	public interface IFixingRequired
	{
		/// <summary>
		/// Fix instance for storing.
		/// </summary>
		/// <returns>Fixed object instance.</returns>
		/// <remarks>
		/// <para>
		/// Returns a fixed version of this instance.
		/// </para>
		/// </remarks>
		object GetFixedObject();
	}
}
