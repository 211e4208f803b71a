namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    /// <summary>
    /// What the user chose on Cancel. The name travels as the UICancelButtonException message and
    /// the value is the exit code that App.Main returns to StartNet.cmd.
    /// </summary>
    public enum RecoveryAppExitOptions
    {
        REBOOT_MACHINE = 0,
        EXIT_AND_RESTART_RECOVERY_APP = 1,
        RETURN_TO_COMMAND_PROMPT = 2
    }
}
