/*
 * Code-behind for the welcome page, which shows a status flag for each check the view model runs.
 * When the grid loads, it resets AllDone on WelcomePageViewModel, points the view model's callback
 * delegates at this view's methods, and executes IncrementAsBackgroundProcess. The view model then
 * calls those callbacks, which mostly swap an Image's source to a red, green or yellow flag, using
 * Dispatcher.Invoke to make the change on the UI thread. The final AllDoneAction sets AllDone and
 * asks WPF to re-evaluate command CanExecute. A separate Loaded handler on the control calls
 * VMLoaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Interaction logic for WelcomePageView.xaml
    /// </summary>
    public partial class WelcomePageView : UserControl
    {
        #region Constants

        /// <summary>
        /// Pack URIs resolve against resources compiled into the application assembly, and each
        /// callback builds a new BitmapImage from them.
        /// </summary>
        private const string RedFlagImageUriString = "pack://application:,,,/Resources/Images/red-flag.png";
        private const string GreenFlagImageUriString = "pack://application:,,,/Resources/Images/green-flag.png";
        private const string YellowFlagImageUriString = "pack://application:,,,/Resources/Images/yellow-flag.png";
        private string displayUpdateErrorMessageString = "";

        #endregion Constants

        #region ctor

        public WelcomePageView()
        {
            this.InitializeComponent();
        }

        #endregion ctor

        #region RecoveryWizardViewModel event handlers
        /// <summary>
        /// Handles the method to call when the AllDoneUpdateAction event is raised
        /// </summary>
        /// <param name="flagColor"></param>
        public void AllDoneUpdateActionExecute(string flagColor)
        {
            // The comparison is exact and case-sensitive, so "red" selects red but "Red", null or
            // any other unknown value falls through to yellow.
            if (flagColor == "red")
            {
                // Invoke blocks the calling thread until the UI thread has set the image; when
                // called on the UI thread it runs the delegate directly.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                       new Action(() => { this.updateImage.Source = new BitmapImage(new Uri(RedFlagImageUriString)); }));
            }
            else if (flagColor == "green")
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                       new Action(() => { this.updateImage.Source = new BitmapImage(new Uri(GreenFlagImageUriString)); }));
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                       new Action(() => { this.updateImage.Source = new BitmapImage(new Uri(YellowFlagImageUriString)); }));
            }
        }

        /// <summary>
        /// Handles the method to call when the AllDoneNetworkAction event is raised
        /// </summary>
        /// <param name="bState"></param>
        public void AllDoneNetworkActionExecute(bool bState)
        {
            if (bState)
            {
                // CheckAccess is true on the dispatcher's own thread, where the image can be set
                // directly without queuing.
                if (this.Dispatcher.CheckAccess())
                    this.networkImage.Source = new BitmapImage(new Uri(GreenFlagImageUriString));
                else
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => { this.networkImage.Source = new BitmapImage(new Uri(GreenFlagImageUriString)); }));
            }
            else
            {
                if (this.Dispatcher.CheckAccess())
                    this.networkImage.Source = new BitmapImage(new Uri(RedFlagImageUriString));
                else
                    this.Dispatcher.Invoke(new Action(() => { this.networkImage.Source = new BitmapImage(new Uri(RedFlagImageUriString)); }));
            }
        }

        /// <summary>
        /// Handles the method to call when the AllDoneDiskAction event is raised
        /// </summary>
        /// <param name="bState"></param>
        public void AllDoneDiskActionExecute(bool bState)
        {
            if (bState)
            {
                // The disk flag is green on success and red on failure; there is no yellow state
                // here.
                this.Dispatcher.Invoke(new Action(() => { this.diskImage.Source = new BitmapImage(new Uri(GreenFlagImageUriString)); }));
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => { this.diskImage.Source = new BitmapImage(new Uri(RedFlagImageUriString)); }));
            }
        }

        /// <summary>
        /// Handles the method to call when the AllDoneLogAction event is raised
        /// </summary>
        /// <param name="bState"></param>
        public void AllDoneLogActionExecute(bool bState)
        {
            if (bState)
            {
                this.Dispatcher.Invoke(new Action(() => { this.logImage.Source = new BitmapImage(new Uri(GreenFlagImageUriString)); }));
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => { this.logImage.Source = new BitmapImage(new Uri(RedFlagImageUriString)); }));
            }
        }

        /// <summary>
        /// Handles the method to call when the AllDoneImageStoreAction event is raised
        /// </summary>
        /// <param name="bState"></param>
        public void AllDoneImageStoreActionExecute(bool bState)
        {
            if (bState)
            {
                this.Dispatcher.Invoke(new Action(() => { }));
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => { }));
            }
        }
        /// <summary>
        /// Handles the method to call when the AllDoneRetDiskImageAction event is raised
        /// </summary>
        /// <param name="bState"></param>
        public void AllDoneRetDiskImageActionExecute(bool bState)
        {
            // The whole body runs on the UI thread because it reads DataContext and may show a
            // MessageBox. The caller stays blocked until the user dismisses that box.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    var vm = this.DataContext as WelcomePageViewModel;
                    if (vm != null)
                    {
                        if (bState)
                        {
                            // The image goes into the view model's NodeImage property rather than
                            // into a named element, so it reaches the page through a binding.
                            vm.NodeImage = new BitmapImage(new Uri(GreenFlagImageUriString));
                        }
                        else
                        {
                            vm.NodeImage = new BitmapImage(new Uri(RedFlagImageUriString));
                            // Failure both turns the flag red and shows a modal error whose header
                            // and text come from the string resources.
                            MessageBox.Show(MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Resources.Strings.ERROR_BCDEdit_Message, MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Resources.Strings.ERROR_BCDEdit_Header,
                                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }));         
        }

        /// <summary>
        /// Handles the method to call when the AllDoneDriverStoreAction event is raised
        /// </summary>
        /// <param name="bState"></param>
        public void AllDoneDriverStoreActionExecute(bool bState)
        {
            if (bState)
            {
                // The driver-store flag follows the same pattern: green when bState is true, red
                // otherwise.
                this.Dispatcher.Invoke(new Action(() => { this.RetDriverImage.Source = new BitmapImage(new Uri(GreenFlagImageUriString)); }));
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => { this.RetDriverImage.Source = new BitmapImage(new Uri(RedFlagImageUriString)); }));
            }
        }

        /// <summary>
        /// Handles the method to call when the AllDoneAction event is raised
        /// </summary>
        public void AllDoneAction()
        {
            //enable the Next button as all input has been provided.
            var _vm = this.DataContext as WelcomePageViewModel;
            // This method does not go through the Dispatcher, so the AllDone write happens on
            // whatever thread raises the callback.
            if (null != _vm)
            {
                // AllDone is written only when it is still false, which avoids setting the same
                // value twice.
                if (!_vm.AllDone)
                {
                    _vm.AllDone = true;
                }
            }
            // InvalidateRequerySuggested makes WPF raise RequerySuggested, so commands bound on
            // the page call CanExecute again and can pick up the new AllDone value.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion RecoveryWizardViewModel event handlers

        #region event handlers

        /// <summary>
        /// This handles the Loaded event on the Grid, it subscribes the AllDone actions 
        /// on the WelcomePageViewModel object to the subscriber methods defined above, and
        /// starts the background process.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            WelcomePageViewModel _vm = this.DataContext as WelcomePageViewModel;

            if (null != _vm)
            {
                // AllDone is cleared before the run starts, so anything that depends on it stays
                // off until the background work reports completion.
                _vm.AllDone = false;
                // These delegates are assigned, not added. A repeated Loaded event therefore
                // replaces the previous callbacks instead of stacking them, but it also runs the
                // background command again.
                _vm.AllDoneUpdateAction = (flagColor) => { this.AllDoneUpdateActionExecute(flagColor); };
                _vm.AllDoneNetworkAction = (bState) => { this.AllDoneNetworkActionExecute(bState); };
                _vm.AllDoneDiskAction = (bState) => { this.AllDoneDiskActionExecute(bState); };
                _vm.AllDoneLogAction = (bState) => { this.AllDoneLogActionExecute(bState); };
                _vm.AllDoneRetDiskImageAction = (bState) => { this.AllDoneRetDiskImageActionExecute(bState); };
                _vm.AllDoneDriverStoreAction = (bState) => { this.AllDoneDriverStoreActionExecute(bState); };
                _vm.AllDoneImageStoreAction = (bState) => { this.AllDoneImageStoreActionExecute(bState); };
                _vm.AllDoneAction = () => { this.AllDoneAction(); };

                //start the process
                _vm.IncrementAsBackgroundProcess.Execute(null);
            }

        }

        #endregion event handlers

        private void WelcomeControl_Loaded(object sender, RoutedEventArgs e)
        {
            WelcomePageViewModel vm = this.DataContext as WelcomePageViewModel;
            // This calls VMLoaded each time the control's Loaded event fires, independently of the
            // callback wiring done in Grid_Loaded.
            vm.VMLoaded();
        }

        /// <summary>
        /// WPF raises TargetUpdated only for bindings that set NotifyOnTargetUpdated, here when a
        /// new value is pushed into the image.
        /// </summary>
        private void RetDiskImage_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            WelcomePageViewModel _vm = this.DataContext as WelcomePageViewModel;
            Image _img = sender as Image;
            if (null != _vm && null != _img)
            {
                BitmapImage _bitImg = _img.Source as BitmapImage;
            }

        }

    }
}
