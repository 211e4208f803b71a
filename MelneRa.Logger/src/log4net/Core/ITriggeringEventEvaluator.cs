namespace log4net.Core
{
	/// <summary>
	/// Interface that triggering event evaluators must implement.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Implementations are used by the
	/// <see cref="log4net.Appender.TelnetAppender"/> and
	/// <see cref="log4net.Appender.SMTPAppender"/> to evaluate when
	/// the accumulated logging data should be sent.
	/// </para>
	/// </remarks>
	/// <seealso cref="log4net.Appender.TelnetAppender"/>
	/// <seealso cref="log4net.Appender.SMTPAppender"/>
	public interface ITriggeringEventEvaluator
	{
		/// <summary>
		/// Is this the triggering event?
		/// </summary>
		/// <param name="loggingEvent">The event to check</param>
		/// <returns>This method returns <c>true</c>, if the specified event
		/// triggers an action; otherwise <c>false</c>.</returns>
		/// <remarks>
		/// <para>
		/// This method returns <c>true</c>, if the specified event
		/// triggers an action - an <see cref="SmtpAppender"/> mail
		/// being sent is considered an action <i>for example</i>.
		/// </para>
		/// </remarks>
		bool IsTriggeringEvent(LoggingEvent loggingEvent);
	}
}
