using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Runtime;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Core;
using log4net.Config;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using System.Web;
using System.Web.Configuration;

namespace MelneRa.Logger
{
    /// <summary>
    /// Process-wide logger: every piece of state below is static, so all callers share one
    /// configuration, one error state and one shutdown state, whichever instance they hold.
    /// </summary>
    public class VLLogger
    {
        private const bool SUCCESS = true;
        private const bool FAIL = false;
        private static bool log4netConfigured = false;
        /// <summary>
        /// Sticky error state. Once any catch block sets it, nothing in this class clears it, so
        /// every later status-returning call answers LoggerEXCEPTION and writes nothing.
        /// </summary>
        private static bool exceptionFlag = false;
        /// <summary>
        /// Set before log4net is shut down and never cleared, so a shut-down logger cannot be
        /// reused in the same process.
        /// </summary>
        private static bool log4netShutdown = false;
        /// <summary>
        /// Status codes returned by the public log methods. Callers compare against these numbers,
        /// so keep the values fixed.
        /// </summary>
        private const int LoggerSUCCESS = 0;
        private const int LoggerFAILURE = 1;
        private const int LoggerEXCEPTION = 2;
        private const int LoggerNOT_CONFIGURED = 3;
        private const int LoggerSHUTDOWN = 4;
        private const string DefaultLogger = "QuaraRex";
        private const LogLevel DefaultLogLevel = LogLevel.INFO;
        /// <summary>
        /// Set by AddLoggerToList. The getters look up the list by this name, so they return empty
        /// strings until configuration has succeeded once.
        /// </summary>
        private static string mostRecentLogFileName;
        private static string mostRecentLogFilePath;
        private static string mostRecentLogFileNameWithPath;

        /// <summary>
        /// Pairs a log file name with the directory it was recorded under. The path is stored as
        /// given and is joined to the name by plain string concatenation.
        /// </summary>
        private class LoggerInstanceData
        {
           
            private string _loggerName;
            private string _loggerPath;

            public LoggerInstanceData()
            {
            }
            
            public LoggerInstanceData(string loggerName, string loggerPath)
            {
                this._loggerName = loggerName;
                this._loggerPath = loggerPath;
            }

            public string loggerName
            {
                get { return _loggerName; }
                set { _loggerName = value; }
            }

            public string loggerPath
            {
                get { return _loggerPath; }
                set { _loggerPath = value; }
            }

        }

        /// <summary>
        /// Only ever appended to, and only from Log4NetConfigure. Under the singleton that holds at
        /// most one entry per process.
        /// </summary>
        private static List<LoggerInstanceData> loggerData = new List<LoggerInstanceData>();

        /// <summary>
        /// The field is volatile so the unlocked null check in CreateLoggerInstance(string) sees a
        /// fully constructed instance published by another thread.
        /// </summary>
        private static volatile VLLogger singletonLoggerInstance = null;
        private static readonly object padlock = new object();

        private VLLogger()
        {
        }
        
        /// <summary>
        /// Runs once per process, from inside the lock in CreateLoggerInstance. Clearing the flag
        /// first forces Log4NetConfigure to do its work.
        /// </summary>
        private VLLogger(string strExecutableName)
        {
            log4netConfigured = false;
            ConfigureLogger(strExecutableName);
        }

        /// <summary>
        /// Returns -1, with nothing recorded, when either argument is null. On success it also
        /// refreshes the "most recent" fields that the getters depend on.
        /// </summary>
        private static int AddLoggerToList(string loggerName_, string loggerPath_)
        {
            int result = LoggerSUCCESS;

            // The loggerData check cannot fail with the shown initializer, but it keeps the method
            // from throwing if the list is ever replaced.
            if (loggerName_ == null  || loggerPath_ == null || loggerData == null)
            {
                return -1;
            }

            // Each failure here sets the sticky exception flag before rethrowing as
            // LoggerException, so logging stays disabled for the rest of the process.
            try
            {
                //Add object to List.
                loggerData.Add(
                    new LoggerInstanceData { 
                        loggerName = loggerName_,
                        loggerPath = loggerPath_
                    } );
            }
            catch (NullReferenceException ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Null Reference Exception error while trying to add logger object to List.\nException: " + ex.Message
                    + "\nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;

                LoggerException loggerEx = new LoggerException(strErrMsg);
                loggerEx.Data.Add("QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 0 args]");
                throw loggerEx;
            }
            catch (UnauthorizedAccessException ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Exception error while trying to add logger object to List.\nCheck user permissions.\nException: " + ex.Message
                    + "\nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;

                LoggerException loggerEx = new LoggerException(strErrMsg);
                loggerEx.Data.Add("QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 0 args]");
                throw loggerEx;
            }
            catch (Exception ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Null Reference Exception error while trying to add logger object to List.\nException: " + ex.Message
                    + "\nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;
                
                LoggerException loggerEx = new LoggerException(strErrMsg);
                loggerEx.Data.Add("QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 0 args]");
                throw loggerEx;
            }

            //Assign values to class fields used when this function was called
            mostRecentLogFileName = loggerName_;
            // The most-recent fields are assigned only after a successful Add, so a failure leaves
            // the previous values untouched.
            mostRecentLogFilePath = loggerPath_;
            // Plain concatenation with no separator added. For example, a path of "C:\App\" and a
            // name of "MyTool.log" give "C:\App\MyTool.log".
            mostRecentLogFileNameWithPath = loggerPath_ + loggerName_;

            return result;
        }


