namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// Drop state of a disk segment cell for the selected image, set by the WIM map page from the
    /// Try of the segment's task. Plain is the state before any image is tried: plain colour, drop
    /// allowed.
    /// </summary>
    public enum Cellstate
    {
        Plain = 0,
        Ready,              // green - can drop
        NeedsConfirmation,  // yellow - can drop after confirmation
        NotAllowed          // red - no drop
    }
}
