using log4net.Core;
using log4net.Layout;

namespace log4net.Appender
{
	/// <summary>
	/// Implement this interface for your own strategies for outputting log 
	/// statements.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Implementors should consider extending the <see cref="AppenderSkeleton"/> 
	/// class which provides a default implementation of this interface.
	/// </para>
	/// <para>
	/// Appenders can also implement the <see cref="IOptionHandler"/> interface. Therefore
	/// they would require that the <see cref="IOptionHandler.ActivateOptions"/> method
	/// be called after the appenders properties have been configured.
	/// </para>
	/// </remarks>
	public interface IAppender 
	{
		/// <summary>
		/// Gets or sets the name of this appender.
		/// </summary>
		/// <value>The name of the appender.</value>
		/// <remarks>
		/// <para>The name uniquely identifies the appender.</para>
		/// </remarks>
		string Name { get; set; }

		/// <summary>
		/// Log the logging event in Appender specific way.
		/// </summary>
		/// <param name="loggingEvent">The event to log.</param>
		void DoAppend(LoggingEvent loggingEvent);

		/// <summary>
		/// Closes the appender and release resources.
		/// </summary>
		/// <remarks>
		/// <para>Release any resources associated with this appender.</para>
		/// </remarks>
		void Close();
	}
}