        /// <summary>
        /// Returns "" when nothing has been recorded, for example before configuration or after it
        /// failed.
        /// </summary>
        public string GetLogFileNameAndPath()
        {
            string loggerNameRet = "";
            string loggerPathRet = "";
            string loggerNameAndPathRet = "";

            // Find returns the first match, so if the same name was recorded twice, the earliest
            // entry wins.
            LoggerInstanceData loggerObject = loggerData.Find(x => x.loggerName == mostRecentLogFileName);

            if (loggerObject != null)
            {
                loggerNameRet = loggerObject.loggerName.ToString();
                loggerPathRet = loggerObject.loggerPath.ToString();
                loggerNameAndPathRet = loggerPathRet + loggerNameRet;
            }

            return loggerNameAndPathRet;
        }

        
        public string GetLogFileName()
        {
            string loggerNameRet = "";

            LoggerInstanceData loggerObject = loggerData.Find(x => x.loggerName == mostRecentLogFileName);

            if (loggerObject != null)
            {
                loggerNameRet = loggerObject.loggerName.ToString();
            }

            return loggerNameRet;
        }

        
        /// <summary>
        /// Exact, case-sensitive name match. Returns "" when the name is unknown or null.
        /// </summary>
        public string GetLogFilePath(string logFileName)
        {
            string foundPath = "";

            LoggerInstanceData loggerObject = IsLogFileInList(logFileName);

            if (loggerObject != null)
            {
                foundPath = loggerObject.loggerPath.ToString();
            }

            return foundPath;
        }

