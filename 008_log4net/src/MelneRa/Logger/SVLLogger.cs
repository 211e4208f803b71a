namespace MelneRa.Logger
{
  /// <summary>
  /// Names must match log4net level names; ToString is used for lookup.
  /// </summary>
  public enum LogLevel
  {
    DEBUG,
    INFO,
    WARN,
    ERROR,
    FATAL
  }

  public enum LogUtility
  {
    LOG4NET,
    MICROSOFT_ENTERPRISE_LIBRARY_LOGGING_BLOCK
  }
}
