/*
 * Holds a class with only a private constructor, so nothing outside it can create an instance.
 */
namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Common
{
    class Common
    {
        private Common()
        {
        } 
    }
}
