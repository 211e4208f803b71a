/*
 * Lists volume layouts; an unset value reads as Simple, not Unknown, because Simple is zero.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public enum VolumeType
    {
        Simple,
        Span,
        Stripe,
        Mirror,
        Parity,
        Unknown
    }
}
