using System.ComponentModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// Base for each wizard page. Every page keeps the Recovery passed in and cannot replace it.
    /// </summary>
    public abstract class RecoveryWizardPageViewModelBase : INotifyPropertyChanged
    {
        #region Members

        private readonly Recovery _recovery;

        bool _isCurrentPage;

        #endregion

        protected RecoveryWizardPageViewModelBase(Recovery recovery)
        {
            this._recovery = recovery;
        }

        #region Public Properties

        public Recovery Recovery
        {
            get { return _recovery; }
        }

        public abstract string DisplayName { get; }

        public bool IsCurrentPage
        {
            get
            {
                return _isCurrentPage;
            }
            set
            {
                // Returning early on an equal value means bindings get a change notice only when
                // the page actually switches.
                if (value == _isCurrentPage)
                {
                    return;
                }

                _isCurrentPage = value;

                OnPropertyChanged("IsCurrentPage");
            }
        }


        public abstract int Column { get; }
        #endregion

        internal abstract bool IsValid();

        #region virtual Methods


        internal abstract bool CanMoveToPreviousPage();

        internal abstract bool CanMoveToStartPage();

        internal abstract bool DoMoveToStartPage();

        internal abstract bool ShowCommitButton(); 
        #endregion

        internal abstract bool IsBootOrderPage();
        internal abstract bool IsWimMapPage();

        internal abstract bool CanMoveToNextPageProceed();


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so derived pages can extend notification. It raises nothing when no handler is
        /// attached.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
