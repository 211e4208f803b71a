using log4net;
using log4net.Config;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using System;
using System.IO;
using System.Xml;


namespace MelneRa.Logger
{
  /// <summary>
  /// All state is static and shared by the whole process. Three flags gate every method that
  /// returns an int code. Once exceptionFlag is set, nothing here clears it, so those calls return
  /// LoggerEXCEPTION until the process ends. LogMessages, LogDelimitedMessages and
  /// LogMessageTimingTest skip the flags and call log4net directly.
  /// </summary>
  public static class SVLLogger
  {
    const bool SUCCESS = true;
    const bool FAIL = false;

    // Logger return values
    const int LoggerSUCCESS = 0;
    const int LoggerFAILURE = 1;
    const int LoggerEXCEPTION = 2;
    const int LoggerNOT_CONFIGURED = 3;
    const int LoggerSHUTDOWN = 4;

    /// <summary>
    /// Must equal the logger name written into the generated config. If it differs, messages still
    /// reach root through log4net's name hierarchy, but a level set on the named logger no longer
    /// applies.
    /// </summary>
    const string DefaultLogger = "VLLogger";            // Constant defining the default logger to use
    const LogLevel DefaultLogLevel = LogLevel.INFO;               // Default log level

    private static bool log4netConfigured = false;            // Flag indicating whether or not the log4net library and log file have been setup and configured
    private static bool exceptionFlag = false;            // Flag used to let all logging functions know that logging is no longer possible because of some exception thrown.
    /// <summary>
    /// Set before LogManager.Shutdown and never cleared. A later ConfigureLogger call is also a
    /// no-op because log4netConfigured stays true, so gated logging after shutdown keeps returning
    /// LoggerSHUTDOWN.
    /// </summary>
    private static bool log4netShutdown = false;


    /// <summary>
    /// Configures the logger based on a particular logging utility used (i.e. log4net) and the log level
    /// set in the logger config file (.xml for log4net).
    /// </summary>
    /// <param name="logUtilityBeingUsed">The log utility to use. Currently supports the open source logging utility Log4net.</param>
    /// <param name="executableName">The name of the executable the logger is embedded into. This will be used for setting up
    /// the filename of the log file and the config file which will be named by appending the extension '.log' or '_LoggerConfig.xml'
    /// respectively. The config files must be located in the directory the executable is running from. </param>
    public static void ConfigureLogger(string executableName, LogUtility logUtilityBeingUsed = LogUtility.LOG4NET)
    {
      // Any other utility value does nothing. The logger stays unconfigured, so every gated call
      // returns LoggerNOT_CONFIGURED.
      if (logUtilityBeingUsed == LogUtility.LOG4NET)
        Log4NetConfigure(executableName);
    }

    // ==================== Method: LogDebugMessage =====================
    /// <summary>
    /// Logs an debug message supplied in the argument list.
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LogDebugMessage(string message)
    {
      // The caller-info attributes in LogMessage are filled at this call site. The logged file,
      // function and line are therefore this wrapper's (for example "Function:
      // LogDebugMessage();"), not the code that called it. The same holds for the other four level
      // wrappers.
      return (LogMessage(message, LogLevel.DEBUG));
    }


    // ==================== Method: LogInfoMessage =====================
    /// <summary>
    /// Logs an info message supplied in the argument list.
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LogInfoMessage(string message)
    {
      return (LogMessage(message, LogLevel.INFO));
    }


    // ==================== Method: LogWarningMessage ===================
    /// <summary>
    /// Logs a warning message supplied in the argument list.
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LogWarningMessage(string message)
    {
      return (LogMessage(message, LogLevel.WARN));
    }


    // ==================== Method: LogErrorMessage =====================
    /// <summary>
    /// Logs an error message supplied in the argument list.
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LogErrorMessage(string message)
    {
      return (LogMessage(message, LogLevel.ERROR));
    }


    // ==================== Method: LogFatalMessage =====================
    /// <summary>
    /// Logs a fatal error message supplied in the argument list.
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LogFatalMessage(string message)
    {
      return (LogMessage(message, LogLevel.FATAL));
    }



