namespace MelneRa.Logger
{
  /// <summary>
  /// The five log4net level names, and the other names callers use for them. A name's value picks
  /// the log4net level, so ToString is not used for lookup.
  /// </summary>
  public enum LogLevel
  {
    DEBUG,
    INFO,
    WARN,
    ERROR,
    FATAL,
    VERBOSE = DEBUG,
    Development1 = DEBUG,
    Info = INFO,
    Normal = INFO,
    Warn = WARN,
    Warning = WARN,
    WARNING = WARN,
    Error = ERROR,
    EXCEPTION = ERROR,
    Fatal = FATAL
  }

  public enum LogUtility
  {
    LOG4NET,
    MICROSOFT_ENTERPRISE_LIBRARY_LOGGING_BLOCK
  }
}
