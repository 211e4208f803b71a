using System;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.Logger
{
  /// <summary>
  /// Thrown by the loggers when log4net or the logger's own configuration fails; the details go
  /// into Data under the logger's string key.
  /// </summary>
  [Serializable]
  public class LoggerException : TelriRoException
  {
    public LoggerException(string message) : base(message) { }
  }
}
