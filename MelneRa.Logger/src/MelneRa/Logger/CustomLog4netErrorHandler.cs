using System;

namespace MelneRa.Logger
{
  /// <summary>
  /// Named in the generated config's errorHandler element, so log4net creates it from that type
  /// string. The two overloads taking an exception throw LoggerException with message text only,
  /// and throw NullReferenceException if e is null.
  /// </summary>
  public class CustomLog4netErrorHandler : log4net.Core.IErrorHandler
  {
    // =================================== ERROR INTERFACE FUNCTION ============================================
    public void Error(string message)
    {
      string errorString = "The log4net library reported an error: " + message;
    }



    // =================================== ERROR INTERFACE FUNCTION ============================================
    public void Error(string message, System.Exception e)
    {
      string errorString = "The log4net library generated an Exception Error: " + message + "\n" + e.Message;
      LoggerException ex = new LoggerException(errorString);
      throw ex;
    }



    // ==================================== ERROR INTERFACE FUNCTION ===========================================
    public void Error(string message, System.Exception e, log4net.Core.ErrorCode errorCode)
    {
      string errorString = "The log4net library generated an Exception Error: " + message + "\nError code: " + errorCode + "\n" + e.Message;
      LoggerException ex = new LoggerException(errorString);
      throw ex;
    }


  }
}
