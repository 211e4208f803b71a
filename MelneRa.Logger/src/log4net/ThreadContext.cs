using log4net.Util;

namespace log4net
{
	/// <summary>
	/// The log4net Thread Context.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The <see cref="ThreadContext" /> provides a location for thread specific debugging
	/// information to be stored.
	/// The <see cref="ThreadContext" /> properties override any <see cref="GlobalContext" />
	/// properties with the same name.
	/// </para>
	/// <para>
	/// The Thread Context has a properties map and a context stack.
	/// </para>
	/// <para>
	/// The <c>Properties</c> map holds values by key where the key is a string and the
	/// value is any object. The <c>Properties</c> map is exposed through the
	/// <see cref="PatternLayout"/> by using the <c>%property</c> pattern converter.
	/// </para>
	/// <para>
	/// The Thread Context stack is a stack based container for context information. The
	/// Thread Context stack can be used similarly to the <see cref="NDC"/>. To push a new context
	/// onto the context stack use:
	/// <code lang="C#">using(ThreadContext.Stacks["NDC"].Push("my context")){ ...; }</code>
	/// where the <c>NDC</c> is pushed onto the context stack at the beginning of 
	/// a scope block and will be popped from the context stack at the end of the block.
	/// The Thread Context stack is exposed through the <see cref="PatternLayout"/>
	/// by using the <c>%property{NDC}</c> pattern converter.
	/// </para>
	/// <para>
	/// Simple <see cref="string"/> properties can be stored in the <see cref="ThreadContext"/> using
	/// the <see cref="Properties"/> map. Where possible the <see cref="ThreadContext"/> properties are 
	/// implemented so that lookups are cached. When the value of properties 
	/// change frequently the <see cref="GlobalContext"/> should be used instead.
	/// </para>
	/// </remarks>
	public sealed class ThreadContext
	{
		/// <summary>
		/// Private constructor: the type exposes only static members and is never instantiated.
		/// </summary>
		private ThreadContext()
		{
		}

		#region Public Static Properties

		/// <summary>
		/// The thread properties map
		/// </summary>
		/// <value>
		/// The thread properties map
		/// </value>
		/// <remarks>
		/// <para>
		/// The <see cref="ThreadContextProperties"/> <see cref="Properties"/> map holds values by key where
		/// the key is a string and the value is any object.
		/// </para>
		/// <para>
		/// The Thread Context properties override any <see cref="GlobalContext" />
		/// properties with the same name.
		/// </para>
		/// </remarks>
		public static ThreadContextProperties Properties
		{
			// Returns the single instance created at type initialization. It is never replaced, so
			// callers may cache the reference.
			get { return s_properties; }
		}

		/// <summary>
		/// The thread stacks
		/// </summary>
		/// <value>
		/// stack map
		/// </value>
		/// <remarks>
		/// <para>
		/// The Thread Context has a stack map. The Thread Context stacks can be used similarly 
		/// to <see cref="NDC"/> stacks, <see cref="ThreadContext.Stacks"/>.
		/// </para>
		/// </remarks>
		public static ThreadContextStacks Stacks	
		{
			// s_stacks is constructed from s_properties. Static field initializers run in
			// declaration order, so s_properties must stay declared before s_stacks or the stacks
			// would receive null.
			get { return s_stacks; }
		}

		#endregion

		#region Private Static Fields

		/// <summary>
		/// The thread context properties instance
		/// </summary>
		private readonly static ThreadContextProperties s_properties = new ThreadContextProperties();

		/// <summary>
		/// The thread context stacks instance
		/// </summary>
		private readonly static ThreadContextStacks s_stacks = new ThreadContextStacks(s_properties);

		#endregion
	}
}
