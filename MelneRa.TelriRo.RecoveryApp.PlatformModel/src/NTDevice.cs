using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// This is a concrete implementation of the INTDevice interface
    /// </summary>
    public class NTDevice : INTDevice
    {
        /// <summary>
        /// Gets and sets the name of the NT device
        /// </summary>
        private string name;

        /// <summary>
        /// Initializes  a new instance of the MelneRa.TelriRo.RecoveryApp.PlatformModel.NTDevice
        /// class with a settable name
        /// </summary>
        /// <param name="name">this device's name</param>
        public NTDevice(string name)
        {
            // The name is stored exactly as given, with no validation; null is accepted.
            this.name = name;
        }

        /// <summary>
        /// (Required) (Settable) The name of the NT device
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }
    }
}
