using log4net.Core;

namespace log4net.Filter
{
	/// <summary>
	/// Decide if a logging event should be logged through an Appender.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The filter can be set to either ignore/reject the event or to 
	/// accept the event (whereupon other filters further down the filter 
	/// chain will be ignored)
	/// </para>
	/// </remarks>
	public interface IFilter : IOptionHandler
	{
		/// <summary>
		/// Decide if a logging event should be logged through an Appender.
		/// </summary>
		/// <param name="loggingEvent">the LoggingEvent to decide upon</param>
		/// <returns>The decision of the filter</returns>
		/// <remarks>
		/// <para>
		/// If the decision is <see cref="FilterDecision.Deny"/>, then the event will be
		/// dropped.
		/// </para>
		/// <para>
		/// If the decision is <see cref="FilterDecision.Neutral"/>, then the next
		/// filter, if any, will be invoked.
		/// </para>
		/// <para>
		/// If the decision is <see cref="FilterDecision.Accept"/> then the event will be
		/// logged without consulting with other filters in the chain.
		/// </para>
		/// </remarks>
		FilterDecision Decide(LoggingEvent loggingEvent);

		/// <summary>
		/// Property to get and set the next filter
		/// </summary>
		/// <value>
		/// The next filter in the chain
		/// </value>
		/// <remarks>
		/// <para>
		/// Filters are typically composed into chains. This property allows the next filter in 
		/// the chain to be accessed
		/// </para>
		/// </remarks>
		IFilter Next 
		{
			// Next is null at the end of the chain. Per Decide's rules, traversal continues to
			// Next only on Neutral; Deny or Accept stops it.
			get; 
			// Setting Next replaces everything after this filter in the chain. The previous
			// successor is dropped unless it is linked in again.
			set; 
		}
	}

	/// <summary> 
	/// The return result of <see cref="IFilter.Decide"/>
	/// </summary>
	/// <remarks>
	/// <para>
	/// After the <see cref="IFilter.Decide"/> method has been invoked, it
	/// returns one of the following enumeration values:
	/// </para>
	/// <see cref="Deny"/>, <see cref="Neutral"/>, 
	/// <see cref="Accept"/> 
	/// </remarks>
	public enum FilterDecision
	{
		/// <summary>
		/// The log event must be dropped immediately without consulting with the remaining
		/// filters, if any, in the chain.
		/// </summary>
		Deny = -1,
	
		/// <summary>
		/// This filter is neutral with respect to the log event. The remaining 
		/// filters, if any, should be consulted for a final decision.
		/// </summary>
		Neutral = 0,
	
		/// <summary>
		/// The log event must be logged immediately without consulting with 
		/// the remaining filters, if any, in the chain.
		/// </summary>
		Accept = 1
	}
}
