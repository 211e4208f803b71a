using System.Diagnostics;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    /// <summary>
    /// Turns on WPF's data binding trace, so binding errors are written to the trace listeners.
    /// </summary>
    public static class BindingTrace
    {
        public static void SetTrace()
        {
            PresentationTraceSources.Refresh();
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning;
        }
    }
}
