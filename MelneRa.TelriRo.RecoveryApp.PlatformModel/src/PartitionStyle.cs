/*
 * Names the MBR, GPT and RAW partition styles; an unset value reads as MBR, the zero member.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public enum PartitionStyle
    {
        MBR,
        GPT,
        RAW
    }
}
