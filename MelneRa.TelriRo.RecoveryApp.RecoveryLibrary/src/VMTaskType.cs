namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    /// <summary>
    /// Kind of a queued TaskItem: Application for a task that maps an image onto the machine,
    /// VM for a task the user queued on the machine layout itself (delete partition or volume).
    /// </summary>
    public enum VMTaskType
    {
        VM,
        Application
    }
}
