/*
 * Lists partition kinds, numbered 0 to 8 in order, so an unset value reads as Free.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public enum PartitionType
    {
        Free,
        Data,
        OEM,
        esp,
        MSR,
        LDM,
        Cluster,
        Unusable,
        Unknown
    }
}
