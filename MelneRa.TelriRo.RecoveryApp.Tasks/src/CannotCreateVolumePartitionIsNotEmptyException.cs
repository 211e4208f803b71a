namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    using MelneRa.TelriRo.Common.Exceptions;
    using MelneRa.TelriRo.RecoveryApp.PlatformModel;

    /// <summary>
    /// Cannot create a volume on a partition that already has one.
    /// </summary>
    public class CannotCreateVolumePartitionIsNotEmptyException : TelriRoException
    {
        /// <summary>
        /// The partition.
        /// </summary>
        private IPartition partition; 

        /// <summary>
        /// Initializes a new instance of the <see cref="CannotCreateVolumePartitionIsNotEmptyException"/> class.
        /// </summary>
        /// <param name="partition">
        /// The partition.
        /// </param>
        public CannotCreateVolumePartitionIsNotEmptyException(IPartition partition)
            : base("Cannot create a new volume on this partition - a volume already exists.")
        {
            this.partition = partition; 
        }

        /// <summary>
        /// Gets the partition.
        /// </summary>
        /// <value>The partition.</value>
        public IPartition Partition
        {
            get
            {
                return this.partition; 
            }
        }
    }
}
