namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// A base class implementation of the IBCDEntity interface.
    /// </summary>
    /// 
    public abstract class BCDEntity : IBCDEntity
    {
        /// <summary>
        /// Null until a store is supplied through the constructor or the BCDStore setter; nothing
        /// here checks it before use.
        /// </summary>
        private IBCDStore bcdstore;

        /// <summary>
        /// Constructs a BCDEntity instance.
        /// </summary>
        internal BCDEntity()
        {
            bcdstore = null;
        }

        /// <summary>
        /// Constructs a BCDEntity instance.
        /// </summary>
        internal BCDEntity(IBCDStore bcdstore)
        {
            this.bcdstore = bcdstore;
        }

        /// <summary>
        /// Sets the parent store for the entity.
        /// </summary>
        public IBCDStore BCDStore
        {
            // The setter replaces the reference only; nothing is moved between stores or notified.
            get { return bcdstore; }
            set { bcdstore = value; }
        }
    }
}
