/*
 * Tells basic from dynamic storage, with Unknown as the zero default.
 */
namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public enum StorageStyle
    {
        Unknown,
        Basic,
        Dynamic
    }
}
