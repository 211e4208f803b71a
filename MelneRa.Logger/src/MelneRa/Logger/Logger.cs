using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Runtime.CompilerServices;

namespace MelneRa.Logger
{
    /// <summary>
    /// this is a singleton class that sets up the log4net unitlity/whatever-utility-is-in-use
    /// as we need it and manages only one instance of the log regardless of how many
    /// apps/DLLs try to use it...
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Class constants
        /// </summary>
        private const bool SUCCESS = true;
        private const bool FAIL = false;

        /// <summary>
        /// LogUtility logger return constants
        /// </summary>
        private const Int32 LoggerSUCCESS = 0;         //< the log message was sent.
        private const Int32 LoggerFAILURE = 1;         //< log4net was not configured.
        private const Int32 LoggerEXCEPTION = 2;       //< an exception was trapped and thrown.
        private const Int32 LoggerNOT_CONFIGURED = 3;  //< the logger tried to LogMessage before the file transfer logger was configured with Log4NetConfigure().
        private const Int32 LoggerSHUTDOWN = 4;        //< the logger tried to LogMessage after the LogShutdown() was called.

        //------------------------------------------------------------------------------------------------------
        // SINGLETON LOGGER CLASS: see https://www.codeproject.com/Articles/370249/Is-this-the-best-Singleton-C-Has-Ever-Been-Around
        // METHOD AND PROPERY LISTINGS:
        //
        //     1. ConfigureLogger()
        //     2. LogMessage()
        //     2.1 LogMessage(1..5 object args)
        //     2.2 LogMessages()
        //     2.2.1 LogMessages(6 args)
        //     3. LogDebugMessage()
        //     4. LogInfoMessage()
        //     5. LogWarningMessage()
        //     6. LogErrorMessage()
        //     7. LogFatalMessage()
        //     8. LoggerLogException()
        //     9. LogChangeLoggingLevel()
        //     10. LogShutdownLogger()
        //     11. LogMessageTimingTest()
        //
        //------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Default logger name - these are set up in the log4net configUri file.
        /// </summary>
        private const string DefaultLogger = "QuaraRex";

        /// <summary>
        /// The default log level.
        /// </summary>
        private const LogLevel DefaultLogLevel = LogLevel.INFO;

        /// <summary>
        /// Flag used to tell whether log4net has been configured or not. The Configure method must be called before
        /// any Log methods are called, otherwise the log statement will be ignored. This flag lets the user know
        /// that this error has been made so that the code can be fixed.
        /// </summary>
        private static bool log4netConfigured = false;

        /// <summary>
        /// A flag which indicates that an exception was thrown inside the logger. Once true, continue to return
        /// false so that additional exceptions are not raised in the logger.
        /// </summary>
        private static bool exceptionFlag = false;

        /// <summary>
        /// Flag which will prevent the logger from logging any messages once it has been shutdown.
        /// </summary>
        private static bool log4netShutdown = false;

        // Singleton
        private static volatile Logger singletonLoggerInstance = null;
        private static readonly object padlock = new object();

        /// <summary>
        /// private constructor overloads.
        /// </summary>
        private Logger() { }

        /// <summary>
        /// Clears the shared configured flag before configuring, but Log4NetConfigure only does
        /// work while that flag is false, so a rebuilt instance reconfigures log4net from the
        /// config file.
        /// </summary>
        private Logger(string executableName)
        {
            // prepare our needs to set up the logger singleton
            log4netConfigured = false;

            // Configuration exceptions propagate out of the constructor, so
            // singletonLoggerInstance stays null and the next CreateLoggerInstance call tries
            // again. By then exceptionFlag is already set, so any later log call returns
            // LoggerEXCEPTION.
            ConfigureLogger(executableName);
        }

        #region " Properties and Methods "

        /// <summary>
        /// Call this method to get the singleton object
        /// be sure to configure the logger after using this! eg: someLogger.ConfigureLogger();
        /// </summary>
        public static Logger CreateLoggerInstance()
        {
            // Returns null on every call and clears the cached instance, so a later
            // CreateLoggerInstance(executableName) builds a new Logger and runs its constructor
            // again.
            singletonLoggerInstance = null;
            return singletonLoggerInstance;
        }

        /// <summary>
        /// Call this method to get the singleton objection
        /// parameter must be the file transfer exe name, eg: executableName = "VirtualVaultSR.exe"
        /// </summary>
        public static Logger CreateLoggerInstance(string executableName)
        {
            // Double-checked creation: the outer test skips the lock once an instance exists, and
            // the inner test under the lock makes sure two racing threads build only one Logger.
            // The field is volatile so the unlocked read sees a fully published reference.
            if (singletonLoggerInstance == null)
            {
                // lock this later in case multiple threads call this method!
                lock (padlock)
                {
                    // this lock is non-conditional to make sure that only one thread will ever
                    // be passed to the line below creating the logger isntance!
                    if (singletonLoggerInstance == null)
                    {
                        // Only the first executableName takes effect. Later calls with a different
                        // name get back this same instance and its configuration.
                        singletonLoggerInstance = new Logger(executableName);
                    }
                }

            }

            return singletonLoggerInstance;
        }

        #endregion

        /// <summary>
        /// Configures log4net with the specified configuration file.
        /// Configure log4net using the log4net config file.
        /// </summary>
        public void ConfigureLogger(string executableName, LogUtility logUtilityBeingUsed = LogUtility.LOG4NET)
        {
            // eventually choose which logger we are going to use, but for now just log4net
            switch (logUtilityBeingUsed)
            {
                // Only log4net is handled. Any other LogUtility value falls through the switch,
                // configures nothing and raises no error.
                case LogUtility.LOG4NET:
                    Log4NetConfigure(executableName);
                    break;
            }
        }

        /// <summary>
        /// Logs a DEBUG message to the configured log file.
        /// </summary>
        public int LogDebugMessage(string message)
        {
            return LogMessage(message, LogLevel.DEBUG);
        }

        /// <summary>
        /// Logs an INFO message to the configured log file.
        /// </summary>
        public int LogInfoMessage(string message)
        {
            return LogMessage(message, LogLevel.INFO);
        }

        /// <summary>
        /// Logs a WARN message to the configured log file.
        /// </summary>
        public int LogWarningMessage(string message)
        {
            return LogMessage(message, LogLevel.WARN);
        }

