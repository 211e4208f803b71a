using System.IO;

using log4net.Core;

namespace log4net.Layout
{
	/// <summary>
	/// Interface implemented by layout objects
	/// </summary>
	/// <remarks>
	/// <para>
	/// An <see cref="IAppender"/> uses a <see cref="ILayout"/> 
	/// to format a <see cref="LoggingEvent"/> as a string.
	/// </para>
	/// <para>
	/// Most layout objects do not manage any state, and are thread safe. 
	/// There are a few layout classes that are stateful and must not be shared.
	/// </para>
	/// </remarks>
	public interface ILayout
	{
		/// <summary>
		/// Implement this method to create your own layout format.
		/// </summary>
		/// <param name="writer">The <see cref="TextWriter"/> to write the formatted event to</param>
		/// <param name="loggingEvent">The event to format</param>
		/// <remarks>
		/// <para>
		/// This method is called by an appender to format 
		/// the <see cref="LoggingEvent"/> as text and output to a writer.
		/// </para>
		/// <para>
		/// If the caller does not have a <see cref="TextWriter"/> and
		/// prefers the event to be formatted as a <see cref="string"/>
		/// then the following code can be used to format the event into
		/// a <see cref="StringWriter"/>.
		/// </para>
		/// <code lang="C#">
		/// StringWriter writer = new StringWriter();
		/// layout.Format(writer, loggingEvent); 
		/// string formattedEvent = writer.ToString();
		/// </code>
		/// </remarks>
		void Format(System.IO.TextWriter writer, LoggingEvent loggingEvent);

		/// <summary>
		/// The content type output by this layout. 
		/// </summary>
		/// <value>The content type</value>
		/// <remarks>
		/// <para>
		/// The content type output by this layout.
		/// </para>
		/// <para>
		/// This is a MIME type e.g. <c>"text/plain"</c>.
		/// </para>
		/// </remarks>
		string ContentType { get; }

		/// <summary>
		/// The header for the layout format.
		/// </summary>
		/// <value>The layout header</value>
		/// <remarks>
		/// <para>
		/// The Header text will be appended before any logging events
		/// are formatted and appended.
		/// </para>
		/// </remarks>
		string Header { get; }

		/// <summary>
		/// The footer for the layout format.
		/// </summary>
		/// <value>The layout footer</value>
		/// <remarks>
		/// <para>
		/// The Footer text will be appended after all the logging events
		/// have been formatted and appended.
		/// </para>
		/// </remarks>
		string Footer { get; }

		/// <summary>
		/// Flag indicating if this layout handle exceptions
		/// </summary>
		/// <value>
		/// <c>false</c> if this layout handles exceptions
		/// </value>
		/// <remarks>
		/// <para>
		/// If this layout handles the exception object contained within
		/// <see cref="LoggingEvent"/>, then the layout should return
		/// <c>false</c>. Otherwise, if the layout ignores the exception
		/// object, then the layout should return <c>true</c>. 
		/// </para>
		/// <para>
		/// Set this value to override a this default setting. The default 
		/// value is <c>true</c>, this layout does not handle the exception.
		/// </para>
		/// </remarks>
		bool IgnoresException{ get; }
	}
}
