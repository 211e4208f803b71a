/*
 * Lists what a region may be reserved for; the zero default is NotReserved.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public enum ReservedFor
    {
        NotReserved,
        MBR,
        GPT,
        LDM
    }
}