        /// <summary>
        /// Logs an ERROR message to the configured log file.
        /// </summary>
        public int LogErrorMessage(string message)
        {
            return LogMessage(message, LogLevel.ERROR);
        }

        /// <summary>
        /// Logs a FATAL message to the configured log file.
        /// </summary>
        public int LogFatalMessage(string message)
        {
            return LogMessage(message, LogLevel.FATAL);
        }

        /// <summary>
        /// Logs a message to the file transfer log file. NOTE: getting the currently executing function name callstack crashes even with
        /// the try catch clause around the request. It seems like it works the first time through but then fails on the return func([[Junk]]) and returns the 
        /// exception when getting the name of the class executing at the fourth level in the stack trace - its always a local variable class so maybe there is some
        /// state that gets misaligned with something dyunamic...
        /// </summary>
        /// <param name="message">the message being logged (auto appends the executing method name at the end)</param>
        /// <param name="logLevel">valid levels to use: LogLevel.INFO, LogLevel.WARN, LogLevel.ERROR, LogLevel.FATAL, LogLevel.DEBUG</param>
        /// <param name="logger">(optional) default value is to log to QuaraRex (executable (VirtualVault.Services.Serivce.dll)) which writes to the LOGGER_FILE environment variable value</param>
        /// <param name="sourceLineNumber">the line number of a source file being logged; the value is set by the compiler so you shouldn't need to pass it in...</param>
        /// <param name="methodName">the value of the currently executing method; the value is set by the compiler so you shouldn't need to pass it in...</param>
        /// <param name="sourceFilePath">the path of the source file for the method being logged; the value is set by the compiler so you shouldn't need to pass it in...</param>
        /// <returns>LoggerSUCCESS => success, LoggerFAILURE => error occurred, LoggerEXCEPTION => an exception occurred, LoggerNOT_CONFIGURED => the logger was not configured prior to making the logging call, LoggerSHUTDOWN => the logger was shut down</returns>
        public int LogMessage(string message, LogLevel logLevel, string logger = DefaultLogger, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string methodName = "", [CallerFilePath] string sourceFilePath = "")
        {
            string formattedLoggerErrorMsg = "";
            try
            {
                // Logging happens only while no earlier logger exception was recorded,
                // configuration succeeded and shutdown has not run. The else branch reports which
                // of these blocked the call.
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    // The caller-info arguments filled in by the compiler are passed on, so
                    // Log4netMessage appends file, method and line to the text.
                    Log4netMessage(message, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else
                {
                    // Order of precedence is exception first, then shutdown, then not configured.
                    // A logger that failed and was later shut down reports LoggerEXCEPTION.
                    if (exceptionFlag)
                    {
                        return LoggerEXCEPTION;
                    }
                    if (log4netShutdown)
                    {
                        return LoggerSHUTDOWN;
                    }
                    if (log4netConfigured == false)
                    {
                        return LoggerNOT_CONFIGURED;
                    }
                    // Cannot be reached, because the three checks above cover every way the guard
                    // can be false. It is kept so every path returns a code.
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                // Once set, exceptionFlag is never cleared anywhere in this class. Every later
                // call to any guarded method returns LoggerEXCEPTION instead of logging.
                exceptionFlag = true;
                formattedLoggerErrorMsg = "Exception error while formatting message to send to logger. " + "\n" + "Check the string passed into LogMessage(). (no args)  " + "\n" + "Exception: " + ex.Message + "\n" + "Inner Exception: " + ex.InnerException + " " + "\n" + "Stack Trace: " + ex.StackTrace;
                // Wraps the failure in a LoggerException so callers can catch logger faults
                // separately. The Data entry tells them the message already holds the inner
                // exception and stack trace text.
                throw new LoggerException(formattedLoggerErrorMsg)
                {
                    Data = { { "QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 0 args]" } }
                };
            }
        }

        /// <summary>
        /// Logs a message to the file transfer log file. NOTE: getting the currently executing function name callstack crashes even with
        /// the try catch clause around the request. It seems like it works the first time through but then fails on the return func([[Junk]]) and returns the 
        /// exception when getting the name of the class executing at the fourth level in the stack trace - its always a local variable class so maybe there is some
        /// state that gets misaligned with something dyunamic...
        /// </summary>
        /// <param name="message">the message being logged (auto appends the executing method name at the end)</param>
        /// <param name="logLevel">valid levels to use: LogLevel.INFO, LogLevel.WARN, LogLevel.ERROR, LogLevel.FATAL, LogLevel.DEBUG</param>
        /// <param name="logger">(optional) default value is to log to QuaraRex (executable (VirtualVault.Services.Serivce.dll)) which writes to the LOGGER_FILE environment variable value</param>
        /// <returns>LoggerSUCCESS => success, LoggerFAILURE => error occurred, LoggerEXCEPTION => an exception occurred, LoggerNOT_CONFIGURED => the logger was not configured prior to making the logging call, LoggerSHUTDOWN => the logger was shut down</returns>
        public int LogMessage(string message, object arg0, LogLevel logLevel, string logger = DefaultLogger, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string methodName = "", [CallerFilePath] string sourceFilePath = "")
        {
            string messageWithArgs;
            string formattedLoggerErrorMsg;

            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    // string.Format throws FormatException when the message has a placeholder
                    // above {0} or unbalanced braces, and ArgumentNullException when message is
                    // null. For example, "a {1}" with one arg throws. Both land in the catch below
                    // and disable the logger.
                    messageWithArgs = string.Format(message, arg0);
                    Log4netMessage(messageWithArgs, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else
                {
                    if (exceptionFlag)
                    {
                        return LoggerEXCEPTION;
                    }
                    if (log4netShutdown)
                    {
                        return LoggerSHUTDOWN;
                    }
                    if (log4netConfigured == false)
                    {
                        return LoggerNOT_CONFIGURED;
                    }
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                exceptionFlag = true;
                formattedLoggerErrorMsg = "Exception error while formatting message to send to Log4netMessage(). " + "\n" + "Check your message string and its 1 arg. " + "\n" + "Exception Message: " + ex.Message + " " + "\n" + "Inner Exception: " + ex.InnerException + " " + "\n" + "Stack Trace: " + ex.StackTrace;
                throw new LoggerException(formattedLoggerErrorMsg)
                {
                    Data = { { "QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 1 args]" } }
                };   // a standard visual studio unhandled exception IDE pop-up will occur.
            }
        }

        /// <summary>
        /// Logs a message to the file transfer log file. NOTE: getting the currently executing function name callstack crashes even with
        /// the try catch clause around the request. It seems like it works the first time through but then fails on the return func([[Junk]]) and returns the 
        /// exception when getting the name of the class executing at the fourth level in the stack trace - its always a local variable class so maybe there is some
        /// state that gets misaligned with something dyunamic...
        /// </summary>
        /// <param name="message">the message being logged (auto appends the executing method name at the end)</param>
        /// <param name="logLevel">valid levels to use: LogLevel.INFO, LogLevel.WARN, LogLevel.ERROR, LogLevel.FATAL, LogLevel.DEBUG</param>
        /// <param name="logger">(optional) default value is to log to QuaraRex (executable (VirtualVault.Services.Serivce.dll)) which writes to the LOGGER_FILE environment variable value</param>
        /// <returns>LoggerSUCCESS => success, LoggerFAILURE => error occurred, LoggerEXCEPTION => an exception occurred, LoggerNOT_CONFIGURED => the logger was not configured prior to making the logging call, LoggerSHUTDOWN => the logger was shut down</returns>
        public int LogMessage(string message, object arg0, object arg1, LogLevel logLevel, string logger = DefaultLogger, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string methodName = "", [CallerFilePath] string sourceFilePath = "")
        {
            string messageWithArgs;
            string formattedLoggerErrorMsg;

            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    // Placeholders must stay within {0}..{1}. Extra args with no matching
                    // placeholder are ignored, and "x={0} y={1}" with 3 and 4 gives "x=3 y=4".
                    messageWithArgs = string.Format(message, arg0, arg1);
                    Log4netMessage(messageWithArgs, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else
                {
                    if (exceptionFlag)
                    {
                        return LoggerEXCEPTION;
                    }
                    if (log4netShutdown)
                    {
                        return LoggerSHUTDOWN;
                    }
                    if (log4netConfigured == false)
                    {
                        return LoggerNOT_CONFIGURED;
                    }
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                exceptionFlag = true;
                formattedLoggerErrorMsg = "Exception error while formatting message to send to Log4netMessage(). " + "\n" + "Check your message string and its 2 args. " + "\n" + "Exception Message: " + ex.Message + " " + "\n" + "Inner Exception: " + ex.InnerException + " " + "\n" + "Stack Trace: " + ex.StackTrace;
                throw new LoggerException(formattedLoggerErrorMsg)
                {
                    Data = { { "QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 2 args]" } }
                };   // a standard visual studio unhandled exception IDE pop-up will occur.
            }
        }

        /// <summary>
        /// Logs a message to the file transfer log file. NOTE: getting the currently executing function name callstack crashes even with
        /// the try catch clause around the request. It seems like it works the first time through but then fails on the return func([[Junk]]) and returns the 
        /// exception when getting the name of the class executing at the fourth level in the stack trace - its always a local variable class so maybe there is some
        /// state that gets misaligned with something dyunamic...
        /// </summary>
        /// <param name="message">the message being logged (auto appends the executing method name at the end)</param>
        /// <param name="logLevel">valid levels to use: LogLevel.INFO, LogLevel.WARN, LogLevel.ERROR, LogLevel.FATAL, LogLevel.DEBUG</param>
        /// <param name="logger">(optional) default value is to log to QuaraRex (executable (VirtualVault.Services.Serivce.dll)) which writes to the LOGGER_FILE environment variable value</param>
        /// <returns>LoggerSUCCESS => success, LoggerFAILURE => error occurred, LoggerEXCEPTION => an exception occurred, LoggerNOT_CONFIGURED => the logger was not configured prior to making the logging call, LoggerSHUTDOWN => the logger was shut down</returns>
        public int LogMessage(string message, object arg0, object arg1, object arg2, LogLevel logLevel, string logger = DefaultLogger, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string methodName = "", [CallerFilePath] string sourceFilePath = "")
        {
            string messageWithArgs;
            string formattedLoggerErrorMsg;

            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    // Placeholders must stay within {0}..{2}. A higher index throws and disables
                    // all logging through exceptionFlag.
                    messageWithArgs = string.Format(message, arg0, arg1, arg2);
                    Log4netMessage(messageWithArgs, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else
                {
                    if (exceptionFlag)
                    {
                        return LoggerEXCEPTION;
                    }
                    if (log4netShutdown)
                    {
                        return LoggerSHUTDOWN;
                    }
                    if (log4netConfigured == false)
                    {
                        return LoggerNOT_CONFIGURED;
                    }
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                exceptionFlag = true;
                formattedLoggerErrorMsg = "Exception error while formatting message to send to Log4netMessage(). " + "\n" + "Check your message string and its 3 args. " + "\n" + "Exception Message: " + ex.Message + " " + "\n" + "Inner Exception: " + ex.InnerException + " " + "\n" + "Stack Trace: " + ex.StackTrace;
                throw new LoggerException(formattedLoggerErrorMsg)
                {
                    Data = { { "QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 3 args]" } }
                };   // a standard visual studio unhandled exception IDE pop-up will occur.
            }
        }

        /// <summary>
        /// Logs a message to the file transfer log file. NOTE: getting the currently executing function name callstack crashes even with
        /// the try catch clause around the request. It seems like it works the first time through but then fails on the return func([[Junk]]) and returns the 
        /// exception when getting the name of the class executing at the fourth level in the stack trace - its always a local variable class so maybe there is some
        /// state that gets misaligned with something dyunamic...
        /// </summary>
        /// <param name="message">the message being logged (auto appends the executing method name at the end)</param>
        /// <param name="logLevel">valid levels to use: LogLevel.INFO, LogLevel.WARN, LogLevel.ERROR, LogLevel.FATAL, LogLevel.DEBUG</param>
        /// <param name="logger">(optional) default value is to log to QuaraRex (executable (VirtualVault.Services.Serivce.dll)) which writes to the LOGGER_FILE environment variable value</param>
        /// <returns>LoggerSUCCESS => success, LoggerFAILURE => error occurred, LoggerEXCEPTION => an exception occurred, LoggerNOT_CONFIGURED => the logger was not configured prior to making the logging call, LoggerSHUTDOWN => the logger was shut down</returns>
        public int LogMessage(string message, object arg0, object arg1, object arg2, object arg3, LogLevel logLevel, string logger = DefaultLogger, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string methodName = "", [CallerFilePath] string sourceFilePath = "")
        {
            string messageWithArgs;
            string formattedLoggerErrorMsg;

            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    // Placeholders must stay within {0}..{3}.
                    messageWithArgs = string.Format(message, arg0, arg1, arg2, arg3);
                    Log4netMessage(messageWithArgs, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else
                {
                    if (exceptionFlag)
                    {
                        return LoggerEXCEPTION;
                    }
                    if (log4netShutdown)
                    {
                        return LoggerSHUTDOWN;
                    }
                    if (log4netConfigured == false)
                    {
                        return LoggerNOT_CONFIGURED;
                    }
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                exceptionFlag = true;
                formattedLoggerErrorMsg = "Exception error while formatting message to send to logger. Check your message string and its 4 args. " + "\n" + "Exception: " + ex.Message + " " + "\n" + "Inner Exception: " + ex.InnerException + " " + "\n" + "Stack Trace: " + ex.StackTrace;
                throw new LoggerException(formattedLoggerErrorMsg)
                {
                    Data = { { "QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 4 args]" } }
                };   // a standard visual studio unhandled exception IDE pop-up will occur.
            }
        }

        /// <summary>
        /// Logs a message to the file transfer log file. NOTE: getting the currently executing function name callstack crashes even with
        /// the try catch clause around the request. It seems like it works the first time through but then fails on the return func([[Junk]]) and returns the 
        /// exception when getting the name of the class executing at the fourth level in the stack trace - its always a local variable class so maybe there is some
        /// state that gets misaligned with something dyunamic...
        /// </summary>
        /// <param name="message">the message being logged (auto appends the executing method name at the end)</param>
        /// <param name="logLevel">valid levels to use: LogLevel.INFO, LogLevel.WARN, LogLevel.ERROR, LogLevel.FATAL, LogLevel.DEBUG</param>
        /// <param name="logger">(optional) default value is to log to QuaraRex (executable (VirtualVault.Services.Serivce.dll)) which writes to the LOGGER_FILE environment variable value</param>
        /// <returns>LoggerSUCCESS => success, LoggerFAILURE => error occurred, LoggerEXCEPTION => an exception occurred, LoggerNOT_CONFIGURED => the logger was not configured prior to making the logging call, LoggerSHUTDOWN => the logger was shut down</returns>
        public int LogMessage(string message, object arg0, object arg1, object arg2, object arg3, object arg4, LogLevel logLevel, string logger = DefaultLogger, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string methodName = "", [CallerFilePath] string sourceFilePath = "")
        {
            string messageWithArgs;
            string formattedLoggerErrorMsg;

            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    // Placeholders must stay within {0}..{4}. This is the largest fixed-arity
                    // overload; for six args use LogMessages.
                    messageWithArgs = string.Format(message, arg0, arg1, arg2, arg3, arg4);
                    Log4netMessage(messageWithArgs, logger, logLevel, sourceFilePath, methodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else
                {
                    if (exceptionFlag)
                    {
                        return LoggerEXCEPTION;
                    }
                    if (log4netShutdown)
                    {
                        return LoggerSHUTDOWN;
                    }
                    if (log4netConfigured == false)
                    {
                        return LoggerNOT_CONFIGURED;
                    }
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                exceptionFlag = true;
                formattedLoggerErrorMsg = "Exception error while formatting message to send to logger. Check your message string and its 5 args. " + "\n" + "Exception: " + ex.Message + " " + "\n" + "Inner Exception: " + ex.InnerException + " " + "\n" + "Stack Trace: " + ex.StackTrace;
                throw new LoggerException(formattedLoggerErrorMsg)
                {
                    Data = { { "QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 5 args]" } }
                };   // a standard visual studio unhandled exception IDE pop-up will occur.
            }
        }

        /// <summary>
        /// Logs an exception to the logger.
        /// </summary>
        public int LoggerLogException(Exception ex, string logger = DefaultLogger)
        {
            string errorString;
            try
            {
                // Same guard and return codes as LogMessage. A null ex throws
                // NullReferenceException inside Log4netExceptionMessage and disables the logger.
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    Log4netExceptionMessage(ex, logger);
                    return LoggerSUCCESS;
                }
                else
                {
                    if (exceptionFlag)
                    {
                        return LoggerEXCEPTION;
                    }
                    if (log4netShutdown)
                    {
                        return LoggerSHUTDOWN;
                    }
                    if (log4netConfigured == false)
                    {
                        return LoggerNOT_CONFIGURED;
                    }
                    return LoggerFAILURE;
                }

            }
            catch (Exception ex1)
            {
                exceptionFlag = true;
                errorString = "Exception error during call to Log4netExceptionMessage(). " + "\n" + "Exception Message: " + ex1.Message + " " + "\n" + "Inner Exception: " + ex1.InnerException + " " + "\n" + "Stack Trace: " + ex1.StackTrace;
                throw new LoggerException(errorString);
            }
        }

        /// <summary>
        /// Allows you to change the current logging level to something other than that configured
        /// in the log4net config file on the fly for whatever reason. CAUTION: as is, this affects
        /// all loggers other than the calling logger (load balancing feature whatever)
        /// </summary>
        /// <param name="logLevel">logging level</param>
        /// <param name="loggerName">the name of the logger to change - default value is the name of the default logger</param>
        public int LogChangeLoggingLevel(LogLevel logLevel, string loggerName = DefaultLogger)
        {
            string errorString;
            try
            {
                // The level change runs only through this guard. Calling Log4netChangeLoggingLevel
                // directly skips the configured, shutdown and exception checks.
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    Log4netChangeLoggingLevel(logLevel, loggerName);
                    return LoggerSUCCESS;
                }
                else
                {
                    if (exceptionFlag)
                    {
                        return LoggerEXCEPTION;
                    }
                    if (log4netShutdown)
                    {
                        return LoggerSHUTDOWN;
                    }
                    if (log4netConfigured == false)
                    {
                        return LoggerNOT_CONFIGURED;
                    }
                    return LoggerFAILURE;
                }

            }
            catch (Exception ex)
            {
                exceptionFlag = true;
                errorString = "Exception error calling Log4netChangeLoggingLevel(). " + "\n" + "Exception Message: " + ex.Message + " " + "\n" + "Inner Exception: " + ex.InnerException + " " + "\n" + "Stack Trace: " + ex.StackTrace;
                throw new LoggerException(errorString);
            }
        }

        /// <summary>
        /// Used when exiting the program, this does any last minute post-logging cleanup that needs to be done. It is called by the
        /// administratoring application during shutdown processing. NOTE: this should the only method that ever needs to be called
        /// explicitly (and assuming we write an exe that outputs a little once and exits immediately like what we have here in place
        /// for category D w/ multiple calls to LogMessage()). All of the other log dll methods only need to be called once by the
        /// admin app to start the log up and will never be called again until after LogShutdownLogger() has been called.
        /// END OF SINGLETON LOGGER CLASS
        /// </summary>
        public void LogShutdownLogger()
        {
            // kill all logging output after this...
            log4netShutdown = true;

            // The shutdown flag is set before log4net is shut down, so any LogMessage racing with
            // shutdown returns LoggerSHUTDOWN instead of writing to closed appenders. The flag is
            // never reset, so logging cannot be restarted in this process.
            Log4netShutdown();
        }

        /// <summary>
        /// A method excersized from the cmd console for timing the log output functions.
        /// </summary>
        public void LogMessageTimingTest(string message, LogLevel logLevel = LogLevel.INFO, string logger = DefaultLogger)
        {
            // Skips the configured, shutdown and exception guard and uses fixed caller details, so
            // each line gets the suffix "File: No Path Function: No Method Name(); line: 99".
            Log4netMessage(message, logger, logLevel, "No Path", "No Method Name", 99);
        }
        
        /// <summary>
        /// need this method for the logging util clients to format the message with the proper number of arguments in order to be logged
        /// because the only interface to the client libraries (category B vs. whatever the new version they are switching to is that has burnt me hard)
        /// is the 6 param LogMessage() method and because we don't know how many arguments may be passed into the LogMessage() method, by the time we get here, 
        /// all we know is how to process up to 6 parameters...
        /// 
        /// </summary>
        /// <param name="message">the message to log w/ placeholder designators if they exist in it eq: message is: "the args are {0} {1} {2} {3} {4} {5}"</param>
        /// <param name="args">the arguments to plug into the message string eg: 6 of them</param>
        public void LogMessages(string message, params object[] args)
        {
            // A null args array throws NullReferenceException here. This method has no try/catch
            // and does not set exceptionFlag.
            Int32 argsPassedIn = args.Length;
            // Built up front as the fallback text. For more than 6 args the default case leaves
            // formattedMsg as this text, and the args themselves are not logged.
            string errors = argsPassedIn + " arguments were passed to the log function. Only a maximum of 6 arguments are supported. \nMessage was: " + message;
            string formattedMsg = errors;

            switch (argsPassedIn)
            {
                // With zero args the message is logged as is, so braces in it need no escaping.
                // With one or more args, string.Format requires "{{" and "}}" for literal braces.
                case 0:
                    formattedMsg = message;
                    break;
                case 1:
                    formattedMsg = string.Format(message, args[0]);
                    break;
                case 2:
                    formattedMsg = string.Format(message, args[0], args[1]);
                    break;
                case 3:
                    formattedMsg = string.Format(message, args[0], args[1], args[2]);
                    break;
                case 4:
                    formattedMsg = string.Format(message, args[0], args[1], args[2], args[3]);
                    break;
                case 5:
                    formattedMsg = string.Format(message, args[0], args[1], args[2], args[3], args[4]);
                    break;
                case 6:
                    formattedMsg = string.Format(message, args[0], args[1], args[2], args[3], args[4], args[5]);
                    break;
                default:
                    break;
            }

            // Always logs at INFO to the default logger with no caller details. It skips the
            // guard, so it also runs before configuration or after shutdown.
            Log4netMessage(formattedMsg, DefaultLogger, LogLevel.INFO, "", "", 0);
        }

        /// <summary>
        /// need this method for the logging util clients to format the message with the proper number of arguments in order to be logged
        /// because the only interface to the client libraries (category B vs. whatever the new version they are switching to is that has burnt me hard)
        /// is the 6 param LogMessage() method and because we don't know how many arguments may be passed into the LogMessage() method, by the time we get here, 
        /// all we know is how to process up to 6 parameters...
        /// </summary>
        /// <param name="message">the message to log w/ placeholder designators if they exist in it eq: message is: "the args are {0} {1} {2} {3} {4} {5}"</param>
        /// <param name="args">the arguments to plug into the message string eg: 6 of them</param>
        public void LogDelimitedMessages(string message, params object[] args)
        {
            // no way to handle failures..., its all or none.
            Log4netMessage("***************  START OF DELIMITED SECTION  ***************", DefaultLogger, LogLevel.INFO, "", "", 0);
            // The banner lines and the body are separate log4net calls, so lines from other
            // threads can land between them. A format failure in the body throws after START is
            // written and leaves no END line.
            LogMessages(message, args);
            Log4netMessage("***************   END OF DELIMITED SECTION   ***************", DefaultLogger, LogLevel.INFO, "", "", 0);
        }

        /// <summary>
        /// need this method for the logging util clients to format the message with the proper number of arguments in order to be logged
        /// because the only interface to the client libraries (category B vs. whatever the new version they are switching to is that has burnt me hard)
        /// is the 6 param LogMessage() method and because we don't know how many arguments may be passed into the LogMessage() method, by the time we get here, 
        /// all we know is how to process up to 6 parameters...
        /// </summary>
        /// <param name="message">the message to log w/ placeholder designators if they exist in it eq: message is: "the args are {0} {1} {2} {3} {4} {5}"</param>
        /// <param name="args">the arguments to plug into the message string eg: 6 of them</param>
        public void LogDelimitedMessages(LogLevel logLevel, string logger, string message, params object[] args)
        {
            // no way to handle failures..., its all or none.
            Log4netMessage("***************  START OF DELIMITED SECTION  ***************", logger, logLevel, "", "", 0);
            // Goes to the level-aware overload, so the banners and the body share the same level
            // and logger. A level filtered out by log4net hides all three lines together.
            LogMessages(logLevel, logger, message, args);
            Log4netMessage("***************   END OF DELIMITED SECTION   ***************", logger, logLevel, "", "", 0);
        }

        /// <summary>
        /// need this method for the logging util clients to format the message with the proper number of arguments in order to be logged
        /// because the only interface to the client libraries (category B vs. whatever the new version they are switching to is that has burnt me hard)
        /// is the 6 param LogMessage() method and because we don't know how many arguments may be passed into the LogMessage() method, by the time we get here, 
        /// all we know is how to process up to 6 parameters...
        /// </summary>
        /// <param name="message">the message to log w/ placeholder designators if they exist in it eq: message is: "the args are {0} {1} {2} {3} {4} {5}"</param>
        /// <param name="args">the arguments to plug into the message string eg: 6 of them</param>
        public void LogMessages(LogLevel logLevel, string logger, string message, params object[] args)
        {
            Int32 argsPassedIn = args.Length;
            string formattedMsg = "";

            // Same mapping as the other LogMessages overload, but here the error text for more
            // than 6 args is built only when needed.
            switch (argsPassedIn)
            {
                case 0:
                    formattedMsg = message;
                    break;
                case 1:
                    formattedMsg = string.Format(message, args[0]);
                    break;
                case 2:
                    formattedMsg = string.Format(message, args[0], args[1]);
                    break;
                case 3:
                    formattedMsg = string.Format(message, args[0], args[1], args[2]);
                    break;
                case 4:
                    formattedMsg = string.Format(message, args[0], args[1], args[2], args[3]);
                    break;
                case 5:
                    formattedMsg = string.Format(message, args[0], args[1], args[2], args[3], args[4]);
                    break;
                case 6:
                    formattedMsg = string.Format(message, args[0], args[1], args[2], args[3], args[4], args[5]);
                    break;
                default:
                    string errors = argsPassedIn + " arguments were passed to the log function. Only a maximum of 6 arguments are supported. \nMessage was: " + message;
                    formattedMsg = errors;
                    break;
            }

            // Empty path and method make Log4netMessage log the text with no caller suffix.
            Log4netMessage(formattedMsg, logger, logLevel, "", "", 0);
        }

        #region " Companion logging methods (private methods in the LogMessages(string message, params object[] args)) "

        /// <summary>
        /// method to configure the logger "log4net" singleton log method
        /// internal means that it can be called from the same namespace only...
        /// </summary>
        internal void Log4NetConfigure(string executableName)
        {
            // you have to configure it first!!!
            if (!log4netConfigured)
            {
                // Declared outside the try so the catch below can name the file that failed to
                // load.
                string configFile = "";

                try
                {
                    string defaultLogFileName = string.Empty;
                    // A null or empty executableName gives ".log" and "_LoggerConfig.xml". Those
                    // names are still what the fallback below creates.
                    string executableLogFileName = executableName + ".log";
                    string executableConfigFileName = executableName + "_LoggerConfig.xml";

                    if (string.IsNullOrEmpty(executableName))
                    {
                        // Without an executable name the default config file is looked for first,
                        // but if it is missing the generated file is saved under
                        // executableConfigFileName, not under this name.
                        configFile = AppDomain.CurrentDomain.BaseDirectory + "QuaraRex_DefaultConfig.xml";
                        
                    }
                    else
                    {
                        configFile = AppDomain.CurrentDomain.BaseDirectory + executableConfigFileName;
                      
                    }
                    // Existence is checked under the application base directory, while Save and
                    // File.Exists below use a relative path resolved against the current
                    // directory. When the two differ, the file is created again on every run.
                    FileInfo fileInfo = new FileInfo(configFile);
                    if (!fileInfo.Exists)
                    {
                        // doc.load(xml) doesn't work unless the entire xml string is put into one single line...
                        XmlDocument doc = new XmlDocument();
                        // The whole XML text is built on a single line before LoadXml. The
                        // variable holds configuration XML despite its name.
                        defaultLogFileName = @"<?xml version=""1.0"" encoding=""utf-8""?>";
                        defaultLogFileName += @"<configuration>";
                        defaultLogFileName += "<configSections>";
                        defaultLogFileName += @"<section name=""log4net"" type=""log4net.Config.Log4NetConfigurationSectionHandler, log4net""/>";
                        defaultLogFileName += "</configSections>";
                        defaultLogFileName += "<log4net>";
                        defaultLogFileName += @"<appender name=""VLFileAppender"" type=""log4net.Appender.RollingFileAppender""><errorHandler type=""MelneRa.Logger.CustomLog4netErrorHandler""/>";
                        // The relative file value makes log4net place the log next to the process,
                        // for example "Mover.exe.log" for executableName "Mover.exe". It rolls by
                        // size at 20MB.
                        defaultLogFileName += @"<file value=""" + executableLogFileName + @"""/><encoding value=""utf-8""/><appendToFile value=""true""/><rollingStyle value=""Size""/><maximumFileSize value=""20MB""/>";
                        // Zero backups means that when the 20MB limit is hit the log is truncated
                        // rather than kept as a numbered copy.
                        defaultLogFileName += "<maxSizeRollBackups value=\"0\"/>";
                        defaultLogFileName += "<layout type=\"log4net.Layout.PatternLayout\">";
                        // the newline and other xml syntax eg: <> fields in the header comment and footer like below require special handling - see http://logging.apache.org/log4net/release/sdk/html/T_log4net_Layout_PatternLayout.htm in the "Remarks" section by clicking this link
                        defaultLogFileName += @"<header value=""&#13;&#10;&#13;&#10;====================+  BEGIN " + executableName + @" LOG SESSION  +====================&#13;&#10;""/>";
                        defaultLogFileName += @"<footer value=""=====================-  END " + executableName + @" LOG SESSION  -=====================&#13;&#10;""/>";
                        defaultLogFileName += "<conversionPattern value=\"%date %level - %message%newline\"/>";
                        defaultLogFileName += "</layout>";
                        defaultLogFileName += "</appender>";
                        defaultLogFileName += "<logger name=\"QuaraRex\"></logger>";
                        // The root level INFO is the startup threshold, and the root holds the
                        // only appender reference. The empty QuaraRex logger inherits both from
                        // it.
                        defaultLogFileName += "<root><level value=\"INFO\"/><!-- valid values: ALL, DEBUG, INFO, WARN, ERROR, FATAL, OFF --><appender-ref ref=\"VLFileAppender\"/></root>";
                        defaultLogFileName += "</log4net>";
                        defaultLogFileName += "</configuration>";
                        doc.LoadXml(defaultLogFileName);
                        // Set after LoadXml, so it only affects saving; whitespace in the
                        // single-line source has already been handled by the parse.
                        doc.PreserveWhitespace = true;

                        try
                        {
                            // Any failure here, such as a read-only directory, is replaced by a
                            // LoggerException whose text names the base directory path.
                            doc.Save(executableConfigFileName);
                        }
                        catch
                        {
                            // throw a custom execption for a non-compliant config file
                            string configFilename = AppDomain.CurrentDomain.BaseDirectory + "\\" + executableConfigFileName;
                            string error = "Error trying to save the configuration file to disk: " + configFilename + ". The program tried to create and save this file to enable logging but was unsuccessful.";
                            throw new LoggerException(error);
                        }

                        // set this value because we had to create the logger config file in order to save the new default format for the logger...!
                        if (File.Exists(executableConfigFileName))
                        {
                            
                            // From here on configFile is the relative name, so ConfigureAndWatch
                            // watches the copy in the current directory.
                            configFile = executableConfigFileName;
                        }
                        else
                        {
                            // throw a custom execption for a non-compliant config file
                            string configFilename = AppDomain.CurrentDomain.BaseDirectory + "\\" + executableConfigFileName;
                            string error = "Error: Unable to find the configuration file which is needed to configure the logging application. The program is looking for " + configFilename + ". The program tried to create this file to enable logging but was unsuccessful.";
                            throw new LoggerException(error);
                        }
                    }


                    // ConfigureAndWatch reloads whenever the file changes, so editing the level in
                    // the XML takes effect without a restart. The configured flag is set only
                    // after this succeeds.
                    log4net.Config.XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(configFile));
                    log4netConfigured = true;
                }
                catch (LoggerException ex)
                { exceptionFlag = true; throw ex; }     // just pass it back up the stack to be handled client side and reported there...
                catch (Exception ex)
                {
                    exceptionFlag = true;
                    // exceptionFlag stays set after either failure, so even a later successful
                    // reconfigure leaves all guarded log calls returning LoggerEXCEPTION.
                    log4netConfigured = false;
                    string errorString = "Exception error in Log4NetConfigure() while  attempting to configure log4net using " + configFile + ".\n  Check config file " + configFile + ".\n  Exception Message: " + ex.Message + "  Inner Exception: " + ex.InnerException + "  Stack Trace: " + ex.StackTrace;
                    throw new LoggerException(errorString);
                }

                // Prove the log4net logger was configured.
                try
                {
                    log4net.ILog logsMyDeal = log4net.LogManager.GetLogger(DefaultLogger);
                    // This test write at INFO goes through the root appender, so every session log
                    // starts with this line unless the level is raised above INFO.
                    logsMyDeal.Info("Log4Net was successfully configured!");
                }
                catch (Exception ex)
                {
                    exceptionFlag = true;
                    string errorString = "Exception in Log4NetConfigure() during call to the log4net.GetLogger() function." + "\n" + "Unable to obtain a logger interface for logging. " + "Exception Message: " + ex.Message + "  Inner Exception: " + ex.InnerException + "  Stack Trace: " + ex.StackTrace;
                    throw new LoggerException(errorString);
                }
            }
        }

        /// <summary>
		/// Returns the log level set for the named logger.
		/// </summary>
        /// <param name="logger">the name of the logger whose log level is desired</param>
        /// <returns>the log level set for the named logger</returns>
        internal LogLevel GetCurrentLog4netLogLevel(string logger = DefaultLogger)
		{
            log4net.ILog log = log4net.LogManager.GetLogger(logger);

            // Checks run from the most verbose level down, so the first enabled level is the
            // effective threshold. A logger at WARN reports WARN because Debug and Info are off.
            if (log.IsDebugEnabled)
            {
                return LogLevel.DEBUG;
            }
            else if (log.IsInfoEnabled)
            {
                return LogLevel.INFO;
            }
            else if (log.IsWarnEnabled)
            {
                return LogLevel.WARN;
            }
            else if (log.IsErrorEnabled)
            {
                return LogLevel.ERROR;
            }
            else if (log.IsFatalEnabled)
            {
                return LogLevel.FATAL;
            }

            // Reached when even FATAL is disabled, as with OFF. The ERROR message written here is
            // then itself filtered out.
            Log4netMessage("ERROR: Unsupported log level in GetCurrentLog4netLogLevel() method.", logger, LogLevel.ERROR, "", "", 0);
            return LogLevel.DEBUG; // this really shouldn't ever be reached...
        }
        
        /// <summary>
        /// gets a reference to the logger then outputs the logger data
        /// NOTE: each logger gets his own wrapper configuration!
        /// </summary>
        /// <param name="message">must be formatted properly; eg: use param 1, 2, etc for parameters</param>
        /// <param name="logLevel">valid levels to use: LogLevel.INFO, LogLevel.WARN, LogLevel.ERROR, LogLevel.FATAL, LogLevel.DEBUG</param>
        /// <param name="logger">valid values: DefaultLogger (for the file transfer app), "QuaraRex" (used by the VirtualVaultService (W/I and authentication)AND the reporting service), 
        /// it expects this suffixed: "WebServiceLib.Log" (called automatically from the client app via a 'cookie cutter' code snippit appearing in the custom
        /// auto generated web doc pages under the remarks section), "System.Web.Log" (also hooked into the ASP.NET pages) and for everything not being handled
        /// automatically by the app (category B library version only) then this value is set by the user to a custom logger name</param>
        internal void Log4netMessage(string message, string logger, LogLevel logLevel, string sourceFilePath, string methodName, int sourceLineNumber)
        {
            string messageLineNumberPath;
            try
            {
                // check out the source code to verify that we don't have to raise an exception if this is empty - b/c we haven't had a crash w/o it so far
                messageLineNumberPath = "";
                // Caller details are dropped only when both path and method are empty. A line
                // number alone never triggers the suffix.
                if (string.IsNullOrEmpty(sourceFilePath) && string.IsNullOrEmpty(methodName))
                {
                    messageLineNumberPath = message;
                }
                else
                {
                    // append all of the trouble shooting info...
                    messageLineNumberPath = message + "  File: " + sourceFilePath + "  Function: " + methodName + "();  line: " + sourceLineNumber;
                }

                // GetLogger creates the named logger when it does not exist yet. An unknown name
                // still logs through the root appender at the inherited level.
                log4net.ILog logger2 = log4net.LogManager.GetLogger(logger);
                switch (logLevel)
                {
                    case LogLevel.DEBUG:
                        logger2.Debug(messageLineNumberPath);
                        break;
                    case LogLevel.INFO:
                        logger2.Info(messageLineNumberPath);
                        break;
                    case LogLevel.WARN:
                        logger2.Warn(messageLineNumberPath);
                        break;
                    case LogLevel.ERROR:
                        logger2.Error(messageLineNumberPath);
                        break;
                    case LogLevel.FATAL:
                        logger2.Fatal(messageLineNumberPath);
                        break;
                    // An unrecognised LogLevel value is written at DEBUG, so under the default
                    // INFO threshold it is dropped.
                    default:
                        logger2.Debug(messageLineNumberPath);
                        break;
                }
            }
            catch (Exception ex)
            {
                exceptionFlag = true;
                string errorString = "Exception error while attempting to send a message to the log file (Log4netMessage). " + "\n" + "Exception Message: " + ex.Message + " " + "\n" + "Inner Exception: " + ex.InnerException + " " + "\n" + "Stack Trace: " + ex.StackTrace;
                throw new LoggerException(errorString);
            }
        }

        /// <summary>
        /// gets a reference to the logger then outputs the logger data
        /// NOTE: each logger gets his own wrapper configuration!
        /// </summary>
        /// <param name="ex">an Exception object must be passed in!</param>
        /// <param name="logger">valid values: DefaultLogger (for the file transfer app), "QuaraRex" (used by the VirtualVaultService (W/I and authentication)AND the reporting service), 
        /// it expects this suffixed: "WebServiceLib.Log" (called automatically from the client app via a 'cookie cutter' code snippit appearing in the custom
        /// auto generated web doc pages under the remarks section), "System.Web.Log" (also hooked into the ASP.NET pages) and for everything not being handled
        /// automatically by the app (category B library version only) then this value is set by the user to a custom logger name</param>
        internal void Log4netExceptionMessage(Exception ex, string logger)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(logger);
            
            // ex.ToString() is passed as the format string, so braces in the exception text make
            // ErrorFormat fail to format it.
            log.ErrorFormat(ex.ToString());
        }

        /// <summary>
        /// This allows you to programmatically change the logging level for the logger to something other than what is in the config file.
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="loggerName"></param>
		internal void Log4netChangeLoggingLevel(LogLevel logLevel, string loggerName)
		{
            // LevelMap is looked up by this enum name, so the LogLevel member names must match
            // log4net level names such as "INFO" or "WARN".
            string newLogLevel = logLevel.ToString();

            log4net.ILog log = log4net.LogManager.GetLogger(loggerName);
            // Stays "---" when every level is disabled. It only feeds the messages.
            string curLogLevel = "---";
            if (log.IsDebugEnabled)
            {
                curLogLevel = "DEBUG";
            }
            else if (log.IsInfoEnabled)
            {
                curLogLevel = "INFO";
            }
            else if (log.IsWarnEnabled)
            {
                curLogLevel = "WARN";
            }
            else  if (log.IsErrorEnabled)
            {
                curLogLevel = "ERROR";
            }
            else if (log.IsFatalEnabled)
            {
                curLogLevel = "FATAL";
            }
           
            try
            {
                // Every repository's threshold is changed, not just the one holding loggerName,
                // which affects all loggers in the process.
                log4net.Repository.ILoggerRepository[] repositories = log4net.LogManager.GetAllRepositories();
                foreach (log4net.Repository.ILoggerRepository repository in repositories)
                {
                    // Changing Repository logging ~level~ DOES NOT CHANGE THE ACTUAL LOGGING LEVEL! The Logger Configuration must have
                    // the logger in its config file: eg. <logger name="WebServiceLib.Log"></logger>, otherwise it just prints out that it changed 
                    // the log4net logging level in the logging output but it doesn't actually work!!
                    repository.Threshold = repository.LevelMap[newLogLevel];

                    // This cast assumes every repository is a log4net Hierarchy; any other type
                    // throws InvalidCastException, which is caught below and disables the logger.
                    log4net.Repository.Hierarchy.Hierarchy h = (log4net.Repository.Hierarchy.Hierarchy)repository;
                    log4net.Core.ILogger[] loggers = h.GetCurrentLoggers();
                    foreach (log4net.Core.ILogger logger in loggers)
                    {
                        // GetCurrentLoggers returns only loggers already created. A loggerName
                        // never requested and absent from the config gets no level set here.
                        if (logger.Name == loggerName)
                        {
                            ((log4net.Repository.Hierarchy.Logger)logger).Level = h.LevelMap[newLogLevel];

                            // output a WARN level log warning that someone programmatically turned on logging messages! This is used when we experience a crash on the pre-prod VM servers...
                            string loggingEnabledString = "Logging level programatically changed from " + curLogLevel + " to " + newLogLevel + " for " + loggerName + " logger";
                            // The notice is written at WARN through the same logger. It appears
                            // only when the new level still lets WARN through, so lowering to
                            // ERROR hides it.
                            log.Warn(loggingEnabledString);
                        }
                    }
                }
                // The root of the default repository is changed as well, because loggers without
                // their own level inherit from it. This lowers or raises every logger that has no
                // explicit level.
                log4net.Repository.Hierarchy.Hierarchy hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
                log4net.Repository.Hierarchy.Logger root = hierarchy.Root;

                // this is required by the log4net logger or else the logger will not actually enable which ever logging level we choose here...
                root.Level = hierarchy.LevelMap[newLogLevel];
            }
            catch (Exception ex2)
            {
                exceptionFlag = true;
                string errorString = "Exception error while attempting to change the loggers logging level from " + curLogLevel + " to " + newLogLevel + ". " + "\n" + "Exception Message: " + ex2.Message + " " + "\n" + "Inner Exception: " + ex2.InnerException + " " + "\n" + "Stack Trace: " + ex2.StackTrace;
                throw new LoggerException(errorString);
            }
		}

        /// <summary>
        /// singleton logger class destructor/teardown method
        /// </summary>
        internal void Log4netShutdown()
        {
            // Flushes and closes all appenders in every repository. This is when log4net writes
            // the footer.
            log4net.LogManager.Shutdown();
        }

        #endregion

    }   // Logger Class

    /// <summary>
    /// main allows access to the instance of the Singleton class
    /// provides a single instance of a class that can be accessed globally
    /// </summary>
    public sealed class Singleton
    {
        /// <summary>
        /// Filled by the static constructor, which the runtime runs once before first use, so no
        /// lock is needed.
        /// </summary>
        private static readonly Singleton instance;

        // Singleton constructor
        static Singleton()
        {
            instance = new Singleton();
        }

        private Singleton() { }

        /// <summary>
        /// public Singleton object
        /// used to initialize the logger from outside of this class
        /// typical usage: Initialize our logger by grabbing the single instance...
        /// </summary>
        public static Singleton Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
