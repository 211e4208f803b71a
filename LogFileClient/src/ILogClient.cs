namespace LogFileClient
{
    /// <summary>
    /// Results use the nested LogClient.LogFileError, not the service-generated enum.
    /// </summary>
    public interface ILogClient
    {
        LogClient.LogFileError UploadLogFile(string logfilePath, string saveLogFileName, out string error);
        LogClient.LogFileError UploadCrashDumpFile(string crashdumpPath);
        bool SetNewUserPassword(string username, string password, out string encryptedUser, out string encryptedPass);
    }
}
