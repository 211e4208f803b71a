using log4net.Core;

namespace log4net.Appender
{
	/// <summary>
	/// Implementation of this interface allow an appender to process more
	/// efficiently by passing it multiple logging events at once.
	/// </summary>
	/// <remarks>
	/// This interface extends the <see cref="IAppender"/> interface to
	/// provide the <see cref="DoAppend(log4net.Core.LoggingEvent[])"/> method
	/// <para>
	/// Appenders can also implement the <see cref="log4net.Core.IOptionHandler"/> interface. Therefore
	/// they would require that the <see cref="log4net.Core.IOptionHandler.ActivateOptions"/> method
	/// be called after the appenders properties have been configured.
	/// </para>
	/// </remarks>
	public interface IBulkAppender : IAppender
    {
      /// <summary>
		/// Log the array of logging events in Appender specific way.
		/// </summary>
		/// <param name="loggingEvents">The events to log.</param>
		/// <remarks>
		/// See <see cref="IAppender.DoAppend(LoggingEvent)"/> for more information.
		/// </remarks>
		void DoAppend(log4net.Core.LoggingEvent[] loggingEvents);
    }
}
