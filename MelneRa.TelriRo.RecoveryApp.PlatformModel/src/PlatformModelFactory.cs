/*
 * Creates Machine instances returned as IMachine, either from a name alone or from a name plus its
 * firmware.
 */
using MelneRa.TelriRo.Common;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public static class PlatformModelFactory
    {
        public static IMachine CreateMachineForName(string name) {
            return new Machine(name);
        }

        public static IMachine CreateMachineForNameAndFirmware(string name, Firmware firmware) {
            return new Machine(name, firmware);
        }

    }
}
