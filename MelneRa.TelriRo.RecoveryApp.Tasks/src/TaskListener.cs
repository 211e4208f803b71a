using System;
using System.IO;
using System.Xml;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// This class can be used to listen to a task and retrieve a report of what
    /// happended when the task was executed.
    /// </summary>
	public class TaskListener : ITaskListener, IDisposable 
	{
		private string filename;
		private Stream stream;
		XmlWriter xmlWriter;
		ITask task;

        /// <summary>
        /// Create a new instance of the TaskListener.
        /// </summary>
		public TaskListener() 
		{
			this.task = null;
			this.filename = null;
			this.stream = null;
			this.xmlWriter = null;
		}

		/// <summary>
		/// Create a new instance of the TaskListener.
		/// </summary>
        /// <param name="filename">File to output the task report into.</param>
		public TaskListener(string filename) 
		{
			this.task = null;
			this.filename = filename;
			this.stream = null;
			this.xmlWriter = null;
		}

		/// <summary>
		/// The task that is being monitored.
		/// </summary>
		public ITask Task 
		{
			get { return task; }
		}

        /// <summary>
        /// Get the XML document representing the transcript of the
        /// actions that were executed.
        /// </summary>
		public XmlDocument Transcript 
		{
			get 
			{
				try		// cleanup exceptions
				{
					// The writer has already moved the stream to its end, so rewind before loading
					// or the document reads as empty. Reading it before StartListeningTo has
					// opened a stream fails here.
					stream.Seek(0,SeekOrigin.Begin);
					XmlDocument dox = new XmlDocument();
					// With no resolver, loading the transcript never fetches an external DTD or
					// entity.
					dox.XmlResolver = null;
					dox.Load(stream);
					return dox;
				}
				catch (TelriRoException)
				{
					throw;
				}
				catch(Exception e)
				{
					throw new UnexpectedExceptionCaughtException("Retrieving transcript from a task listener.", e);
				}
			}
		}

		/// <summary>
		/// Returns true if currently listening to a task.
		/// </summary>
		public bool IsListening 
		{
			get {return (task==null) ? false: true;}
		}

        /// <summary>
        /// Begin monitoring a task's execution and generate a report.
        /// </summary>
		/// <param name="task">The task to be monitored.</param>
		public void StartListeningTo(ITask task) 
		{
			// One listener follows one task at a time; a second start is refused instead of mixing
			// two reports in one stream.
			if(this.task != null) 
			{
				throw new TelriRoException("TaskListener started when already listening to another task.");
			}
            
            try		// cleanup exceptions
			{
				// With no file name the transcript is kept only in memory and can be read back
				// through Transcript.
				if (string.IsNullOrEmpty(this.filename)) 
				{
					this.stream = new MemoryStream();
				}
				else 
				{
					// FileMode.Create truncates an existing report, and ReadWrite access lets
					// Transcript read the same stream back.
					this.stream = new FileStream(this.filename, FileMode.Create, FileAccess.ReadWrite);
				}
				this.xmlWriter = XmlWriter.Create(this.stream);
				this.xmlWriter.WriteStartDocument();
				this.xmlWriter.WriteStartElement("TelriRoRecovery");
				// The task is recorded only after the stream and root element exist, so
				// IsListening stays false if opening fails.
				this.task = task;
			}
			catch (TelriRoException)
			{
				throw;
			}
            catch(Exception e)
			{
				throw new UnexpectedExceptionCaughtException("Starting a task listener.", e);
			}
		}

        /// <summary>
        /// Stop monitoring a task.
        /// </summary>
		public void StopListening() 
		{
			if ( this.xmlWriter != null ) 
			{
				// Closing the root element and the document first keeps the transcript well
				// formed; the writer is cleared so a repeated call does nothing.
				this.xmlWriter.WriteEndElement();
				this.xmlWriter.WriteEndDocument();
				this.xmlWriter.Flush();
				this.xmlWriter.Close();
				this.xmlWriter.Dispose();
				this.xmlWriter = null;
			}
		}

        /// <summary>
        /// Stop listening to a task.
        /// </summary>
		public void Dispose() 
		{
			this.StopListening();
			if (this.stream != null)
			{
				// The stream outlives StopListening so Transcript still works after listening
				// ends; only Dispose releases it.
				this.stream.Dispose();
			}
		}
	}
}
