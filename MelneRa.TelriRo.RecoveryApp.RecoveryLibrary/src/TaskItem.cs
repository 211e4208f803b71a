using System.Windows.Controls;
using MelneRa.TelriRo.RecoveryApp.Tasks;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    /// <summary>
    /// Pairs a queued recovery task with its on-screen Border entry and its target. The code sets
    /// no rule that only one of MachineElement or ImageVolumeElement holds a value, so callers
    /// should check both for null.
    /// </summary>
    public class TaskItem
    {
        /// <summary>
        /// Border object to allow editing individual item drawing.
        /// </summary>
        public Border BorderObject;

        /// <summary>
        /// ITask object holds the recovery task
        /// </summary>
        public ITask TaskElement;

        /// <summary>
        /// Machine element to be recovered item
        /// </summary>
        public IMachine MachineElement;

        /// <summary>
        /// Volume element to be recoverd item
        /// </summary>
        public IImageVolume ImageVolumeElement;

        /// <summary>
        /// type of task completed
        /// </summary>
        public VMTaskType Tasktype;
    }
}
