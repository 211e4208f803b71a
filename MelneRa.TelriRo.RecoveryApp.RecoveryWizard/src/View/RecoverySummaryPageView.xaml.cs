using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;

using MelneRa.Logger;               

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Interaction logic for RecoverySummaryPageView.xaml
    /// </summary>
    public partial class RecoverySummaryPageView : UserControl
    {

        #region Class Members

        private VLLogger logger;
        #endregion Class Members

        #region Controller

        public RecoverySummaryPageView()
        {
            InitializeComponent();

            // Created once per view. The load handler still checks it for null before logging.
            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }
        #endregion Controller

        #region Event Handlers
        /// <summary>
        /// This response to the load event for the this user control, <c>RecoverySummaryPageView</c>.
        /// 
        /// We first attempt to retrieve the associated <c>RecoverySummaryPageViewModel</c> instance. 
        /// Assuming this operation succeeds, we execute the following actions:
        ///     1. We assign an <c>AllDone</c> action to the summary page's ViewModel.
        ///     2. We update the ViewModel's task list.
        ///     
        /// This event response also builds the TreeViews which show planned/completed/failed tasks.
        /// Therefore, both TreeView ItemSource elements are force-bound to their datacontext values. 
        /// </summary>
        /// 
        /// <param name="sender">The source of the load event. <br/></param>
        /// <param name="e">Describes the event arguments that were passed to the event. <br/></param>
        private void SummaryCtrlView_Loaded(object sender, RoutedEventArgs e)
        {
            RecoverySummaryPageViewModel viewModel = DataContext as RecoverySummaryPageViewModel;
            
            if (viewModel != null)
            {
                if (logger != null)
                {
                    logger.LogMessage("UI: IV-1794: Summary page is loaded. Call UpdateList() to populate window with tasks.", LogLevel.Normal, "VLLogger");
                }

                // Gives the view model a way to call back into this view. It is assigned before
                // UpdateList runs.
                viewModel.AllDoneAction = () => { this.AllDoneAction(); };
                viewModel.UpdateList();

                // Refreshes both tree views after UpdateList so they show the rebuilt task lists.
                // A tree with no binding is skipped.
                BindingExpression expression = null;
                expression = BindingOperations.GetBindingExpression(tvCommitFeedback, ItemsControl.ItemsSourceProperty);
                if (expression != null)
                {
                    expression.UpdateTarget();
                }

                expression = BindingOperations.GetBindingExpression(tvPostFeedback, ItemsControl.ItemsSourceProperty);
                if (expression != null)
                {
                    expression.UpdateTarget();
                }
            }
        }
        #endregion Event Handlers

        public void AllDoneAction()
        {
            RecoverySummaryPageViewModel viewModel = DataContext as RecoverySummaryPageViewModel;

            if (viewModel != null)
            {

                // State is changed before the notifications below so bound readers see the new
                // values.
                viewModel.Parent.IsCommitPage = false;

                viewModel.AllDone = true;
                // Raised by name on Parent, so each string must match a property name on it.
                viewModel.Parent.OnPropertyChanged("IsValid");
                viewModel.Parent.OnPropertyChanged("CurrentPage");
                viewModel.Parent.OnPropertyChanged("IsLastPage");
                viewModel.Parent.OnPropertyChanged("IsCommitPage");

                BindingExpression expression = null;
                expression = BindingOperations.GetBindingExpression(tvCommitFeedback, ItemsControl.ItemsSourceProperty);
                if (expression != null)
                {
                    expression.UpdateTarget();
                }

                expression = BindingOperations.GetBindingExpression(tvPostFeedback, ItemsControl.ItemsSourceProperty);
                if (expression != null)
                {
                    expression.UpdateTarget();
                }
  
            }
                      
            // Runs even without a view model. It makes WPF requery CanExecute, so command-bound
            // buttons reflect the finished state.
            CommandManager.InvalidateRequerySuggested();
        }
    }


   
}