    // ==================== Method: LogMessage (SVersion) with no message arguments ================
    /// <summary>
    /// Logs a message supplied in the argument list to a specific logging source and log level.
    /// This method allows you to specify the log file (logger) and the log level.
    /// NOTE: THIS IS THE STATIC METHOD VERSION
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <param name="logLevel">The level of detail to be logged. <see cref="LogLevel">LogLevel</see></param>
    /// <param name="logger">The actual logfile to log to. Can be a custom log file specified or the default logging log file.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LogMessage(string message,
                                    LogLevel logLevel,
                                    string logger = DefaultLogger,
                                    [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0,
                                    [System.Runtime.CompilerServices.CallerMemberName] string methodName = "",
                                    [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "")
    {
      string exceptionErrorMessage;

      try
      {
        // When logging is refused, the checks run in this order: exception first, then shutdown,
        // then not configured. So after a failure, LoggerEXCEPTION wins even if the logger was
        // also shut down.
        if (exceptionFlag == false && log4netConfigured == true && log4netShutdown == false)
        {
          Log4netMessage(message, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
          return LoggerSUCCESS;
        }
        else
          if (exceptionFlag == true)
            return LoggerEXCEPTION;
          else
            if (log4netShutdown == true)
              return LoggerSHUTDOWN;
            else
              if (log4netConfigured == false)
                return LoggerNOT_CONFIGURED;
              else
                return LoggerFAILURE;
      }
      catch (Exception ex)
      {
        // Any throw inside the try, including one from Log4netMessage, disables all later gated
        // logging before the wrapper is rethrown.
        exceptionFlag = true;
        exceptionErrorMessage = "Exception error while formatting message to send to logger. \nCheck the string passed into LogMessage(). (no args)  \nException: " + ex.Message + "\nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;
        // Only the text of the caught exception is carried; it is not attached as InnerException.
        LoggerException LVLEx = new LoggerException(exceptionErrorMessage);
        LVLEx.Data.Add("VLLoggerString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 0 args]");
        throw (LVLEx);
      }
    }



    // ==================== Method: LogMessage (SVersion) with 1 message argument ================
    /// <summary>
    /// Logs a message supplied in the argument list to a specific logging source and log level.
    /// This method allows you to specify the log file (logger) and the log level.
    /// NOTE: THIS IS THE STATIC METHOD VERSION
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <param name="arg0">The parameter to place inside the message in "{0}" for the log message.</param>
    /// <param name="logLevel">The level of detail to be logged. <see cref="LogLevel">LogLevel</see></param>
    /// <param name="logger">The actual logfile to log to. Can be a custom log file specified or the default logging log file.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LogMessage(string message,
                                    object arg0,
                                    LogLevel logLevel,
                                    string logger = DefaultLogger,
                                    [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0,
                                    [System.Runtime.CompilerServices.CallerMemberName] string methodName = "",
                                    [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "")
    {
      string resultMessage, exceptionErrorMessage;

      try
      {
        if (exceptionFlag == false && log4netConfigured == true && log4netShutdown == false)
        {
          // string.Format throws when a placeholder index exceeds the supplied args (for example
          // "Count {1}" with one arg) or when braces are unbalanced. It also throws when message
          // is null. Each case latches exceptionFlag through the catch below. A null arg0 formats
          // as an empty string.
          resultMessage = string.Format(message, arg0);
          Log4netMessage(resultMessage, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
          return LoggerSUCCESS;
        }
        else
          if (exceptionFlag == true)
            return LoggerEXCEPTION;
          else
            if (log4netShutdown == true)
              return LoggerSHUTDOWN;
            else
              if (log4netConfigured == false)
                return LoggerNOT_CONFIGURED;
              else
                return LoggerFAILURE;
      }
      catch (Exception ex)
      {
        exceptionFlag = true;
        exceptionErrorMessage = "Exception error while formatting message to send to Log4netMessage(). \nCheck your message string and its 1 arg. \nException Message: " + ex.Message + " \nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;
        LoggerException LVLEx = new LoggerException(exceptionErrorMessage);
        LVLEx.Data.Add("VLLoggerString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 1 args]");
        throw (LVLEx);
      }
    }


    // ==================== Method: LogMessage (SVersion) with 2 message arguments ================
    /// <summary>
    /// Logs a message supplied in the argument list to a specific logging source and log level.
    /// This method allows you to specify the log file (logger) and the log level.
    /// NOTE: THIS IS THE STATIC METHOD VERSION
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <param name="arg0">The parameter to place inside the message in "{0}" for the log message.</param>
    /// <param name="arg1">The parameter to place inside the message in "{1}" for the log message.</param>
    /// <param name="logLevel">The level of detail to be logged. <see cref="LogLevel">LogLevel</see></param>
    /// <param name="logger">The actual logfile to log to. Can be a custom log file specified or the default logging log file.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LogMessage(string message,
                                    object arg0,
                                    object arg1,
                                    LogLevel logLevel,
                                    string logger = DefaultLogger,
                                    [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0,
                                    [System.Runtime.CompilerServices.CallerMemberName] string methodName = "",
                                    [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "")
    {
      string resultMessage, exceptionErrorMessage;

      try
      {
        if (exceptionFlag == false && log4netConfigured == true && log4netShutdown == false)
        {
          // Same formatting rules as the one-argument overload: an index of 2 or more, or a stray
          // brace, throws and disables logging.
          resultMessage = string.Format(message, arg0, arg1);
          Log4netMessage(resultMessage, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
          return LoggerSUCCESS;
        }
        else
          if (exceptionFlag == true)
            return LoggerEXCEPTION;
          else
            if (log4netShutdown == true)
              return LoggerSHUTDOWN;
            else
              if (log4netConfigured == false)
                return LoggerNOT_CONFIGURED;
              else
                return LoggerFAILURE;
      }
      catch (Exception ex)
      {
        exceptionFlag = true;
        exceptionErrorMessage = "Exception error while formatting message to send to Log4netMessage(). \nCheck your message string and its 2 args. \nException Message: " + ex.Message + " \nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;
        LoggerException LVLEx = new LoggerException(exceptionErrorMessage);
        LVLEx.Data.Add("VLLoggerString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 2 args]");
        throw (LVLEx);
      }
    }


    // ==================== Method: LogMessage (SVersion) with 3 message arguments ================
    /// <summary>
    /// Logs a message supplied in the argument list to a specific logging source and log level.
    /// This method allows you to specify the log file (logger) and the log level.
    /// NOTE: THIS IS THE STATIC METHOD VERSION
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <param name="arg0">The parameter to place inside the message in "{0}" for the log message.</param>
    /// <param name="arg1">The parameter to place inside the message in "{1}" for the log message.</param>
    /// <param name="arg2">The parameter to place inside the message in "{2}" for the log message.</param>
    /// <param name="logLevel">The level of detail to be logged. <see cref="LogLevel">LogLevel</see></param>
    /// <param name="logger">The actual logfile to log to. Can be a custom log file specified or the default logging log file.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LogMessage(string message,
                                    object arg0,
                                    object arg1,
                                    object arg2,
                                    LogLevel logLevel,
                                    string logger = DefaultLogger,
                                    [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0,
                                    [System.Runtime.CompilerServices.CallerMemberName] string methodName = "",
                                    [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "")
    {
      string resultMessage, exceptionErrorMessage;

      try
      {
        if (exceptionFlag == false && log4netConfigured == true && log4netShutdown == false)
        {
          // An index of 3 or more, or a stray brace, throws and disables logging.
          resultMessage = string.Format(message, arg0, arg1, arg2);
          Log4netMessage(resultMessage, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
          return LoggerSUCCESS;
        }
        else
          if (exceptionFlag == true)
            return LoggerEXCEPTION;
          else
            if (log4netShutdown == true)
              return LoggerSHUTDOWN;
            else
              if (log4netConfigured == false)
                return LoggerNOT_CONFIGURED;
              else
                return LoggerFAILURE;
      }
      catch (Exception ex)
      {
        exceptionFlag = true;
        exceptionErrorMessage = "Exception error while formatting message to send to Log4netMessage(). \nCheck your message string and its 3 args. \nException Message: " + ex.Message + " \nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;
        LoggerException LVLEx = new LoggerException(exceptionErrorMessage);
        LVLEx.Data.Add("VLLoggerString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 3 args]");
        throw (LVLEx);
      }
    }


    // ==================== Method: LogMessage (SVersion) with 4 message arguments ================
    /// <summary>
    /// Logs a message supplied in the argument list to a specific log file and log level (DEBUG, INFO, WARN, 
    /// ERROR, FATAL). This method allows you to specify the log level and the log file (logger).
    /// NOTE: THIS IS THE STATIC METHOD VERSION
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <param name="arg0">The parameter to place inside the message in "{0}" for the log message.</param>
    /// <param name="arg1">The parameter to place inside the message in "{1}" for the log message.</param>
    /// <param name="arg2">The parameter to place inside the message in "{2}" for the log message.</param>
    /// <param name="arg3">The parameter to place inside the message in "{3}" for the log message.</param>
    /// <param name="logLevel">The level of detail to be logged. <see cref="LogLevel">LogLevel</see></param>
    /// <param name="logger">The actual logfile to log to. Can be a custom log file specified or the default logging log file.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LogMessage(string message,
                                    object arg0,
                                    object arg1,
                                    object arg2,
                                    object arg3,
                                    LogLevel logLevel,
                                    string logger = DefaultLogger,
                                    [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0,
                                    [System.Runtime.CompilerServices.CallerMemberName] string methodName = "",
                                    [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "")
    {
      string resultMessage, exceptionErrorMessage;

      try
      {
        if (exceptionFlag == false && log4netConfigured == true && log4netShutdown == false)
        {
          // An index of 4 or more, or a stray brace, throws and disables logging.
          resultMessage = string.Format(message, arg0, arg1, arg2, arg3);
          Log4netMessage(resultMessage, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
          return LoggerSUCCESS;
        }
        else
          if (exceptionFlag == true)
            return LoggerEXCEPTION;
          else
            if (log4netShutdown == true)
              return LoggerSHUTDOWN;
            else
              if (log4netConfigured == false)
                return LoggerNOT_CONFIGURED;
              else
                return LoggerFAILURE;
      }
      catch (Exception ex)
      {
        exceptionFlag = true;
        exceptionErrorMessage = "Exception error while formatting message to send to logger. Check your message string and its 4 args. \nException: " + ex.Message + " \nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;
        LoggerException LVLEx = new LoggerException(exceptionErrorMessage);
        LVLEx.Data.Add("VLLoggerString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 4 args]");
        throw (LVLEx);
      }
    }


    // ==================== Method: LogMessage (SVersion) with 5 message arguments ================
    /// <summary>
    /// Logs a message supplied in the argument list to a specific log file and log level (DEBUG, INFO, WARN, 
    /// ERROR, FATAL). This method allows you to specify the log level and the log file (logger).
    /// NOTE: THIS IS THE STATIC METHOD VERSION
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <param name="arg0">The parameter to place inside the message in "{0}" for the log message.</param>
    /// <param name="arg1">The parameter to place inside the message in "{1}" for the log message.</param>
    /// <param name="arg2">The parameter to place inside the message in "{2}" for the log message.</param>
    /// <param name="arg3">The parameter to place inside the message in "{3}" for the log message.</param>
    /// <param name="arg4">The parameter to place inside the message in "{4}" for the log message.</param>
    /// <param name="logLevel">The level of detail to be logged. <see cref="LogLevel">LogLevel</see></param>
    /// <param name="logger">The actual logfile to log to. Can be a custom log file specified or the default logging log file.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LogMessage(string message,
                                    object arg0,
                                    object arg1,
                                    object arg2,
                                    object arg3,
                                    object arg4,
                                    LogLevel logLevel,
                                    string logger = DefaultLogger,
                                    [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0,
                                    [System.Runtime.CompilerServices.CallerMemberName] string methodName = "",
                                    [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "")
    {
      string resultMessage, exceptionErrorMessage;

      try
      {
        if (exceptionFlag == false && log4netConfigured == true && log4netShutdown == false)
        {
          // An index of 5 or more, or a stray brace, throws and disables logging.
          resultMessage = string.Format(message, arg0, arg1, arg2, arg3, arg4);
          Log4netMessage(resultMessage, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
          return LoggerSUCCESS;
        }
        else
          if (exceptionFlag == true)
            return LoggerEXCEPTION;
          else
            if (log4netShutdown == true)
              return LoggerSHUTDOWN;
            else
              if (log4netConfigured == false)
                return LoggerNOT_CONFIGURED;
              else
                return LoggerFAILURE;
      }
      catch (Exception ex)
      {
        exceptionFlag = true;
        exceptionErrorMessage = "Exception error while formatting message to send to logger. Check your message string and its 5 args. \nException: " + ex.Message + " \nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;
        LoggerException LVLEx = new LoggerException(exceptionErrorMessage);
        LVLEx.Data.Add("VLLoggerString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 5 args]");
        throw (LVLEx);
      }
    }


    // ==================== Method: LoggerLogException (SVersion) ================
    /// <summary>
    /// Logs the System.Exception to the logfile (logger)
    /// </summary>
    /// <param name="ex">The exception to be logged.</param>
    /// <param name="logger">The actual logfile to log to. Can be a custom log file specified or the default logging log file.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LoggerLogException(System.Exception ex, string logger = DefaultLogger)
    {
      string exceptionErrorMessage;

      try
      {
        if (exceptionFlag == false && log4netConfigured == true && log4netShutdown == false)
        {
          // A null ex throws inside Log4netExceptionMessage. That reaches the catch below and
          // disables all later gated logging.
          Log4netExceptionMessage(ex, logger);
          return LoggerSUCCESS;
        }
        else
          if (exceptionFlag == true)
            return LoggerEXCEPTION;
          else
            if (log4netShutdown == true)
              return LoggerSHUTDOWN;
            else
              if (log4netConfigured == false)
                return LoggerNOT_CONFIGURED;
              else
                return LoggerFAILURE;
      }
      catch (Exception LE2)
      {
        exceptionFlag = true;
        exceptionErrorMessage = "Exception error during call to Log4netExceptionMessage(). \nException Message: " + LE2.Message + " \nInner Exception: " + LE2.InnerException + " \nStack Trace: " + LE2.StackTrace;
        LoggerException LVLEx = new LoggerException(exceptionErrorMessage);
        throw (LVLEx);
      }
    }


    // ==================== Method LoggerChangeLoggingLevel (SVersion) ================
    /// <summary>
    /// THIS IS THE STATIC METHOD VERSION of the method to change the logging level between DEBUG, INFO, WARN, and ERROR
    /// </summary>
    /// <param name="logLevel">The level of detail to be logged. <see cref="LogLevel">LogLevel</see></param>
    /// <param name="loggerName">The actual logfile to log to. Can be a custom log file specified or the default logging log file.</param>
    /// <returns>An error code that represents the state of the logger after logging was done.</returns>
    public static int LoggerChangeLoggingLevel(LogLevel logLevel, string loggerName = DefaultLogger)
    {
      string exceptionErrorMessage;

      try
      {
        if (exceptionFlag == false && log4netConfigured == true && log4netShutdown == false)
        {
          // The level change is applied to every repository's threshold and to the default
          // repository's root, not only to loggerName. See Log4netChangeLoggingLevel.
          Log4netChangeLoggingLevel(logLevel, loggerName);
          return LoggerSUCCESS;
        }
        else
          if (exceptionFlag == true)
            return LoggerEXCEPTION;
          else
            if (log4netShutdown == true)
              return LoggerSHUTDOWN;
            else
              if (log4netConfigured == false)
                return LoggerNOT_CONFIGURED;
              else
                return LoggerFAILURE;
      }
      catch (Exception LE2)
      {
        exceptionFlag = true;
        exceptionErrorMessage = "Exception error calling Log4netChangeLoggingLevel(). \nException Message: " + LE2.Message + " \nInner Exception: " + LE2.InnerException + " \nStack Trace: " + LE2.StackTrace;
        LoggerException LVLEx = new LoggerException(exceptionErrorMessage);
        throw (LVLEx);
      }
    }



    #region The other logging functions
    // ==================== Method LogShutdownLogger ================
    /// <summary>
    /// Provides a way for the client program to shutdown the logger.
    /// </summary>
    public static void LogShutdownLogger()
    {
      // The flag is set first so gated calls return LoggerSHUTDOWN from here on. Ungated methods
      // still reach log4net after this.
      log4netShutdown = true;
      Log4netShutdown();
    }

    #endregion The other logging functions



    // This was added to support timing tests by giving the ability to add more log entries without opening the actual
    // actual file every time a log entry is sent to the log file. This makes sense because otherwise it would take too KLong
    // to open the log file and save it per log entry and I wanted the timing test to be accurate.
    public static void LogMessageTimingTest(string message, LogLevel logLevel = LogLevel.INFO, string logger = DefaultLogger)
    {
      // No flag checks and no caller suffix, since file and method are empty. A failure still
      // latches exceptionFlag inside Log4netMessage and throws.
      Log4netMessage(message, logger, logLevel, "", "", 0);
    }



    #region These methods do not support including File and Line number
    // ==================== Method: LogMessages existing to allow max of 6 message arguments =================
    //
    // **** NOT USED WITH STATEMENT MACROS DUE TO NO FILE/LINE NUMBER SUPPORT ****
    //
    /// <summary>
    /// Logs a message supplied in the argument list to a specific logging source and log level.
    /// This method allows you to specify the log file (logger) and the log level.
    /// NOTE: THIS IS THE STATIC METHOD VERSION
    /// 
    /// I--mainly added this to support logging messages using the STM_RAW_MESSAGES statement macro which 
    /// supports a maximum of 6 strings and does not require the end user to pass in a filename and line
    /// number. Its basically a message logging logging statement that allows the smallest number of logging
    /// text functionality and flexibility.
    /// </summary>
    /// <param name="message">Must contain at least the message string argument and up to 6 parameters to be place inside the message appropriately.</param>
    public static void LogMessages(string message, params object[] args)
    {
      // get count of args
      int numArgs = args.Length;
      // Preset text used only when more than 6 args are passed, because the switch has no default
      // branch. Example: 7 args logs "7 arguments were passed to the log function...". An explicit
      // null array throws NullReferenceException at args.Length.
      string resultMessage = (numArgs + " arguments were passed to the log function. Only a maximum of 6 arguments are supported. \nMessage was: " + message);
      switch (numArgs)
      {
        case 0:
          // With no args the message is logged verbatim, so braces such as "{0}" stay literal text
          // instead of throwing.
          resultMessage = message;
          break;

        case 1:
          // Formatting errors here are not caught in this method. The LoggerException comes from
          // nowhere; the FormatException reaches the caller directly and exceptionFlag is not set.
          resultMessage = string.Format(message, args[0]);
          break;

        case 2:
          resultMessage = string.Format(message, args[0], args[1]);
          break;

        case 3:
          resultMessage = string.Format(message, args[0], args[1], args[2]);
          break;

        case 4:
          resultMessage = string.Format(message, args[0], args[1], args[2], args[3]);
          break;

        case 5:
          resultMessage = string.Format(message, args[0], args[1], args[2], args[3], args[4]);
          break;

        case 6:
          resultMessage = string.Format(message, args[0], args[1], args[2], args[3], args[4], args[5]);
          break;
      }//End switch

      //However we ended up with the message, log it here
      Log4netMessage(resultMessage, DefaultLogger, LogLevel.INFO, "", "", 0);
    }//End funct LogMessages




    /// <summary>
    /// Logs a message supplied in the argument list to a specific logging source and log level.
    /// This method allows you to specify the log file (logger) and the log level.
    /// NOTE: THIS IS THE STATIC METHOD VERSION
    /// 
    /// I--mainly added this to support logging messages using the STM_RAW_MESSAGES statement macro which 
    /// supports a maximum of 6 strings and does not require the end user to pass in a filename and line
    /// number. Its basically a message logging logging statement that allows the smallest number of logging
    /// text functionality and flexibility.
    /// 
    /// This function is for creating a delimited section between some long running process in the log file.
    /// </summary>
    /// <param name="message">Must contain at least the message string argument and up to 6 parameters to be place inside the message appropriately. The messages logged will be delimited from each other for easily knowing when messages from a particular process were logged to the logfile.</param>
    public static void LogDelimitedMessages(string message, params object[] args)
    {
      // Markers and body always go to DefaultLogger at INFO. If the body throws while formatting,
      // the end marker is never written.
      Log4netMessage("***************  START OF DELIMITED SECTION  ***************", DefaultLogger, LogLevel.INFO, "", "", 0);
      LogMessages(message, args);
      Log4netMessage("***************   END OF DELIMITED SECTION   ***************", DefaultLogger, LogLevel.INFO, "", "", 0);
    }//End funct LogMessages




    /// <summary>
    /// Logs a message supplied in the argument list to a specific logging source and log level.
    /// This method allows you to specify the log file (logger) and the log level.
    /// NOTE: THIS IS THE STATIC METHOD VERSION
    /// 
    /// I--mainly added this to support logging messages using the STM_RAW_MESSAGES statement macro which 
    /// supports a maximum of 6 strings and does not require the end user to pass in a filename and line
    /// number. Its basically a message logging logging statement that allows the smallest number of logging
    /// text functionality and flexibility.
    /// 
    /// This function is for creating a delimited section between some long running process in the log file.
    /// </summary>
    /// <param name="message">Must contain at least the message string argument and up to 6 parameters to be place inside the message appropriately. The messages logged will be delimited from each other for easily knowing when messages from a particular process were logged to the logfile.</param>
    public static void LogDelimitedMessages(LogLevel logLevel, string logger, string message, params object[] args)
    {
      // Markers use the same logger and level as the body. A level below the logger's threshold
      // drops the markers along with the message.
      Log4netMessage("***************  START OF DELIMITED SECTION  ***************", logger, logLevel, "", "", 0);
      LogMessages(logLevel, logger, message, args);
      Log4netMessage("***************   END OF DELIMITED SECTION   ***************", logger, logLevel, "", "", 0);
    }//End funct LogMessages




    /// <summary>
    /// Logs a message supplied in the argument list to a specific logging source and log level.
    /// This method allows you to specify the log file (logger) and the log level.
    /// NOTE: THIS IS THE STATIC METHOD VERSION
    /// 
    /// I--mainly added this to support logging messages using the STM_RAW_MESSAGES statement macro which 
    /// supports a maximum of 6 strings and does not require the end user to pass in a filename and line
    /// number. Its basically a message logging logging statement that allows the smallest number of logging
    /// text functionality and flexibility.
    /// </summary>
    /// <param name="message">Must contain at least the message string argument and up to 6 parameters to be place inside the message appropriately.</param>
    public static void LogMessages(LogLevel logLevel, string logger, string message, params object[] args)
    {
      // get count of args
      int numArgs = args.Length;

      // Construct the args into our formatted message result
      string resultMessage = "";
      // Unlike the DefaultLogger overload, the text for more than 6 args is assigned in the
      // default branch. The initial empty string is always overwritten.
      switch (numArgs)
      {
        case 0:
          resultMessage = message;
          break;
        case 1:
          resultMessage = string.Format(message, args[0]);
          break;
        case 2:
          resultMessage = string.Format(message, args[0], args[1]);
          break;
        case 3:
          resultMessage = string.Format(message, args[0], args[1], args[2]);
          break;
        case 4:
          resultMessage = string.Format(message, args[0], args[1], args[2], args[3]);
          break;
        case 5:
          resultMessage = string.Format(message, args[0], args[1], args[2], args[3], args[4]);
          break;
        case 6:
          resultMessage = string.Format(message, args[0], args[1], args[2], args[3], args[4], args[5]);
          break;
        default:
          resultMessage = (numArgs + " arguments were passed to the log function. Only a maximum of 6 arguments are supported. \nMessage was: " + message);
          break;
      }//End switch

      //However we ended up with the message, log it here
      Log4netMessage(resultMessage, logger, logLevel, "", "", 0);
    }//End funct LogMessages

    #endregion These methods do not support including File and Line number





    // This method configures the default Log4net logger
    internal static void Log4NetConfigure(string executableName)
    {
      // Runs only until one configuration succeeds. A later call with a different executable name
      // is ignored, so the first name decides the log and config files. After a failed attempt the
      // flag is still false and a retry runs again. exceptionFlag stays set, though, so gated
      // calls still return LoggerEXCEPTION.
      if (!log4netConfigured)
      {
        string logConfigFilePath = "";

        try
        {
          FileInfo configFile;
          string sectionHeaderContents4Log4net = string.Empty;
          string sectionConfigSectionsContents4Log4net = string.Empty;
          string sectionLoggerContents4Log4net = string.Empty;
          // Example: "Tool" gives "Tool.log" and "Tool_LoggerConfig.xml". An empty name gives
          // ".log", and the file name generated when no config exists becomes "_LoggerConfig.xml".
          string logFileName = executableName + ".log";
          string loggerConfigFilename = executableName + "_LoggerConfig.xml";

          // With no executable name, the config looked for is VLLogger_DefaultConfig.xml in the
          // application base directory.
          if (string.IsNullOrEmpty(executableName))
          {
            configFile = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "VLLogger_DefaultConfig.xml");
            logConfigFilePath = AppDomain.CurrentDomain.BaseDirectory + "VLLogger_DefaultConfig.xml";
          }
          else
          {
            configFile = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + loggerConfigFilename);
            logConfigFilePath = AppDomain.CurrentDomain.BaseDirectory + loggerConfigFilename;
          }

          // If the config file didn't exist then create one on the fly using the passed in executable name.
          if (!configFile.Exists)
          {
            // create an xml logger config file on the fly using the name of the executable
            XmlDocument config = new XmlDocument();

            // The document is built as three string pieces, one per section, and concatenated for
            // LoadXml. The split has no meaning beyond grouping.
            sectionConfigSectionsContents4Log4net = sectionConfigSectionsContents4Log4net + "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            sectionConfigSectionsContents4Log4net = sectionConfigSectionsContents4Log4net + "<configuration>";
            sectionConfigSectionsContents4Log4net = sectionConfigSectionsContents4Log4net + "<configSections>";
            sectionConfigSectionsContents4Log4net = sectionConfigSectionsContents4Log4net + "<section name=\"log4net\" type=\"log4net.Config.Log4NetConfigurationSectionHandler, log4net\"/>";
            sectionConfigSectionsContents4Log4net = sectionConfigSectionsContents4Log4net + "</configSections>";

            sectionHeaderContents4Log4net = sectionHeaderContents4Log4net + "<log4net>";
            // The errorHandler type must match CustomLog4netErrorHandler's namespace-qualified
            // name, because log4net creates it from this string.
            sectionHeaderContents4Log4net = sectionHeaderContents4Log4net + "<appender name=\"VLFileAppender\" type=\"log4net.Appender.RollingFileAppender\"><errorHandler type=\"MelneRa.Logger.CustomLog4netErrorHandler\"/>";
            // appendToFile keeps earlier sessions in the same file. Rolling is by size with a 20MB
            // cap.
            sectionHeaderContents4Log4net = sectionHeaderContents4Log4net + "<file value=\"" + logFileName + "\"/><encoding value=\"utf-8\"/><appendToFile value=\"true\"/><rollingStyle value=\"Size\"/><maximumFileSize value=\"20MB\"/>";
            // With 0 backups log4net keeps no rolled files. When the cap is reached, the file
            // restarts and older entries are discarded.
            sectionHeaderContents4Log4net = sectionHeaderContents4Log4net + "<maxSizeRollBackups value=\"0\"/>";
            sectionHeaderContents4Log4net = sectionHeaderContents4Log4net + "<layout type=\"log4net.Layout.PatternLayout\">";
            // &#13;&#10; is an escaped CR LF pair; two of them leave blank lines between appended
            // sessions. executableName is inserted unescaped into an attribute, so a name
            // containing a quote, & or < makes LoadXml throw. That lands in the general catch.
            sectionHeaderContents4Log4net = sectionHeaderContents4Log4net + "<header value=\"&#13;&#10;&#13;&#10;====================+  BEGIN " + executableName + " LOG SESSION  +====================&#13;&#10;\"/>";
            sectionHeaderContents4Log4net = sectionHeaderContents4Log4net + "<footer value=\"=====================-  END " + executableName + " LOG SESSION  -=====================&#13;&#10;\"/>";
            // The pattern holds only date, level and message. File, function and line appear only
            // because Log4netMessage appends them to the message text.
            sectionHeaderContents4Log4net = sectionHeaderContents4Log4net + "<conversionPattern value=\"%date %level - %message%newline\"/>";
            sectionHeaderContents4Log4net = sectionHeaderContents4Log4net + "</layout>";
            sectionHeaderContents4Log4net = sectionHeaderContents4Log4net + "</appender>";


            // No level here, so this logger inherits root's INFO until Log4netChangeLoggingLevel
            // sets one.
            sectionLoggerContents4Log4net = sectionLoggerContents4Log4net + "<logger name=\"VLLogger\"></logger>";


            // With INFO at root, DEBUG calls produce nothing until the level is lowered at runtime
            // or in the file.
            sectionLoggerContents4Log4net = sectionLoggerContents4Log4net + "<root><level value=\"INFO\"/><!-- valid values: ALL, DEBUG, INFO, WARN, ERROR, FATAL, OFF --><appender-ref ref=\"VLFileAppender\"/></root>";
            sectionLoggerContents4Log4net = sectionLoggerContents4Log4net + "</log4net>";
            sectionLoggerContents4Log4net = sectionLoggerContents4Log4net + "</configuration>";

            config.LoadXml(sectionConfigSectionsContents4Log4net + sectionHeaderContents4Log4net + sectionLoggerContents4Log4net);
            config.PreserveWhitespace = true;
            try
            {
              // The relative file name resolves against the process's current directory. The
              // existence check below uses the same relative name.
              config.Save(loggerConfigFilename);
            }
            catch
            {
              string log4netConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "\\" + loggerConfigFilename;
              string newExceptionErrorMessage = "Error trying to save the configuration file to disk: " + log4netConfigFilename +
                ". The program tried to create and save this file to enable logging but was unsuccessful.";
              throw new LoggerException(newExceptionErrorMessage);
            }

            // logConfigFilePath switches to the relative name only after the save succeeded and
            // the file is found. Otherwise configuration stops with a LoggerException.
            if (System.IO.File.Exists(loggerConfigFilename))
            {
              logConfigFilePath = loggerConfigFilename;
            }
            else
            {
              string log4netConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "\\" + loggerConfigFilename;
              string newExceptionErrorMessage = "Error: Unable to find the configuration file which is needed to configure the logging application. The program is looking for " + log4netConfigFilename +
                ". The program tried to create this file to enable logging but was unsuccessful.";
              throw new LoggerException(newExceptionErrorMessage);
            }
          }//End if config file exists


          // configure the log4net library to use the config file with all of the settings
          log4net.Config.XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(logConfigFilePath));

          // ConfigureAndWatch also reapplies the file when it changes on disk, so a level edited
          // in the XML takes effect while running. The flag is set only after that call returns.
          log4netConfigured = true;
        }//End try

        catch (LoggerException LVLEx)
        {
          // Save and existence failures arrive here with log4netConfigured still false. Only
          // exceptionFlag is latched.
          exceptionFlag = true;
          throw LVLEx;
        }


        catch (Exception ex)
        {
          // log4netConfigured is forced back to false so a later call retries the configuration.
          // exceptionFlag still blocks gated logging.
          exceptionFlag = true;
          log4netConfigured = false;
          string newExceptionErrorMessage = "Exception error in Log4NetConfigure() while " +
            " attempting to configure log4net using " + logConfigFilePath + ".\n" +
            "  Check config file " + logConfigFilePath + ".\n" +
            "  Exception Message: " + ex.Message +
            "  Inner Exception: " + ex.InnerException +
            "  Stack Trace: " + ex.StackTrace;
          throw new LoggerException(newExceptionErrorMessage);
        }




        // We need to make sure the logger log4net members are setup before using them
        try
        {
          // This test write runs after log4netConfigured is already true. A failure here sets
          // exceptionFlag but leaves the configured flag on, so gated calls return
          // LoggerEXCEPTION.
          ILog log = LogManager.GetLogger(DefaultLogger);
          log.Info("Log4Net was successfully configured!");
        }
        catch (Exception ex)
        {

          exceptionFlag = true;
          string newExceptionErrorMessage = "Exception in Log4NetConfigure() during call to the log4net.GetLogger() function.\n" +
          "Unable to obtain a logger interface for logging. Exception Message: " + ex.Message +
          "  Inner Exception: " + ex.InnerException +
          "  Stack Trace: " + ex.StackTrace;
          throw new LoggerException(newExceptionErrorMessage);
        }
      }
    }//End Method Log4NetConfiguration






    // This method will return the logging level set for the specified logger
    internal static LogLevel GetCurrentLog4netLogLevel(string logger = DefaultLogger)
    {
      log4net.ILog iLogger;

      iLogger = log4net.LogManager.GetLogger(logger);

      // Checks run from most to least verbose and the first enabled level wins. Example: a WARN
      // threshold fails IsDebugEnabled and IsInfoEnabled, then passes IsWarnEnabled, so WARN is
      // returned.
      if (iLogger.IsDebugEnabled)
        return LogLevel.DEBUG;
      else
        if (iLogger.IsInfoEnabled)
          return LogLevel.INFO;
        else
          if (iLogger.IsWarnEnabled)
            return LogLevel.WARN;
          else
            if (iLogger.IsErrorEnabled)
              return LogLevel.ERROR;
            else
              if (iLogger.IsFatalEnabled)
                return LogLevel.FATAL;

      // If none of the above are set return debug and log an error message
      Log4netMessage("ERROR: Unsupported log level in GetCurrentLog4netLogLevel() method.", logger, LogLevel.ERROR, "", "", 0);
      // Reached only when every level is disabled, as with OFF. The ERROR message above is itself
      // suppressed in that case.
      return LogLevel.DEBUG;
    }//End function GetCurrentLog4netLogLevel





    // ==================== Method Log4netMessage ================
    // This is the method that actually interacts with the log4net log file
    internal static void Log4netMessage(string message,
      string logger,
      LogLevel logLevel,
      string sourceFilePath,
      string methodName,
      int sourceLineNumber)
    {
      string newMessage;

      try
      {
        newMessage = "";
        // The caller suffix is skipped only when both path and method are empty. Example with both
        // set: "Started  File: C:\src\A.cs  Function: Run();  line: 42".
        if (string.IsNullOrEmpty(sourceFilePath) && string.IsNullOrEmpty(methodName))
        {
          newMessage = message;
        }
        else
        {
          newMessage = message + "  " +
            "File: " + sourceFilePath + "  " +
            "Function: " + methodName + "();  " +
            "line: " + sourceLineNumber;
        }


        log4net.ILog iLogger;

        // A name absent from the config still yields a logger. Through log4net's hierarchy it
        // inherits root's level and appender.
        iLogger = log4net.LogManager.GetLogger(logger);
        switch (logLevel)
        {
          case LogLevel.DEBUG:
            iLogger.Debug(newMessage);
            break;
          case LogLevel.INFO:
            iLogger.Info(newMessage);
            break;
          case LogLevel.WARN:
            iLogger.Warn(newMessage);
            break;
          case LogLevel.ERROR:
            iLogger.Error(newMessage);
            break;
          case LogLevel.FATAL:
            iLogger.Fatal(newMessage);
            break;
          // Reached only for values outside the five named levels, such as a cast integer; those
          // log at DEBUG.
          default:
            iLogger.Debug(newMessage);
            break;
        }//End Switch

      }//End Try
      catch (Exception ex)
      {
        // Every caller path runs through here, so a log4net failure disables gated logging for the
        // rest of the process.
        exceptionFlag = true;
        string newExceptionErrorMessage = "Exception error while attempting to send a message to the log file (Log4netMessage). \nException Message: " + ex.Message + " \nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;
        throw new LoggerException(newExceptionErrorMessage);
      }
    }//End function Log4netMessage






    // ==================== Method Log4netExceptionMessage ================
    // This is the method that actually interacts with the log4net Message
    /// <summary>
    /// Logs the System.Exception to the logger's logfile.
    /// </summary>
    /// <param name="ex">The exception to be logged.</param>
    /// <param name="logger">The actual logfile to log to. Can be a custom log file specified or the default logging log file.</param>
    internal static void Log4netExceptionMessage(System.Exception ex, string logger)
    {
      ILog iLogger;
      iLogger = log4net.LogManager.GetLogger(logger);
      // Logged at ERROR with ex.ToString(), which includes the type, message, inner exceptions and
      // stack trace.
      iLogger.ErrorFormat(ex.ToString());
    }//End function Log4netExceptionMessage







    // ==================== Method Log4netChangeLoggingLevel ================
    /// <summary>
    /// THIS IS THE STATIC METHOD VERSION of the method to change the logging level between DEBUG, INFO, WARN, and ERROR
    /// </summary>
    /// <param name="logLevel">The level of detail to be logged. <see cref="LogLevel">LogLevel</see></param>
    /// <param name="loggerName">The actual logfile to log to. Can be a custom log file specified or the default logging log file.</param>
    internal static void Log4netChangeLoggingLevel(LogLevel logLevel, string loggerName)
    {
      // The enum names DEBUG, INFO, WARN, ERROR and FATAL are used as keys into log4net's
      // LevelMap. Renaming an enum member breaks this lookup.
      string logLevelString = logLevel.ToString();

      //Get handle to specified logger to know which logger's log level is being changed
      log4net.ILog iLogger = log4net.LogManager.GetLogger(loggerName);

      //Get the current log level
      string oldLogLevelSetting = "---";
      // Read before any change so the INFO message below can report the old and new level.
      if (iLogger.IsDebugEnabled)
        oldLogLevelSetting = "DEBUG";
      else
        if (iLogger.IsInfoEnabled)
          oldLogLevelSetting = "INFO";
        else
          if (iLogger.IsWarnEnabled)
            oldLogLevelSetting = "WARN";
          else
            if (iLogger.IsErrorEnabled)
              oldLogLevelSetting = "ERROR";
            else
              if (iLogger.IsFatalEnabled)
                oldLogLevelSetting = "FATAL";

      // This will loop through all of the repositories and update their contained loggers's with the new logging level programatically
      try
      {
        //First get all of the repositories
        log4net.Repository.ILoggerRepository[] repositories = log4net.LogManager.GetAllRepositories();

        //Now loop through each repository and find the log matching the specific one we are trying to change
        foreach (log4net.Repository.ILoggerRepository repository in repositories)
        {
          // Each repository's threshold is moved too. Changing only logger levels would not let
          // events through a repository threshold that is set higher. A repository that is not a
          // Hierarchy fails the cast below, which latches exceptionFlag.
          repository.Threshold = repository.LevelMap[logLevelString];
          log4net.Repository.Hierarchy.Hierarchy h = (log4net.Repository.Hierarchy.Hierarchy)repository;
          log4net.Core.ILogger[] loggers = h.GetCurrentLoggers();

          //Loop through named loggers and find the one we need to change
          foreach (log4net.Core.ILogger logger in loggers)
          {
            // Exact, case-sensitive match. Only loggers already created appear in
            // GetCurrentLoggers; the GetLogger call above guarantees loggerName exists in the
            // default repository.
            if (logger.Name == loggerName)
            {
              ((log4net.Repository.Hierarchy.Logger)logger).Level = h.LevelMap[logLevelString];
              string message = "Logging level programatically changed from " + oldLogLevelSetting + " to " +
                logLevelString + " for " + loggerName + " logger";
              // Written after the new level applies. Changing to WARN, ERROR or FATAL suppresses
              // this INFO line itself.
              iLogger.Info(message);
            }
          }
        }


        //Update the Root Logger
        log4net.Repository.Hierarchy.Hierarchy hier = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
        // Root is set in the default repository only. Every logger without its own level inherits
        // it.
        log4net.Repository.Hierarchy.Logger root = hier.Root;
        root.Level = hier.LevelMap[logLevelString];
      }
      catch (Exception ex)
      {
        // Any failure latches exceptionFlag. Some repositories may already carry the new
        // threshold.
        exceptionFlag = true;
        string newExceptionErrorMessage = "Exception error while attempting to change the loggers logging level from " +
        oldLogLevelSetting + " to " + logLevelString + ". \nException Message: " + ex.Message +
        " \nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;
        throw new LoggerException(newExceptionErrorMessage);
      }
    }//End method Log4netChangeLoggingLevel





    // ==================== Method Log4netShutdown ================
    internal static void Log4netShutdown()
    {
      // Closes all appenders, which writes the layout footer ("END ... LOG SESSION") to the file.
      log4net.LogManager.Shutdown();
    }


  }
}
