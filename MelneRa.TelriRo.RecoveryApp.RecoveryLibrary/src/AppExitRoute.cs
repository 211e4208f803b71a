namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    /// <summary>
    /// The way the application is leaving when Recovery.SaveLogFileSomewhere is called. Only
    /// Finished (the wizard ran to its last page) also copies the log to the restored machine.
    /// </summary>
    public enum AppExitRoute
    {
        Finished,
        CANCEL_BUTTON_EXCEPTION,
        TO_FINISH_LAYOUT
    }
}
