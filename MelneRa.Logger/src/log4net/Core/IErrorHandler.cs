using System;

namespace log4net.Core
{
	/// <summary>
	/// Appenders may delegate their error handling to an <see cref="IErrorHandler"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Error handling is a particularly tedious to get right because by
	/// definition errors are hard to predict and to reproduce.
	/// </para>
	/// </remarks>
	public interface IErrorHandler
	{
		/// <summary>
		/// Handles the error.
		/// </summary>
		/// <param name="message">The message associated with the error.</param>
		/// <param name="e">The <see cref="Exception"/> that was thrown when the error occurred.</param>
		/// <param name="errorCode">The error code associated with the error.</param>
		void Error(string message, Exception e, ErrorCode errorCode);

		/// <summary>
		/// Handles the error.
		/// </summary>
		/// <param name="message">The message associated with the error.</param>
		/// <param name="e">The <see cref="Exception"/> that was thrown when the error occurred.</param>
		void Error(string message, Exception e);

		/// <summary>
		/// Handles the error.
		/// </summary>
		/// <param name="message">The message associated with the error.</param>
		void Error(string message);
	}

	/// <summary>
	/// Error codes that can be passed to an <see cref="IErrorHandler"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Values passed to the <see cref="IErrorHandler.Error(string,Exception,ErrorCode)"/> method.
	/// </para>
	/// </remarks>
	public enum ErrorCode
	{
		/// <summary>
		/// A general error.
		/// </summary>
		GenericFailure = 0,

		/// <summary>
		/// Error while writing output.
		/// </summary>
		WriteFailure = 1,

		/// <summary>
		/// Failed to flush file.
		/// </summary>
		FlushFailure = 2,
		/// <summary>
		/// Failed to close file.
		/// </summary>
		CloseFailure = 3,
		/// <summary>
		/// Unable to open output file.
		/// </summary>
		FileOpenFailure = 4,
		/// <summary>
		/// No layout specified.
		/// </summary>
		MissingLayout = 5,
		/// <summary>
		/// Failed to parse address.
		/// </summary>
		AddressParseFailure = 6
	}
}
