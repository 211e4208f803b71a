namespace log4net.Core
{
	/// <summary>
	/// Interface for handling configuration file options.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Objects used in configuration that need to have properties initialized
	/// after the container has set the configuration properties should implement
	/// this interface. This allows for complex configuration of internal objects 
	/// within the log4net configuration.
	/// </para>
	/// </remarks>
	public interface IOptionHandler
	{
		/// <summary>
		/// Initialize the options for this object
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method is called when the complete configuration has been loaded.
		/// Objects should implement this method if they need to perform extra 
		/// configuration steps after the simple setter configuration properties 
		/// have been set.
		/// </para>
		/// </remarks>
		void ActivateOptions();
	}
}
