namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    /// <summary>
    /// Receives store output as a stream of object starts and name/value pairs, in the order they
    /// appear.
    /// </summary>
    internal interface IBCDStoreProcessor
    {
        void NewObject(string title);
        /// <summary>
        /// Informs the target of a possiblly wanted attribute.
        /// </summary>
        /// <param name="name">Attribute name for string values</param>
        void NewProperty(string name, string value);
    }
}