        private LoggerInstanceData IsLogFileInList(string logFileName)
        {
            LoggerInstanceData logFileFound = loggerData.Find(x => x.loggerName == logFileName);

            if (logFileFound != null)
            {
                return logFileFound;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Never creates anything. It returns null until CreateLoggerInstance(string) has run at
        /// least once.
        /// </summary>
        public static VLLogger CreateLoggerInstance()
        {
            return singletonLoggerInstance;
        }

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check stops two racing first callers from both configuring. The executable name
        /// counts only on the very first call and is ignored on every later one.
        /// </summary>
        public static VLLogger CreateLoggerInstance(string strExecutableName)
        {
            if (singletonLoggerInstance == null)
            {
                lock (padlock)
                {
                    if (singletonLoggerInstance == null)
                    {
                        singletonLoggerInstance = new VLLogger(strExecutableName);
                    }
                }
            }

            return singletonLoggerInstance;
        }


        /// <summary>
        /// Only LOG4NET is handled. Any other value leaves the logger unconfigured, and the log
        /// methods then return a status code instead of writing.
        /// </summary>
        private void ConfigureLogger(string strExecutableName, LogUtility enumLogUtilityBeingUsed = LogUtility.LOG4NET)
        {
            switch (enumLogUtilityBeingUsed)
            {
                case (LogUtility.LOG4NET):
                    Log4NetConfigure(strExecutableName);
                    break;
            }
        }


        /// <summary>
        /// The short overloads pass no caller details. Their empty strings and zero line number
        /// make Log4netMessage append nothing after the text.
        /// </summary>
        public int LogDebugMessage(string strMessage)
        {
            return LogMessageWithFileFuncLineArgs(strMessage, LogLevel.DEBUG);
        }

        public int LogDebugMessage(string strMessage, string strFileName, string strMethodName, int lineNum)
        {
            return LogMessageWithFileFuncLineArgs(strMessage, LogLevel.DEBUG, strFileName, strMethodName, lineNum);
        }

        public int LogInfoMessage(string strMessage)
        {
            return LogMessageWithFileFuncLineArgs(strMessage, LogLevel.INFO);
        }

        public int LogInfoMessage(string strMessage, string strFileName, string strMethodName, int lineNum)
        {
            return LogMessageWithFileFuncLineArgs(strMessage, LogLevel.INFO, strFileName, strMethodName, lineNum);
        }

        public int LogWarningMessage(string strMessage)
        {
            return LogMessageWithFileFuncLineArgs(strMessage, LogLevel.WARN);
        }

        public int LogWarningMessage(string strMessage, string strFileName, string strMethodName, int lineNum)
        {
            return LogMessageWithFileFuncLineArgs(strMessage, LogLevel.WARN, strFileName, strMethodName, lineNum);
        }


        public int LogErrorMessage(string strMessage)
        {
            return LogMessageWithFileFuncLineArgs(strMessage, LogLevel.ERROR);
        }

        public int LogErrorMessage(string strMessage, string strFileName, string strMethodName, int lineNum)
        {
            return LogMessageWithFileFuncLineArgs(strMessage, LogLevel.ERROR, strFileName, strMethodName, lineNum);
        }


        public int LogFatalMessage(string strMessage)
        {
            return LogMessageWithFileFuncLineArgs(strMessage, LogLevel.FATAL);
        }

        public int LogFatalMessage(string strMessage, string strFileName, string strMethodName, int lineNum)
        {
            return LogMessageWithFileFuncLineArgs(strMessage, LogLevel.FATAL, strFileName, strMethodName, lineNum);
        }
        

        // Keep signature for use with legacy code projects.
        // This old version might be easier to use instead of the LogMessage overload below
        // because it requires less arguments to get it to work. However, you will not 
        // get as much information when you log the file, function, or line number in 
        // the log using this function. When using the LogMessageWithFileFuncLineArgs() 
        // function, you must pass in string values for the three CallerInfo arguments.
        private int LogMessageWithFileFuncLineArgs(string strMessage, LogLevel logLevel, 
            string strFileName = "", 
            string methodName = "", 
            int lineNum = 0)
        {
            try
            {
                // Messages are written only when all three conditions hold. Every other
                // combination returns a code without writing.
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    //Log with log4net
                    Log4netMessage(strMessage, DefaultLogger, logLevel, strFileName, methodName, lineNum);
                    return LoggerSUCCESS;
                }
                else if (exceptionFlag)
                {
                    return LoggerEXCEPTION;
                }
                else if (log4netShutdown)
                {
                    return LoggerSHUTDOWN;
                }
                else if (!log4netConfigured)
                {
                    return LoggerNOT_CONFIGURED;
                }
                else
                {
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Exception error while formatting message to send to logger. " +
                    "\nCheck the string passed into LogMessageWithFileFuncLineArgs(). (no args)  " +
                    "\nException: " + ex.Message + "\nInner Exception: " + ex.InnerException + 
                    " \nStack Trace: " + ex.StackTrace;

                LoggerException loggerEx = new LoggerException(strErrMsg);
                loggerEx.Data.Add("QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 0 args]");
                throw loggerEx;
            }
        }

        // Keep signature for use with legacy code projects.
        // This is the better version to use, because you can log file names, function names, and line 
        // numbers into the log without having to pass string values for the CallerInfo arguments. 
        // These last arguments are being declared optional by using the OPTIONAL equal sign "=" with 
        // a default value after the argument's type declaration. Check out the optional values: 
        //     int sourceLineNumber = 0, 
        //     string strMethodName = "", 
        //     string strSourceFilePath = ""
        public int LogMessage(string strMessage,	//The message to be logged
            LogLevel enumLogLevel,
            string strLogger = DefaultLogger,
            [CallerLineNumber] int sourceLineNumber = 0,
            [CallerMemberName] string strMethodName = "",
            [CallerFilePath] string strSourceFilePath = "")
        {
            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    //Log with log4net
                    Log4netMessage(strMessage, strLogger, enumLogLevel, strSourceFilePath, strMethodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else if (exceptionFlag)
                {
                    return LoggerEXCEPTION;
                }
                else if (log4netShutdown)
                {
                    return LoggerSHUTDOWN;
                }
                else if (!log4netConfigured)
                {
                    return LoggerNOT_CONFIGURED;
                }
                else
                {
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Exception error while formatting message to send to logger. " +
                    "\nCheck the string passed into LogMessage(). (no args)  " +
                    "\nException: " + ex.Message + "\nInner Exception: " + ex.InnerException +
                    " \nStack Trace: " + ex.StackTrace;

                LoggerException loggerEx = new LoggerException(strErrMsg);
                loggerEx.Data.Add("QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 0 args]");
                throw loggerEx;
            }
        }



        /// <summary>
        /// The formatted overloads run string.Format only on the writing path. A placeholder index
        /// beyond the supplied arguments raises FormatException, which lands in the catch below and
        /// disables all further logging.
        /// </summary>
        public int LogMessage(string strMessage, object arg0,
            LogLevel enumLogLevel,
            string strLogger = DefaultLogger,
            [CallerLineNumber] int sourceLineNumber = 0,
            [CallerMemberName] string strMethodName = "",
            [CallerFilePath] string strSourceFilePath = "")
        {
            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    //Log with log4net
                    string strLogMessageWithAllArgs = string.Format(strMessage, arg0);
                    Log4netMessage(strLogMessageWithAllArgs, strLogger, enumLogLevel, strSourceFilePath, strMethodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else if (exceptionFlag)
                {
                    return LoggerEXCEPTION;
                }
                else if (log4netShutdown)
                {
                    return LoggerSHUTDOWN;
                }
                else if (!log4netConfigured)
                {
                    return LoggerNOT_CONFIGURED;
                }
                else
                {
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Exception error while formatting message to send to Log4netMessage(). " +
                    "\nCheck your message string and its 1 arg. " +
                    "\nException Message: " + ex.Message + " \nInner Exception: " + ex.InnerException + 
                    " \nStack Trace: " + ex.StackTrace;

                LoggerException loggerEx = new LoggerException(strErrMsg);
                loggerEx.Data.Add("QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 1 args]");
                throw loggerEx;
            }
        }

        public int LogMessage(string strMessage, object arg0, object arg1,
            LogLevel enumLogLevel,
            string strLogger = DefaultLogger,
            [CallerLineNumber] int sourceLineNumber = 0,
            [CallerMemberName] string strMethodName = "",
            [CallerFilePath] string strSourceFilePath = "")
        {
            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    //Log with log4net
                    string strLogMessageWithAllArgs = string.Format(strMessage, arg0, arg1);
                    Log4netMessage(strLogMessageWithAllArgs, strLogger, enumLogLevel, strSourceFilePath, strMethodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else if (exceptionFlag)
                {
                    return LoggerEXCEPTION;
                }
                else if (log4netShutdown)
                {
                    return LoggerSHUTDOWN;
                }
                else if (!log4netConfigured)
                {
                    return LoggerNOT_CONFIGURED;
                }
                else
                {
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Exception error while formatting message to send to Log4netMessage(). " +
                    "\nCheck your message string and its 2 args. " +
                    "\nException Message: " + ex.Message + " \nInner Exception: " + ex.InnerException + 
                    " \nStack Trace: " + ex.StackTrace;

                LoggerException loggerEx = new LoggerException(strErrMsg);
                loggerEx.Data.Add("QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 2 args]");
                throw loggerEx;
            }
        }

        public int LogMessage(string strMessage, object arg0, object arg1, object arg2,
            LogLevel enumLogLevel,
            string strLogger = DefaultLogger,
            [CallerLineNumber] int sourceLineNumber = 0,
            [CallerMemberName] string strMethodName = "",
            [CallerFilePath] string strSourceFilePath = "")
        {
            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    //Log with log4net
                    string strLogMessageWithAllArgs = string.Format(strMessage, arg0, arg1, arg2);
                    Log4netMessage(strLogMessageWithAllArgs, strLogger, enumLogLevel, strSourceFilePath, strMethodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else if (exceptionFlag)
                {
                    return LoggerEXCEPTION;
                }
                else if (log4netShutdown)
                {
                    return LoggerSHUTDOWN;
                }
                else if (!log4netConfigured)
                {
                    return LoggerNOT_CONFIGURED;
                }
                else
                {
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Exception error while formatting message to send to Log4netMessage(). " +
                    "\nCheck your message string and its 3 args. " +
                    "\nException Message: " + ex.Message + " \nInner Exception: " + ex.InnerException + 
                    " \nStack Trace: " + ex.StackTrace;

                LoggerException loggerEx = new LoggerException(strErrMsg);
                loggerEx.Data.Add("QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 3 args]");
                throw loggerEx;
            }
        }

        public int LogMessage(string strMessage, object arg0, object arg1, object arg2, object arg3,
            LogLevel enumLogLevel,
            string strLogger = DefaultLogger,
            [CallerLineNumber] int sourceLineNumber = 0,
            [CallerMemberName] string strMethodName = "",
            [CallerFilePath] string strSourceFilePath = "")
        {
            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    //Log with log4net
                    string strLogMessageWithAllArgs = string.Format(strMessage, arg0, arg1, arg2, arg3);
                    Log4netMessage(strLogMessageWithAllArgs, strLogger, enumLogLevel, strSourceFilePath, strMethodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else if (exceptionFlag)
                {
                    return LoggerEXCEPTION;
                }
                else if (log4netShutdown)
                {
                    return LoggerSHUTDOWN;
                }
                else if (!log4netConfigured)
                {
                    return LoggerNOT_CONFIGURED;
                }
                else
                {
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Exception error while formatting message to send to logger. " +
                    "Check your message string and its 4 args. " +
                    "\nException: " + ex.Message + " \nInner Exception: " + ex.InnerException + 
                    " \nStack Trace: " + ex.StackTrace;

                LoggerException loggerEx = new LoggerException(strErrMsg);
                loggerEx.Data.Add("QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 4 args]");
                throw loggerEx;
            }
        }

        public int LogMessage(string strMessage, object arg0, object arg1, object arg2, object arg3, object arg4,
            LogLevel enumLogLevel,
            string strLogger = DefaultLogger,
            [CallerLineNumber] int sourceLineNumber = 0,
            [CallerMemberName] string strMethodName = "",
            [CallerFilePath] string strSourceFilePath = "")
        {
            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    //Log with log4net
                    string strLogMessageWithAllArgs = string.Format(strMessage, arg0, arg1, arg2, arg3, arg4);
                    Log4netMessage(strLogMessageWithAllArgs, strLogger, enumLogLevel, strSourceFilePath, strMethodName, sourceLineNumber);
                    return LoggerSUCCESS;
                }
                else if (exceptionFlag)
                {
                    return LoggerEXCEPTION;
                }
                else if (log4netShutdown)
                {
                    return LoggerSHUTDOWN;
                }
                else if (!log4netConfigured)
                {
                    return LoggerNOT_CONFIGURED;
                }
                else
                {
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Exception error while formatting message to send to logger. Check your message string and its 5 args. " +
                    "\nException: " + ex.Message + " \nInner Exception: " + ex.InnerException + 
                    " \nStack Trace: " + ex.StackTrace;

                LoggerException loggerEx = new LoggerException(strErrMsg);
                loggerEx.Data.Add("QuaraRexString", "The exception message thrown with this exception object contains the exception error, inner exception, and stack trace trapped from within the Logger app [LogMessage() method, 5 args]");
                throw loggerEx;
            }
        }

       

        // Log exception error.
        public int LoggerLogException(Exception ex, string strLogger = DefaultLogger)
        {
            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    //Log with log4net
                    Log4netExceptionMessage(ex, strLogger);

                    return LoggerSUCCESS;
                }
                else if (exceptionFlag)
                {
                    return LoggerEXCEPTION;
                }
                else if (log4netShutdown)
                {
                    return LoggerSHUTDOWN;
                }
                else if (!log4netConfigured)
                {
                    return LoggerNOT_CONFIGURED;
                }
                else
                {
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex2)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Exception error during call to Log4netExceptionMessage(). " +
                    "\nException Message: " + ex2.Message + " \nInner Exception: " + ex2.InnerException + 
                    " \nStack Trace: " + ex2.StackTrace;

                throw new LoggerException(strErrMsg);
            }
        }

        
        /// <summary>
        /// Null or empty falls back to the default logger name. Any other name is passed to log4net
        /// as given, which returns a logger even for names that do not appear in the config.
        /// </summary>
        public LogLevel GetLoggingLevel(string strLlogger = DefaultLogger)
        {
            if (strLlogger == null || strLlogger == "")
            {
                return GetCurrentLog4netLogLevel(DefaultLogger);
            }
            else
            {
                return GetCurrentLog4netLogLevel(strLlogger);
            }
        }
        


        //Change logging level programatically for all loggers in the configuration file (also changes level for root)
        public int SetLoggingLevel(LogLevel enumLogLevel, string strLoggerName = DefaultLogger)
        {

            try
            {
                if (!exceptionFlag && log4netConfigured && !log4netShutdown)
                {
                    
                    //Log with log4net
                    Log4netChangeLoggingLevel(enumLogLevel, strLoggerName);

                    return LoggerSUCCESS;
                }
                else if (exceptionFlag)
                {
                    return LoggerEXCEPTION;
                }
                else if(log4netShutdown)
                {
                    return LoggerSHUTDOWN;
                }
                else if (!log4netConfigured)
                {
                    return LoggerNOT_CONFIGURED;
                }
                else
                {
                    return LoggerFAILURE;
                }
            }
            catch (Exception ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrMsg = "Exception error calling Log4netChangeLoggingLevel(). Attempting to switch to log level " + enumLogLevel +
                ". \nException Message: " + ex.Message + " \nInner Exception: " + ex.InnerException + 
                " \nStack Trace: " + ex.StackTrace;

                throw new LoggerException(strErrMsg);
            }
        }


        //Shutdown logger, flushing buffers
        public void LoggerShutdownLogger()
        {
            // The flag is set before the call, so any thread that checks it while log4net is
            // flushing gets LoggerSHUTDOWN instead of writing to a closing repository.
            log4netShutdown = true;

            Log4netShutdown();
        }


 
        /// <summary>
        /// The fixed line number 99 makes entries from this method easy to pick out in the log.
        /// </summary>
        private void LogMessageTimingTest(string strMessage, LogLevel enumLogLevel = LogLevel.INFO, string strLogger = DefaultLogger)
        {
            Log4netMessage(strMessage, strLogger, enumLogLevel, "", "", 99);
        }



        // This log method takes a list of objects and adds them sequentially within the message being generated
        // If you want to pass in format paramters, use {0}, {1} and so on in your string message.
        // The paramters are analyzed and added to the log4net log buffer in a sequential manner.
        // See https://zetcode.com/articles/c-string-format/ for more info on paramter formatting.
        // if you format a number by applying a number formatting style in the {0:c} sense, then the 
        // call to string.Format() returns a formatted string which is good to log in the log file.
        // I have only set this method up for 6 arguments to keep the function arugment complexity under control.
        // Callers that pass no LogLevel log at INFO, the same as LogMessages.
        public void LogMessage(string strMessage, params object[] args)
        {
            LogMessages(strMessage, args);
        }

        public void LogMessages(string strMessage, params object[] args)
        {

            // A null args array, such as from an explicit null argument, throws here before
            // anything is logged.
            int intNumParams = args.Length;
            // Preset to the "too many arguments" text so the default case can leave it as is. With
            // 7 arguments, this logs "7 arguments were passed..." followed by the raw message.
            string strLogMessageWithAllArgs = intNumParams + " arguments were passed to the log function. Only a maximum of 6 arguments are supported. \nMessage was: " + strMessage;

            switch (intNumParams)
            {
                case 0:
                    {
                        //No arguments were passed in, so just log the message string that was passed into this function
                        strLogMessageWithAllArgs = strMessage;
                        break;
                    }

                case 1:
                    {
                        //Only one extra argument was passed in, so just log that one in addition to the message string that was passed into this function
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0]);
                        break;
                    }

                case 2:
                    {
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0], args[1]);
                        break;
                    }

                case 3:
                    {
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0], args[1], args[2]);
                        break;
                    }

