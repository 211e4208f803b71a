using System;

namespace log4net.Core
{
	/// <summary>
	/// Delegate used to handle creation of new wrappers.
	/// </summary>
	/// <param name="logger">The logger to wrap</param>
	/// <remarks>
	/// <para>
	/// Delegate used to handle creation of new wrappers. This delegate
	/// is called from the <see cref="ILoggerWrapper.Logger"/> property
	/// the first time that property is accessed. 
	/// </para>
	/// <para>
	/// See the <see cref="log4net.Repository.Hierarchy.Hierarchy.WrapperMap"/> for
	/// more information on wrapper creation.
	/// </para>
	/// </remarks>
	/// <returns>The wrapper around the <see cref="ILogger"/> instance passed</returns>
	public delegate ILoggerWrapper WrapperCreationHandler(ILogger logger);
}
