using System;
using System.Reflection;

using log4net.Repository;

namespace log4net.Core
{
	/// <summary>
	/// Delegate used to handle logger repository creation.
	/// </summary>
	/// <param name="sender">The sender of the event</param>
	/// <param name="e">The event args</param>
	public delegate void LoggerRepositoryCreationEventHandler(object sender, LoggerRepositoryCreationEventArgs e);

	/// <summary>
	/// Interface used by the <see cref="LogManager"/> to select the <see cref="ILoggerRepository"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Implementations of this interface are used by the <see cref="LogManager"/>
	/// to create and select <see cref="ILoggerRepository"/> objects.
	/// </para>
	/// <para>
	/// The <see cref="GetRepository(Assembly)"/> method is passed
	/// the <see cref="Assembly"/> of the calling code, implementors
	/// should use the <see cref="Assembly"/> passed to control which
	/// <see cref="ILoggerRepository"/> is returned.
	/// </para>
	/// </remarks>
	/// <seealso cref="LogManager"/>
	/// <seealso cref="ILoggerRepository"/>
	public interface IRepositorySelector
	{
		/// <summary>
		/// Gets the <see cref="ILoggerRepository"/> for the specified assembly.
		/// </summary>
		/// <param name="assembly">The assembly use to lookup the <see cref="ILoggerRepository"/>.</param>
		/// <returns>The <see cref="ILoggerRepository"/> for the assembly.</returns>
		/// <exception cref="LogException">
		/// The <paramref name="assembly"/> was <see langword="null" />.
		/// </exception>
		/// <remarks>
		/// <para>
		/// Gets the <see cref="ILoggerRepository"/> for the specified assembly.
		/// </para>
		/// <para>
		/// Where possible use the <see cref="GetRepository(Assembly)"/> method that takes a
		/// <see cref="Type"/> rather than an <see cref="Assembly"/>. 
		/// </para>
		/// </remarks>
		ILoggerRepository GetRepository(Assembly assembly);

		/// <summary>
		/// Gets the <see cref="ILoggerRepository"/> for the specified repository.
		/// </summary>
		/// <param name="repositoryName">The repository to use to lookup the <see cref="ILoggerRepository"/>.</param>
		/// <returns>The <see cref="ILoggerRepository"/> for the specified repository.</returns>
		/// <exception cref="LogException">
		/// The <paramref name="repositoryName"/> was <see langword="null" />.
		/// </exception>
		/// <exception cref="LogException">
		/// No repository with the specified name exists.
		/// </exception>
		/// <remarks>
		/// <para>
		/// Returns the named repository.
		/// </para>
		/// <para>
		/// If <paramref name="repositoryName"/> is <c>null</c> a <see cref="LogException"/>
		/// is thrown.
		/// </para>
		/// </remarks>
		ILoggerRepository GetRepository(string repositoryName);

		/// <summary>
		/// Creates a new repository for the assembly specified.
		/// </summary>
		/// <param name="assembly">The assembly to use to create the repository to associate with the <see cref="ILoggerRepository"/>.</param>
		/// <param name="repositoryType">The type of repository to create, must implement <see cref="ILoggerRepository"/>.</param>
		/// <returns>The repository created.</returns>
		/// <remarks>
		/// <para>
		/// The <see cref="ILoggerRepository"/> created will be associated with the repository
		/// for the specified assembly such that a call to <see cref="GetRepository(Assembly)"/>
		/// with the same assembly specified will return the same repository instance.
		/// </para>
		/// </remarks>
		/// <exception cref="LogException">The <paramref name="repositoryType" /> was not 
		/// assignable from <see cref="ILoggerRepository" />.</exception>
		ILoggerRepository CreateRepository(Assembly assembly, Type repositoryType);

		/// <summary>
		/// Creates a new repository for the specified repository.
		/// </summary>
		/// <param name="repositoryName">The repository to associate with the <see cref="ILoggerRepository"/>.</param>
		/// <param name="repositoryType">The type of repository to create, must implement <see cref="ILoggerRepository"/>.</param>
		/// <returns>The repository created.</returns>
		/// <remarks>
		/// <para>
		/// The <see cref="ILoggerRepository"/> created will be associated with the repository
		/// specified such that a call to <see cref="GetRepository(string)"/>
		/// with the same repository specified will return the same repository instance.
		/// </para>
		/// </remarks>
		/// <exception cref="LogException">
		/// <para>
		/// The <paramref name="repositoryName"/> was <see langword="null" />.
		/// </para>
		/// <para>
		/// A repository with the same name already exists.
		/// </para>
		/// <para>
		/// The <paramref name="repositoryType" /> was not 
		/// assignable from <see cref="ILoggerRepository" />.
		/// </para>
		/// </exception>
		ILoggerRepository CreateRepository(string repositoryName, Type repositoryType);

		/// <summary>
		/// Test if a named repository exists
		/// </summary>
		/// <param name="repositoryName">the named repository to check</param>
		/// <returns><c>true</c> if the repository exists</returns>
		/// <remarks>
		/// <para>
		/// Test if a named repository exists.
		/// </para>
		/// </remarks>
		/// <exception cref="LogException">
		/// The <paramref name="repositoryName"/> was <see langword="null" />.
		/// </exception>
		bool ExistsRepository(string repositoryName);

		/// <summary>
		/// Gets an array of all the currently defined repositories.
		/// </summary>
		/// <returns>An array of all the known <see cref="ILoggerRepository"/> objects.</returns>
		/// <remarks>
		/// <para>
		/// Gets an array of all the defined repositories.
		/// </para>
		/// </remarks>
		ILoggerRepository[] GetAllRepositories();

		/// <summary>
		/// Event to notify that a logger repository has been created.
		/// </summary>
		event LoggerRepositoryCreationEventHandler LoggerRepositoryCreatedEvent;
	}
}
