using System;
using log4net.Util;

namespace log4net.Core
{
	/// <summary>
	/// A string holder for the fields of <see cref="LoggingEvent"/>
	/// </summary>
	/// <remarks>
	/// <para>
	/// A string holder used when converting a <see cref="LoggingEvent"/>
	/// instance into a form safe for storing remotely, and later rebuilding.
	/// </para>
	/// </remarks>
	public struct LoggingEventData 
	{
		/// <summary>
		/// The logger name.
		/// </summary>
		public string LoggerName;
		
		/// <summary>
		/// Level of logging event.
		/// </summary>
		/// <remarks>
		/// Level cannot be Serializable because it is a flyweight.  
		/// Due to its special serialization it cannot be declared final either.
		/// </remarks>
		public Level Level;
		
		/// <summary>
		/// The application supplied message.
		/// </summary>
		public string Message;

		/// <summary>
		/// The name of thread
		/// </summary>
		public string ThreadName;

		/// <summary>
		/// The time of logging event stamped in local time.
		/// </summary>
		public DateTime TimeStamp;

		/// <summary>
		/// The location information for the logging event.
		/// </summary>
		public LocationInfo LocationInfo;

		/// <summary>
		/// The user name for the current thread.
		/// </summary>
		public string UserName;

		/// <summary>
		/// The identity for the current thread.
		/// </summary>
		public string Identity;

		/// <summary>
		/// The string representation of the exception
		/// </summary>
		public string ExceptionString;

		/// <summary>
		/// The name of the AppDomain in which the logging event was generated.
		/// </summary>
		public string Domain;

		/// <summary>
		/// The properties for the event.
		/// </summary>
		public PropertiesDictionary Properties;

	}
}
