/*
 * Code-behind for the wizard's main control. It reads the RecoveryWizardViewModel from DataContext
 * and opens modal About, log, cancel and repair dialogs, handing them the view model's Logger and,
 * where needed, its Recovery object. On load it copies brushes from the control's resources into
 * Recovery, one for each of the plain, red, green and yellow states in their normal, selected,
 * mapped and selected-mapped variants. A confirmation popup either clears the view model's popup
 * flag and closes, or closes and calls CancelWizard. The radio buttons record the user's choice in
 * a private field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Interaction logic for RecoveryWizardView.xaml
    /// </summary>
    public partial class RecoveryWizardView : UserControl
    {
        /// <summary>
        /// Holds the most recent radio choice. It starts as Debug, the enum's zero value, until a
        /// radio button is clicked.
        /// </summary>
        private RadioButtonSelection radioButtonSelected;

        public RecoveryWizardView()
        {
            this.InitializeComponent();
        }

        private void HyperlinkAbout_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null when DataContext is not this view model, and in that case
            // the click does nothing.
            RecoveryWizardViewModel vm = this.DataContext as RecoveryWizardViewModel;
            if (null != vm)
            {
                vm.Logger.LogMessage("UI: 'View About' button clicked on UI", MelneRa.Logger.LogLevel.Info);
                AboutView form = new AboutView(vm.Logger, vm.Recovery);
                // ShowDialog blocks this handler until the About window closes.
                form.ShowDialog();
            }
        }

        private void HyperlinkLog_Click(object sender, RoutedEventArgs e)
        {
            RecoveryWizardViewModel vm = this.DataContext as RecoveryWizardViewModel;
            if (null != vm)
            {
                // The log window receives only the Logger, not the Recovery object.
                LoggerView form = new LoggerView(vm.Logger);
                form.ShowDialog();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            RecoveryWizardViewModel vm = this.DataContext as RecoveryWizardViewModel;
            if (null != vm)
            {
                // This button opens the CancelView window; the in-page popup is handled by the
                // Popup handlers further down.
                CancelView form = new CancelView(vm.Logger, vm.Recovery);
                form.ShowDialog();
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RecoveryWizardViewModel vm = this.DataContext as RecoveryWizardViewModel;

            if (null != vm)
            {
                // The plain, unselected state gets no brush, so nothing is painted behind items in
                // that state.
                vm.Recovery.Plainbckgrnd = null;
                // FindResource searches this control's resources and then its ancestors and the
                // application resources, and it throws if a key is not found. Each of these keys
                // must therefore exist when Loaded fires.
                vm.Recovery.Redbckgrnd = (System.Windows.Media.Brush)FindResource("Redbckgrnd");
                vm.Recovery.Greenbckgrnd = (System.Windows.Media.Brush)FindResource("Greenbckgrnd");
                vm.Recovery.Yellowbckgrnd = (System.Windows.Media.Brush)FindResource("Yellowbckgrnd");
                // Resource keys do not follow the property names one-to-one: the plain variants
                // drop the colour, so PlainSelectedbckgrnd reads "Selectedbckgrnd" and
                // RedSelectedbckgrnd reads "SelectedRedbckgrnd".
                vm.Recovery.PlainSelectedbckgrnd = (System.Windows.Media.Brush)FindResource("Selectedbckgrnd");
                vm.Recovery.RedSelectedbckgrnd = (System.Windows.Media.Brush)FindResource("SelectedRedbckgrnd");
                vm.Recovery.GreenSelectedbckgrnd = (System.Windows.Media.Brush)FindResource("SelectedGreenbckgrnd");
                vm.Recovery.YellowSelectedbckgrnd = (System.Windows.Media.Brush)FindResource("SelectedYellowbckgrnd");
                vm.Recovery.PlainMappedbckgrnd = (System.Windows.Media.Brush)FindResource("Mappedbckgrnd");
                vm.Recovery.RedMappedbckgrnd = (System.Windows.Media.Brush)FindResource("MappedRedbckgrnd");
                vm.Recovery.GreenMappedbckgrnd = (System.Windows.Media.Brush)FindResource("MappedGreenbckgrnd");
                vm.Recovery.YellowMappedbckgrnd = (System.Windows.Media.Brush)FindResource("MappedYellowbckgrnd");
                // The mapped keys put "Mapped" first, so PlainSelectedMappedbckgrnd reads
                // "MappedSelectedbckgrnd" and the coloured variants insert their colour after
                // "MappedSelected".
                vm.Recovery.PlainSelectedMappedbckgrnd = (System.Windows.Media.Brush)FindResource("MappedSelectedbckgrnd");
                vm.Recovery.RedSelectedMappedbckgrnd = (System.Windows.Media.Brush)FindResource("MappedSelectedRedbckgrnd");
                vm.Recovery.GreenSelectedMappedbckgrnd = (System.Windows.Media.Brush)FindResource("MappedSelectedGreenbckgrnd");
                vm.Recovery.YellowSelectedMappedbckgrnd = (System.Windows.Media.Brush)FindResource("MappedSelectedYellowbckgrnd");
            }
        }


        //This handles the click events on the radio buttons
        private void RadioButton_RebootClick(object sender, RoutedEventArgs e)
        {
            // Each radio handler overwrites the earlier choice, so only the last click is kept.
            radioButtonSelected = RadioButtonSelection.Reboot;
        }

        private void RadioButton_ExitClick(object sender, RoutedEventArgs e)
        {
            radioButtonSelected = RadioButtonSelection.Exit;
        }

        private void RadioButton_RestartClick(object sender, RoutedEventArgs e)
        {
            radioButtonSelected = RadioButtonSelection.Restart;
        }
        //This handles the mouse down event for the main window
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        //This handles the mouse move over the popup
        private void MyPopup_MouseMove(object sender, MouseEventArgs e)
        {
        }

        //This handles the mouse down on the frame of the popup
        private void MyPopup_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        //This handles the mouse down from inside the popup window border
        private void insidePopoupWindowBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        //This handles the Popup window cancel button, just set the popup window's IsOpen to false to close it
        private void PopupCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // The view model's cancel-popup flag is cleared first, and then the popup is closed
            // directly through its IsOpen property.
            RecoveryWizardViewModel _vm = this.DataContext as RecoveryWizardViewModel;
            _vm.ClearCancelPopupIsOpen();
            MyPopup.IsOpen = false;
        }

        //This handles the Popup OK button (i.e. "yes, close the app)
        private void PopupExitAppButtonClick(object sender, RoutedEventArgs e)
        {
            RecoveryWizardViewModel vm = this.DataContext as RecoveryWizardViewModel;
            // The popup is closed before CancelWizard runs, so it does not stay open while the
            // wizard cancels.
            MyPopup.IsOpen = false;

            vm.CancelWizard();
        }

        private void RepairButton_Click(object sender, RoutedEventArgs e)
        {
            RecoveryWizardViewModel vm = this.DataContext as RecoveryWizardViewModel;
            if (null != vm)
            {
                // The repair window gets only the Logger.
                RepairView form = new RepairView(vm.Logger);
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Debug has the value 0, which is the default for radioButtonSelected; Restart, Exit and
        /// Reboot are only set by their radio handlers.
        /// </summary>
        private enum RadioButtonSelection
        {
            Debug = 0,
            Restart = 1,
            Exit = 2,
            Reboot = 3,
        }
    }
}
