using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using MelneRa.Logger;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Command;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Resources;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// The wizard's main view model: it owns the Recovery model and the pages (Welcome, Select
    /// backup image, WIM map, Summary, Set boot, Finale), and moves between them.
    /// </summary>
    public class RecoveryWizardViewModel : INotifyPropertyChanged
    {
        #region Members

        private readonly VLLogger _logger;
        private Recovery _recovery;
        private ReadOnlyCollection<RecoveryWizardPageViewModelBase> _pages;
        private RecoveryWizardPageViewModelBase _currentPage;
        private bool _isCommitPage;
        private bool _commitRunning;
        private bool _cancelPopupIsOpen;
        private RelayCommand _movePreviousCommand;
        private RelayCommand _moveNextCommand;
        private RelayCommand _moveToStartCommand;

        #endregion Members

        #region Constructor

        public RecoveryWizardViewModel(VLLogger logger)
        {
            _logger = logger;
            _recovery = new Recovery(logger);
            DiskDrives = new ObservableCollection<DiskViewModel<uint>>();
            CurrentPage = Pages[0];
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// The wizard's model; null once the wizard was cancelled.
        /// </summary>
        public Recovery Recovery
        {
            get { return _recovery; }
        }

        public VLLogger Logger
        {
            get { return _logger; }
        }

        /// <summary>
        /// The disks of the machine, shared by the mapping and the boot order pages.
        /// </summary>
        public ObservableCollection<DiskViewModel<uint>> DiskDrives { get; set; }

        public ReadOnlyCollection<RecoveryWizardPageViewModelBase> Pages
        {
            get
            {
                if (_pages == null)
                {
                    CreatePages();
                }
                return _pages;
            }
        }

        public RecoveryWizardPageViewModelBase CurrentPage
        {
            get { return _currentPage; }
            private set
            {
                if (value == _currentPage)
                {
                    return;
                }
                if (_currentPage != null)
                {
                    _currentPage.IsCurrentPage = false;
                }
                _currentPage = value;
                if (_currentPage != null)
                {
                    _currentPage.IsCurrentPage = true;
                    _logger.LogMessage("UI: Wizard moved to page {0} ({1})", CurrentPageIndex, _currentPage.DisplayName, LogLevel.Info);
                }
                _isCommitPage = _currentPage != null && _currentPage.ShowCommitButton();
                OnPropertyChanged("CurrentPage");
                OnPropertyChanged("CurrentPageIndex");
                OnPropertyChanged("IsLastPage");
                OnPropertyChanged("IsCommitPage");
                OnPropertyChanged("IsValid");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public int CurrentPageIndex
        {
            get
            {
                if (_currentPage == null)
                {
                    return -1;
                }
                return Pages.IndexOf(_currentPage);
            }
        }

        public bool IsLastPage
        {
            get { return CurrentPageIndex == Pages.Count - 1; }
        }

        /// <summary>
        /// True while the current page shows the commit (Restore Disk) button; the summary page
        /// clears it when its commit is done.
        /// </summary>
        public bool IsCommitPage
        {
            get { return _isCommitPage; }
            set
            {
                _isCommitPage = value;
                if (!value)
                {
                    // The summary page clears it when its commit has finished.
                    _commitRunning = false;
                }
                OnPropertyChanged("IsCommitPage");
                OnPropertyChanged("NextButtonText");
            }
        }

        public bool IsValid
        {
            get { return _currentPage != null && _currentPage.IsValid(); }
        }

        /// <summary>
        /// Caption of the Next button: Restore Disk on the commit page, Exit on the last page.
        /// </summary>
        public string NextButtonText
        {
            get
            {
                if (IsCommitPage)
                {
                    return Strings.RecoveryWizardView_Button_Commit;
                }
                if (IsLastPage)
                {
                    return Strings.RecoveryWizardView_Button_Finish;
                }
                return Strings.RecoveryWizardView_Button_MoveNext;
            }
        }

        public bool CancelPopupIsOpen
        {
            get { return _cancelPopupIsOpen; }
            set
            {
                _cancelPopupIsOpen = value;
                OnPropertyChanged("CancelPopupIsOpen");
            }
        }

        #endregion Public Properties

        #region Commands

        public ICommand MovePreviousCommand
        {
            get
            {
                if (_movePreviousCommand == null)
                {
                    _movePreviousCommand = new RelayCommand(MoveToPreviousPage, CanMoveToPreviousPage);
                }
                return _movePreviousCommand;
            }
        }

        public ICommand MoveNextCommand
        {
            get
            {
                if (_moveNextCommand == null)
                {
                    _moveNextCommand = new RelayCommand(MoveToNextPage, CanMoveToNextPage);
                }
                return _moveNextCommand;
            }
        }

        public ICommand MoveToStartCommand
        {
            get
            {
                if (_moveToStartCommand == null)
                {
                    _moveToStartCommand = new RelayCommand(MoveToStartPage, CanMoveToStartPage);
                }
                return _moveToStartCommand;
            }
        }

        #endregion Commands

        #region Navigation

        /// <summary>
        /// From the commit's start until the summary page reports it done (Recovery.CommitInProgress
        /// is never cleared, so it cannot tell).
        /// </summary>
        private bool CommitRunning
        {
            get { return _commitRunning; }
        }

        private bool CanMoveToPreviousPage()
        {
            return CurrentPageIndex > 0 && !CommitRunning && _currentPage.CanMoveToPreviousPage();
        }

        private void MoveToPreviousPage()
        {
            if (CanMoveToPreviousPage())
            {
                CurrentPage = Pages[CurrentPageIndex - 1];
            }
        }

        /// <summary>
        /// Only the page's IsValid is asked here: CanMoveToNextPageProceed has side effects and
        /// runs only when Next is clicked.
        /// </summary>
        private bool CanMoveToNextPage()
        {
            return _currentPage != null && !CommitRunning && _currentPage.IsValid();
        }

        private void MoveToNextPage()
        {
            if (!CanMoveToNextPage())
            {
                return;
            }

            // A page with the commit button starts its commit in CanMoveToNextPageProceed and stays
            // on screen until the commit is done.
            bool commitRequested = _currentPage.ShowCommitButton();

            if (!_currentPage.CanMoveToNextPageProceed())
            {
                return;
            }

            if (commitRequested)
            {
                _commitRunning = true;
                _logger.LogMessage("UI: Commit started from page {0}", _currentPage.DisplayName, LogLevel.Info);
                CommandManager.InvalidateRequerySuggested();
                return;
            }

            if (CurrentPageIndex < Pages.Count - 1)
            {
                CurrentPage = Pages[CurrentPageIndex + 1];
            }
            else
            {
                // Next on the last page is Exit.
                OnRequestClose();
            }
        }

        private bool CanMoveToStartPage()
        {
            return CurrentPageIndex > 0 && !CommitRunning && _currentPage.CanMoveToStartPage();
        }

        private void MoveToStartPage()
        {
            if (CanMoveToStartPage() && _currentPage.DoMoveToStartPage())
            {
                CurrentPage = Pages[0];
            }
        }

        #endregion Navigation

        #region Cancel

        /// <summary>
        /// Drops the Recovery and closes the wizard; the dialog then reports it as cancelled.
        /// </summary>
        public void CancelWizard()
        {
            _logger.LogMessage("UI: The wizard was cancelled by the user.", LogLevel.Info);
            CancelPopupIsOpen = false;
            _recovery = null;
            OnRequestClose();
        }

        public void ClearCancelPopupIsOpen()
        {
            CancelPopupIsOpen = false;
        }

        #endregion Cancel

        #region Private Helpers

        private void CreatePages()
        {
            List<RecoveryWizardPageViewModelBase> pages = new List<RecoveryWizardPageViewModelBase>();
            pages.Add(new WelcomePageViewModel(_recovery));
            pages.Add(new RecoverySelectBackupImagePageViewModel(_recovery, this));
            pages.Add(new RecoveryWimMapPageViewModel(_recovery, this));
            pages.Add(new RecoverySummaryPageViewModel(_recovery, this));
            pages.Add(new RecoverySetBootPageViewModel(_recovery, this));
            pages.Add(new RecoveryFinalePageViewModel(_recovery));
            _pages = new ReadOnlyCollection<RecoveryWizardPageViewModelBase>(pages);
        }

        #endregion Private Helpers

        #region Events

        /// <summary>
        /// Raised when the wizard should be closed: after the last page, or on cancel.
        /// </summary>
        public event EventHandler RequestClose;

        private void OnRequestClose()
        {
            EventHandler handler = RequestClose;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion Events

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
            if (propertyName == "CurrentPage" || propertyName == "IsLastPage")
            {
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("NextButtonText"));
                }
            }
        }

        #endregion
    }
}
