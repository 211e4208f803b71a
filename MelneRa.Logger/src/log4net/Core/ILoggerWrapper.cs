namespace log4net.Core
{
	/// <summary>
	/// Base interface for all wrappers.
	/// </summary>
	/// <remarks>
	/// <para>
	/// All wrappers must implement this interface.
	/// </para>
	/// </remarks>
	public interface ILoggerWrapper
	{
		/// <summary>
		/// Get the implementation behind this wrapper object.
		/// </summary>
		/// <value>
		/// The <see cref="ILogger"/> object that this object is implementing.
		/// </value>
		/// <remarks>
		/// <para>
		/// The <see cref="ILogger"/> object that this object is implementing.
		/// Usually this <see cref="ILogger"/> object is used to 
		/// delegate method calls to.
		/// </para>
		/// <para>
		/// Sometimes when using multiple different <see cref="ILogger"/>
		/// types it is necessary to cast back to the actual type to gain
		/// access to the correct interface. This should only be necessary
		/// for advanced use of log4net.
		/// </para>
		/// </remarks>
		ILogger Logger { get; }
	}
}
