using System;
using log4net.Repository;

namespace log4net.Core
{
	/// <summary>
	/// Interface that all loggers implement
	/// </summary>
	/// <remarks>
	/// <para>
	/// This interface supports logging events and testing if a level 
	/// is enabled for logging.
	/// </para>
	/// <para>
	/// These methods will not throw exceptions. Note to implementor, ensure
	/// that overriding implementations do not throw either.
	/// </para>
	/// </remarks>
	public interface ILogger
	{
		/// <summary>
		/// Gets the name of this logger.
		/// </summary>
		/// <value>The name of the logger.</value>
		/// <remarks>
		/// <para>The name of this logger</para>
		/// </remarks>
		string Name { get; }

		/// <summary>
		/// This generic form is intended to be used by wrappers
		/// </summary>
		void Log(
			Type callerStackBoundaryDeclaringType, 
			log4net.Core.Level level, 
			object message, 
			Exception exception);

		/// <summary>
		/// This is the most generic printing method that is intended to be used 
		/// by wrappers.
		/// </summary>
		/// <param name="logEvent">The event being logged.</param>
		/// <remarks>
		/// <para>
		/// Logs the specified logging event through this logger.
		/// </para>
		/// </remarks>
		void Log(LoggingEvent logEvent);

		/// <summary>
		/// Checks if this logger is enabled for a given <see cref="Level"/> passed as parameter.
		/// </summary>
		/// <param name="level">The level to check.</param>
		/// <returns>
		/// <c>true</c> if this logger is enabled for <c>level</c>, otherwise <c>false</c>.
		/// </returns>
		/// <remarks>
		/// <para>
		/// Test if this logger is going to log events of the specified <paramref name="level"/>.
		/// </para>
		/// </remarks>
		bool IsEnabledFor(Level level);

		/// <summary>
		/// Get the <see cref="ILoggerRepository"/> where this
		/// <c>Logger</c> instance is attached to.
		/// </summary>
		/// <value>The <see cref="ILoggerRepository"/> that this logger belongs to.</value>
		/// <remarks>
		/// <para>
		/// Gets the <see cref="ILoggerRepository"/> that this logger belongs to.
		/// </para>
		/// </remarks>
		ILoggerRepository Repository { get; }
	}
}
