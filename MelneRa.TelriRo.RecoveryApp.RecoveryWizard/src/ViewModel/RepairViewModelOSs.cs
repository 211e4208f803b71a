/*
 * Holds one operating system's name, two platform strings and two HAL strings as public fields,
 * all starting empty; GetOSData compares the HAL fields.
 */
namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    public class RepairViewModelOSs
    {
        public string OSName;
        public string OSPlatformName;
        public string hardwarePlatform;
        public string OSHAL;
        public string requiredHAL;
        #region Constructors
        public RepairViewModelOSs()
        {
            OSName = "";
            OSPlatformName = "";
            hardwarePlatform = "";
            OSHAL = "";
            requiredHAL = "";
        }
        #endregion
    }
}