                case 4:
                    {
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0], args[1], args[2], args[3]);
                        break;
                    }

                case 5:
                    {
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0], args[1], args[2], args[3], args[4]);
                        break;
                    }

                case 6:
                    {
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0], args[1], args[2], args[3], args[4], args[5]);
                        break;
                    }

                default:
                    {
                        //If a log message is being sent to this function with more than 6 args, then 
                        //  you really need to rewrite your logging code because it is too dense for 
                        //  this stupid logging function to handle!!!  :)
                        break;
                    }
            }

            //send it off to be logged at the INFO level
            Log4netMessage(strLogMessageWithAllArgs, DefaultLogger, LogLevel.INFO, "", "", 0);
        }

        //Add this statement before & after a section of code so you can see this in the logs EXACTLY as to where and when are the DELIMITS 
        // IN YOUR CODE you are tring logs from!!!
        public void LogDelimitedMessages(string strMessage, params object[] args)
        {
            // The START and END lines are always written even if the middle message fails to
            // format, because a throw from LogMessages skips only the END line and the lines after
            // it.
            Log4netMessage("***************  START OF DELIMITED SECTION  ***************", DefaultLogger, LogLevel.INFO, "", "", 0);
            LogMessages(strMessage, args);
            Log4netMessage("***************   END OF DELIMITED SECTION   ***************", DefaultLogger, LogLevel.INFO, "", "", 0);
        }

        // This overload of the function is the same as above, except this one allows you to change the logging level and logger.
        public void LogDelimitedMessages(LogLevel enumLogLevel, string strLogger, string strMessage, params object[] args)
        {
            Log4netMessage("***************  START OF DELIMITED SECTION  ***************", strLogger, enumLogLevel, "", "", 0);
            LogMessages(enumLogLevel, strLogger, strMessage, args);
            Log4netMessage("***************   END OF DELIMITED SECTION   ***************", strLogger, enumLogLevel, "", "", 0);
        }



        // These methods use String.format and auto output to stdout/log
        // This method has the ability to generate the log with a different logging level (DEBUG, INFO, WARN, FATAL)
        // The logger object (hooks to a configuration in log4net config file) can also be passed into this method to allow you to use a different configuration
        //  to perform the logging operation.
        public void LogMessages(LogLevel enumLogLevel, string strLogger, string strMessage, params object[] args)
        {

            // Same switch as the overload above, but the "too many arguments" text is built in the
            // default case instead of being preset.
            int intNumParams = args.Length;
            string strLogMessageWithAllArgs = "";

            switch (intNumParams)
            {
                case 0:
                    {
                        //No arguments were passed in, so just log the message string that was passed into this function
                        strLogMessageWithAllArgs = strMessage;
                        break;
                    }

                case 1:
                    {
                        //Only one extra argument was passed in, so just log that one in addition to the message string that was passed into this function
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0]);
                        break;
                    }

                case 2:
                    {
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0], args[1]);
                        break;
                    }

                case 3:
                    {
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0], args[1], args[2]);
                        break;
                    }

                case 4:
                    {
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0], args[1], args[2], args[3]);
                        break;
                    }

                case 5:
                    {
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0], args[1], args[2], args[3], args[4]);
                        break;
                    }

                case 6:
                    {
                        strLogMessageWithAllArgs = string.Format(strMessage, args[0], args[1], args[2], args[3], args[4], args[5]);
                        break;
                    }

                default:
                    {
                        //If a log message is being sent to this function with more than 6 args, then 
                        //  you really need to rewrite your logging code because it is too dense for 
                        //  this stupid logging function to handle!!!  :)
                        strLogMessageWithAllArgs = intNumParams + " arguments were passed to the log function. Only a maximum of 6 arguments are supported. \nMessage was: " + strMessage;
                        break;
                    }
            }

            //send it off to be logged with the LogLevel, logger, and message string argued
            Log4netMessage(strLogMessageWithAllArgs, strLogger, enumLogLevel, "", "", 0);
        }





        /// <summary>
        /// Runs at most once per process while log4netConfigured is false. It sets that flag to
        /// true only after ConfigureAndWatch succeeds.
        /// </summary>
        internal void Log4NetConfigure(string strExecutableName)
        {
            //Only configure the logger once
            if (!log4netConfigured)
            {
                string strConfigFilename = "";

                try
                {

                    FileInfo fiLog4NetConfig;
                    string strConfigData = string.Empty;
                    // For "MyTool" this gives the log file "MyTool.log" and the config file
                    // "MyTool_LoggerConfig.xml". An empty name selects the fixed default config
                    // file but still yields the log name ".log".
                    string strLogFile = strExecutableName + ".log";
                    string strLogConfiguration = strExecutableName + "_LoggerConfig.xml";
                    string path = AppDomain.CurrentDomain.BaseDirectory;

                    // Existence is checked against the application base directory, not the working
                    // directory.
                    if (string.IsNullOrEmpty(strExecutableName))
                    {
                        //The default config file needs to be located in the same directory as this executables binaries
                        fiLog4NetConfig = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "QuaraRex_DefaultConfig.xml");
                        strConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "QuaraRex_DefaultConfig.xml";
                    }
                    else
                    {
                        //The default config file needs to be located in the same directory as this executables binaries
                        fiLog4NetConfig = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + strLogConfiguration);
                        strConfigFilename = AppDomain.CurrentDomain.BaseDirectory + strLogConfiguration;
                    }

                    //Check to see if there is a config file named for the executable
                    if (!(fiLog4NetConfig.Exists))
                    {
                        //Create an XML document and configure the logger parameters
                        System.Xml.XmlDocument xmlLoggingConfigDoc = new System.Xml.XmlDocument();

                        // Builds the fallback config written when none exists: a size-rolled UTF-8
                        // file appender, appending across runs, with the root logger at INFO.
                        strConfigData = @"<?xml version=""1.0"" encoding=""utf-8""?>";
                        strConfigData += "<configuration>";
                        strConfigData += @"<configSections>";
                        strConfigData += @"<section name=""log4net"" type=""log4net.Config.Log4NetConfigurationSectionHandler, log4net""/>";
                        strConfigData += @"</configSections>";
                        strConfigData += "<log4net>";
                        strConfigData += @"<appender name=""VLFileAppender"" type=""log4net.Appender.RollingFileAppender"">" +
                            @"<errorHandler type=""MelneRa.Logger.CustomLog4netErrorHandler""/>";
                        strConfigData += @"<file value=""" + strLogFile + @"""/>" +
                            @"<encoding value=""utf-8""/>" +
                            @"<appendToFile value=""true""/>" +
                            @"<rollingStyle value=""Size""/>" +
                            @"<maximumFileSize value=""10MB""/>";
                        // With size-based rolling, zero backups means log4net keeps no rolled
                        // files. The single file is truncated once it reaches 10MB.
                        strConfigData += @"<maxSizeRollBackups value=""0""/>";
                        strConfigData += "<layout type=\"log4net.Layout.PatternLayout\">";
                        // The entity &#13;&#10; is an XML-escaped CR LF pair, so the header starts
                        // with two blank lines. The executable name is inserted unescaped, so
                        // characters such as quotes or ampersands in it would make LoadXml fail.
                        strConfigData += @"<header value=""&#13;&#10;&#13;&#10;====================+  BEGIN " + strExecutableName + 
                                            " LOG SESSION  +====================&#13;&#10;\"/>";
                        strConfigData += @"<footer value=""=====================-  END " + strExecutableName + 
                                            " LOG SESSION  -=====================&#13;&#10;\"/>";
                        strConfigData += @"<conversionPattern value=""%date %level - %message%newline""/>";
                        strConfigData += "</layout>";
                        strConfigData += "</appender>";
                        strConfigData += @"<logger name=""QuaraRex""></logger>";
                        strConfigData += @"<root><level value=""INFO""/><!-- valid values: ALL, DEBUG, INFO, WARN, ERROR, FATAL, OFF -->" +
                            @"<appender-ref ref=""VLFileAppender""/></root>";
                        strConfigData += "</log4net>";
                        strConfigData += "</configuration>";

                        //Save configuration data to XML configuration file 
                        xmlLoggingConfigDoc.LoadXml(strConfigData);
                        // This is set after LoadXml has already parsed the text, so it affects
                        // only how the document is saved.
                        xmlLoggingConfigDoc.PreserveWhitespace = true;
                        try
                        {
                            // Saves under a relative name, which resolves against the process
                            // working directory rather than the base directory checked above.
                            xmlLoggingConfigDoc.Save(strLogConfiguration);
                        }
                        catch
                        {
                            // In case the app gets installed to a location that does not have wrriting permissions in getting the 
                            //  config file built.
                            string strConfigFileName = AppDomain.CurrentDomain.BaseDirectory + @"\" + strLogConfiguration;
                            string strErrorMsg = @"Error trying to save the configuration file to disk: " + strConfigFileName + 
                                                ". " +
                                                "The program tried to create and save this file to enable logging but was " +
                                                "unsuccessful.";

                            // Permission and path failures all become this message. The
                            // LoggerException catch below rethrows it after setting the exception
                            // flag.
                            throw new LoggerException(strErrorMsg);
                        }

                        //Check to see if config file was created!
                        if (File.Exists(strLogConfiguration))
                        {
                            // The relative name replaces the base-directory path. Later steps then
                            // read the file that was just saved, from the working directory.
                            strConfigFilename = strLogConfiguration;
                        }
                        else
                        {
                            //Error logging message
                            string strConfigFileName = AppDomain.CurrentDomain.BaseDirectory + @"\" + strLogConfiguration;
                            string strErrorMsg = @"Error: Unable to find the configuration file which is needed to configure " +
                                                "the logging application. The program is looking for " + strConfigFileName + "." +
                                                " " +
                                                "The program tried to create this file to enable logging but was unsuccessful.";

                            throw new LoggerException(strErrorMsg);
                        }
                    }


                    //Configure the logging with the file we found!!
                    // This is where the configuration is done with the Watch* function so that it reads the config file 
                    //  while the program is running
                    log4net.Config.XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(strConfigFilename));

                    // Set before the list is updated. If AddLoggerToList then throws, the general
                    // catch below resets this flag.
                    log4netConfigured = true;

                    // Records the base directory, not the directory the config was saved to, as
                    // the log path.
                    AddLoggerToList(strLogFile, path);

                }
                catch (LoggerException ex)
                {
                    //Error logging message
                    exceptionFlag = true;

                    throw ex;
                }
                catch (Exception ex)
                {
                    //Error logging message
                    exceptionFlag = true;
                    // Resetting this flag lets a later call try to configure again. The exception
                    // flag stays set, though, so the log methods keep returning LoggerEXCEPTION.
                    log4netConfigured = false;
                    string strErrorMsg = "Exception error in Log4NetConfigure() while " +
                        " attempting to configure log4net using " + strConfigFilename + ".\n" +
                        "  Check config file " + strConfigFilename + ".\n" +
                        "  Exception Message: " + ex.Message +
                        "  Inner Exception: " + ex.InnerException + "  Stack Trace: " + ex.StackTrace;

                    throw new LoggerException(strErrorMsg);
                }

                //I only have to initialize the logger to get it going; I can then reference
                //the instance where ever I need it in the program by using GetLogger() and passing
                //in the same initialized string to get the same logger instance
                try
                {
                    // Writes one INFO line as a smoke test. If the root level in the config is
                    // above INFO, this line is filtered out without error.
                    ILog logger = LogManager.GetLogger(DefaultLogger);

                    logger.Info("Log4Net was successfully configured!");

                }
                catch (Exception ex)
                {
                    //Error logging message
                    exceptionFlag = true;
                    string strErrorMsg = "Exception in Log4NetConfigure() during call to the log4net.GetLogger() function. \nUnable to obtain a logger interface for logging. " +
                        "\nException Message: " + ex.Message + " \nInner Exception: " + ex.InnerException + 
                        " \nStack Trace: " + ex.StackTrace;

                    throw new LoggerException(strErrorMsg);
                }
            }
        }



        //Get current logging level on the LLogger object
        internal LogLevel GetCurrentLog4netLogLevel(string strLlogger = DefaultLogger)
        {
            ILog logger = LogManager.GetLogger(strLlogger);

            // The checks run from most to least verbose, so the first enabled level is the
            // effective one. For example, a logger at WARN reports false for DEBUG and INFO, then
            // true for WARN.
            if (logger.IsDebugEnabled)
                return LogLevel.DEBUG;
            else if (logger.IsInfoEnabled)
                return LogLevel.INFO;
            else if (logger.IsWarnEnabled)
                return LogLevel.WARN;
            else if (logger.IsErrorEnabled)
                return LogLevel.ERROR;
            else if (logger.IsFatalEnabled)
                return LogLevel.FATAL;
            else
            {
                //Error logging message
                Log4netMessage("ERROR: Unsupported log level in GetCurrentLog4netLogLevel() method.",
                    strLlogger, LogLevel.ERROR, "", "", 0);
                return LogLevel.DEBUG;
            }
        }



        internal void Log4netMessage(string strMessage, string strLogger, LogLevel enumLogLevel,
            string strSourceFilePath, string strMethodName, int sourceLineNumber)
        {

            try
            {
                //Format and send message to the log
                string logMessage = strMessage;

                // Caller details are appended only when present. A line number of 0 means "not
                // supplied", which is why the short overloads pass 0.
                if (!string.IsNullOrEmpty(strSourceFilePath))
                {
                    logMessage += ";  File: " + strSourceFilePath;
                }

                if (!string.IsNullOrEmpty(strMethodName))
                {
                    logMessage += ";  Function: " + strMethodName;
                }

                if (sourceLineNumber != 0)
                {
                    logMessage += ";  Line: " + sourceLineNumber;
                }

                // log4net returns a logger for any name, creating it on demand. Unknown names
                // inherit from the root and still write.
                ILog logger = LogManager.GetLogger(strLogger);

                switch (enumLogLevel)
                {
                    case LogLevel.DEBUG:
                        {
                            logger.Debug(logMessage);
                            break;
                        }

                    case LogLevel.INFO:
                        {
                            logger.Info(logMessage);
                            break;
                        }

                    case LogLevel.WARN:
                        {
                            logger.Warn(logMessage);
                            break;
                        }

                    case LogLevel.ERROR:
                        {
                            logger.Error(logMessage);
                            break;
                        }

                    case LogLevel.FATAL:
                        {
                            logger.Fatal(logMessage);
                            break;
                        }

                    // Any LogLevel value other than the five above is written at DEBUG, so it
                    // vanishes whenever the logger is above DEBUG.
                    default:
                        {
                            logger.Debug(logMessage);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                exceptionFlag = true;
                string strErrorMsg = "Exception error while attempting to send a message to the log file (Log4netMessage). \nException Message: " + ex.Message +
                    " \nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;

                throw new LoggerException(strErrorMsg);
            }
        }



        internal void Log4netExceptionMessage(Exception ex, string strLogger)
        {
            ILog logger = LogManager.GetLogger(strLogger);
            logger.Error(ex.ToString());
        }



        internal void Log4netChangeLoggingLevel(LogLevel enumLogLevel, string strLoggerName)
        {
            //The log level is what we are wanting to change the logging to:
            // Several LogLevel names share one value, so the log4net level name is taken from the value.
            string logLevel = enumLogLevel == LogLevel.INFO ? "INFO" : enumLogLevel == LogLevel.WARN ? "WARN"
                : enumLogLevel == LogLevel.ERROR ? "ERROR" : enumLogLevel == LogLevel.FATAL ? "FATAL" : "DEBUG";
            

            //The logger object is just for determining what the current logging level is in case it fails while 
            //  changing the logging level
            ILog logger = LogManager.GetLogger(strLoggerName);
            string strDebugLevel = "---";
            if (logger.IsDebugEnabled)
                strDebugLevel = "DEBUG";
            else if (logger.IsInfoEnabled)
                strDebugLevel = "INFO";
            else if (logger.IsWarnEnabled)
                strDebugLevel = "WARN";
            else if (logger.IsErrorEnabled)
                strDebugLevel = "ERROR";
            else if (logger.IsFatalEnabled)
                strDebugLevel = "FATAL";


            try
            {
                //Get repositories for all the loggers and set each one to the desired logging level
                ILoggerRepository[] repositories = log4net.LogManager.GetAllRepositories();
                foreach (ILoggerRepository tmprepo in repositories)
                {
                    // The threshold is set on every repository, not just the one holding the named
                    // logger. Messages below the new level are then dropped repository-wide, even
                    // for other loggers.
                    tmprepo.Threshold = tmprepo.LevelMap[logLevel];
                    // This cast assumes every repository is a log4net Hierarchy. Any other
                    // repository type throws InvalidCastException, which sets the exception flag.
                    Hierarchy hier = (Hierarchy)tmprepo;
                    ILogger[] tmpLoggers = hier.GetCurrentLoggers();
                    foreach (ILogger singleLogger in tmpLoggers)
                    {
                        // Only loggers already created under this exact name are changed. If none
                        // exists yet, no confirmation line is written, but the threshold and root
                        // changes still apply.
                        if (singleLogger.Name == strLoggerName)
                        {
                            ((log4net.Repository.Hierarchy.Logger)singleLogger).Level = hier.LevelMap[logLevel];
                            string logMsg = "Logging level programatically changed from " + strDebugLevel + " to " + logLevel + " for " +
                                strLoggerName + " logger";

                            //Write a line at the new level
                            if (enumLogLevel == LogLevel.DEBUG)
                                logger.Debug(logMsg);

                            if (enumLogLevel == LogLevel.INFO)
                                logger.Info(logMsg);

                            if (enumLogLevel == LogLevel.WARN)
                                logger.Warn(logMsg);

                            if (enumLogLevel == LogLevel.ERROR)
                                logger.Error(logMsg);

                            if (enumLogLevel == LogLevel.FATAL)
                                logger.Fatal(logMsg);
                        }
                    }
                }

                //root loggers as a special case because their a different object essentially from 
                //  their repository
                Hierarchy h = (Hierarchy)log4net.LogManager.GetRepository();
                log4net.Repository.Hierarchy.Logger root = h.Root;
                root.Level = h.LevelMap[logLevel];
            }
            catch (Exception ex)
            {
                //Error logging message
                exceptionFlag = true;
                string strErrorMsg = "Exception error while attempting to change the loggers logging level from " + strDebugLevel + " to " + logLevel + ". \nException Message: " + ex.Message
                    + " \nInner Exception: " + ex.InnerException + " \nStack Trace: " + ex.StackTrace;

                throw new LoggerException(strErrorMsg);
            }
        }


        //Shutdown logger, flushing buffers
        internal void Log4netShutdown()
        {
            // Flushes and closes all appenders in every repository. Messages sent after this are
            // discarded.
            LogManager.Shutdown();
        }
    }
}
