using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System;
using System.Windows.Data;
using System.Windows.Navigation;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;
using System.Windows.Media;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Interaction logic for RecoveryFinalePageView.xaml
    /// </summary>
    public partial class RecoveryFinalePageView : UserControl
    {
        public RecoveryFinalePageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the link's URI with the shell's default handler for that kind of address.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// This response to the load event for the this user control, <c>RecoveryFinalePageView</c>.
        /// 
        /// We first attempt to retrieve the associated <c>RecoveryFinalePageViewModel</c> instance. 
        /// Assuming this operation succeeds, we:
        ///     1. Pass the current width of the disk partition grid to the ViewModel.
        ///     2. Build the ViewModel data and the task list.
        ///     3. Force the grid's items source binding to refresh and hide both
        ///        grid data indicators.
        /// 
        /// </summary>
        /// 
        /// <param name="sender">The source of the load event. <br/></param>
        /// <param name="e">Describes the event arguments that were passed to the event. <br/></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            RecoveryFinalePageViewModel viewModel = DataContext as RecoveryFinalePageViewModel;

            if (viewModel != null)
            {
                // Set before BuildVMData so the data is built against the grid's current width.
                viewModel.CtrlWidth = DiskPartGrid.ActualWidth;

                viewModel.BuildVMData();
                viewModel.UpdateList();

                //force bind the items to the datagrid
                BindingExpression valueBindingExpression = BindingOperations.GetBindingExpression(this.DiskPartGrid, ItemsControl.ItemsSourceProperty);
                if (valueBindingExpression != null)
                {
                    // Re-reads the source so the grid shows the items just built. Both data
                    // indicators are hidden only when a binding exists.
                    valueBindingExpression.UpdateTarget();       //Binding Expression for datagrid changed...
                    viewModel.DvcGriddHasData = Visibility.Hidden;
                    viewModel.DvcGriddoesntHaveData = Visibility.Hidden;
                }
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecoveryFinalePageView ctrlView = sender as RecoveryFinalePageView;

            if (ctrlView != null)
            {
                Window window = Window.GetWindow(ctrlView);

                if (window != null)
                {
                    // The control's height follows the window's height on every size change.
                    ctrlView.Height = window.ActualHeight;

                    RecoveryFinalePageViewModel viewModel = DataContext as RecoveryFinalePageViewModel;

                    if (viewModel != null)
                    {
                        // manage the grid width
                        if (window.ActualWidth - SystemParameters.VerticalScrollBarWidth > 0)
                        {
                            DiskPartGrid.Width = window.ActualWidth - (DiskPartGrid.Margin.Left + DiskPartGrid.Margin.Right + SystemParameters.VerticalScrollBarWidth);
                        }

                        // ActualWidth still holds the value from the last layout pass, not the
                        // width just assigned above.
                        viewModel.CtrlWidth = DiskPartGrid.ActualWidth;

                        // Manage the grid height. We dynamically resize because the summary page
                        // has no change after and the page control size gets set back to the original dimensions. 

                        // get the first location relative to parent window
                        Point gridLocation = PartitionHdr.TransformToAncestor(window)
                                                     .Transform(new Point(0, 0));

                        double gridInitHeight = DiskPartGrid.ActualHeight;

                        if (DiskPartGrid.Items != null)
                        {
                            int dgItemsCnt = DiskPartGrid.Items.Count;
                        }
                                                                                            
                        // A scrollable grid gets the remaining height less 156. Otherwise a grid
                        // at least as tall as the remaining height less 164 is capped to it.
                        // Example: window 800, header at Y 200, so the height is 444 or 436. If
                        // neither case holds, the height is left unchanged.
                        if (DiskPartGridScroller.ScrollableHeight > 0 && window.ActualHeight - gridLocation.Y - 156 > 0)
                        {
                            DiskPartGridScroller.Height = window.ActualHeight - gridLocation.Y - 156;
                        }
                        else if ((DiskPartGrid.ActualHeight >= window.ActualHeight - gridLocation.Y - 164) && window.ActualHeight - gridLocation.Y - 164 > 0)
                        {
                            DiskPartGridScroller.Height = window.ActualHeight - gridLocation.Y - 164;
                        }

                        // Cell widths depend on CtrlWidth, so they are recomputed after it
                        // changes.
                        viewModel.RecalculateDeviceCellWidths();  // redefine planel/header widths
                    }
                }
            }
        }

        /// <summary>
        /// This response to the expanded event for the <c>Expander</c> associated with each ancilliary drive.
        /// 
        /// Because the nested controls within the <c>Expander</c> control can be laid out several rows beneath
        /// the <c>Expander</c>'s header bar, the expanded property is insufficient to align the top of the window
        /// for viewing towards the header bar. Therefore, we invoke the bring into view operation.
        /// 
        /// </summary>
        /// 
        /// <param name="sender">The source of the expanded event. In this case, it represents the <c>Expander</c>.<br/></param>
        /// <param name="e">Describes the event arguments that were passed to the event. <br/></param>
        private void diskExpander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander exp = sender as Expander;
            if (exp != null)
            {
                // A zero-width rectangle from 55 to 110 in the expander's coordinates, so only its
                // vertical extent affects scrolling.
                Rect boundrect = new Rect(0, 55, 0, 55);
                exp.BringIntoView(boundrect);
            }
        }

    }
}
