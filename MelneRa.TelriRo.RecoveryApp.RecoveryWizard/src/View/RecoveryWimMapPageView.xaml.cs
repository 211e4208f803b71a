namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
	using RecoveryLibrary;
	using RecoveryWizard.ViewModel;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Interop;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine;
    using MelneRa.TelriRo.Common.Exceptions;
    using MelneRa.TelriRo.RecoveryApp.PlatformModel;
    using MelneRa.Logger;
    using System.Configuration;

	public partial class RecoveryWimMapPageView : UserControl
	{
		private const double SegmentExpandedPixelCount = 263;
		private const double ShowMappingPopUpPixelCount = 21;
		private const double DiskDetailsExpandedPixelCount = 147;
		private const double numPixelsAboveDiskGrid = 300;
		private const double heightOfDiskGridRow = 71;
		private const double FudgeFactor = 90;

		/// <summary>
		/// Static, so it is shared by every instance of this view. The constructor sets it to true
		/// again, so each new view gets one chance to rebuild the image store.
		/// </summary>
		private static bool bFirstLoad;
		private List<double> discDetailsExpanderList;
		private List<double> discSegmentExpanderList;
		private List<uint> diskSegmentMappedList;
		private uint[,] diskNumberMappedSegments;
		private uint[,] diskNumberSegmentDetailsExpanded;
		private uint[,] diskNumberDiskDetailsExpanded;
		private double numPixelsAvailableForDiskGrid;
		private double currentDiskGridExpandedToPixels;
		private int numRowsWithMappedSegment;
		/// <summary>
		/// Static, so the last WimGrid touched is shared across instances. Each tree item has its
		/// own WimGrid, and this is what lets a selection in one grid clear the selection in
		/// another.
		/// </summary>
		private static DataGrid prevGrid;
		private VLLogger logger;
		private bool mouseLeftButtonDown;
		public List<DependencyObject> hitResultsList;
		private ImageVolumeViewModel selectedImage;
		private List<int> list = new List<int>();
		private double windowHeight = 600;

		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteObject(IntPtr hObject);

		#region Ctor    

		public RecoveryWimMapPageView()
		{
			hitResultsList = new List<DependencyObject>();

			BindingTrace.SetTrace();

			this.InitializeComponent();

			// adornerLayer spans all five rows of ImageGrid, and the high z-index draws it above
			// every other child of that grid.
			Panel.SetZIndex(adornerLayer, 9999);


			DragDropHelper.ItemDropped += new EventHandler<DragDropEventArgs>(DragDropHelper_ItemDropped);

			bFirstLoad = true;

			logger = VLLogger.CreateLoggerInstance(this.GetType().Assembly.GetName().Name);

			discDetailsExpanderList = new List<double>();
			discSegmentExpanderList = new List<double>();
			diskSegmentMappedList = new List<uint>();
			diskNumberMappedSegments = new uint[25, 25];
			diskNumberSegmentDetailsExpanded = new uint[25, 25];
			diskNumberDiskDetailsExpanded = new uint[25, 25];
		}

		/// <summary>
		/// This re-reads the bindings for the image tree, the folder label and the disk grid from
		/// the current view model. It then hides both the has-data and no-data indicators for each
		/// grid.
		/// </summary>
		public void AllDoneViewActionExecute(bool bState)
		{
            BindingExpression expr = null;

            expr = BindingOperations.GetBindingExpression(_treeView, ItemsControl.ItemsSourceProperty);
            if (expr != null)
            {
                expr.UpdateTarget();

                RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;
                if (vm != null)
                {
                    // The tree gets the page DataContext only when it has none. _treeView_Loaded
                    // sets it without that check.
                    if (_treeView.DataContext == null)
                    {
                        _treeView.DataContext = this.DataContext;
                    }

                    vm.WimGridHasData = System.Windows.Visibility.Hidden;
                    vm.WimGriddoesntHaveData = System.Windows.Visibility.Hidden;
                }
            }
            expr = BindingOperations.GetBindingExpression(DirText, ContentControl.ContentProperty); //Label.Content
			if (expr != null)
			{
				expr.UpdateTarget();
			}

			expr = BindingOperations.GetBindingExpression(DiskPartGrid, ItemsControl.ItemsSourceProperty);
			if (expr != null)
			{
				expr.UpdateTarget();

                RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;
                if (vm != null)
                {
                    vm.DvcGriddHasData = System.Windows.Visibility.Hidden;
                    vm.DvcGriddoesntHaveData = System.Windows.Visibility.Hidden;
                }

			}

		}

		#endregion Constructors

		#region Public properties
		// no public properties
		#endregion Public properties

		#region Registered Event Handlers
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion Registered Event Handlers

		#region private methods
		private void FirePropertyChanged(string propertyName)
			{
				if (null != PropertyChanged)
					this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
            RecoveryWimMapPageViewModel vm;

            DragDropHelper.ItemDropped -= new EventHandler<DragDropEventArgs>(DragDropHelper_ItemDropped);
            DragDropHelper.ItemDropped += new EventHandler<DragDropEventArgs>(DragDropHelper_ItemDropped);

            // A grid kept from an earlier load is forgotten, so it is not unselected by the next
            // WimGrid selection.
            if (prevGrid != null)
            {
                prevGrid = null;
            }

			vm = this.DataContext as RecoveryWimMapPageViewModel;
			if (vm != null)
			{
				// Selection state from an earlier visit is reset before the data is loaded again.
				vm.SelectedWimVolume = null;
				vm.prevBorder = null;

				if (vm.AllDoneViewAction == null)
				{
					// The lambda captures this instance. Because it is assigned only when empty, a
					// later view bound to the same view model does not replace it.
					vm.AllDoneViewAction = (bool bState) => AllDoneViewActionExecute(bState);
				}

				// needed to calculate segments on screen with the deviceCell Background colours
				vm.CtrlWidth = DiskPartGrid.ActualWidth;

                // The image store is rebuilt only on the first load of this instance, and only
                // when Recovery asks for it. The flag is cleared so later loads take the
                // LoadVMData path and reuse the data already built.
                if (bFirstLoad == true && vm.Recovery.ShowGetFolderDialog == true)
                {
                    vm.Recovery.ShowGetFolderDialog = false; // reset flag for next time
                    bFirstLoad = false;

                    var nDisks = vm.Recovery.NumBootDevices;

                    // Populate the wim map page
                    PopulateViewModelData();
                }

                else
                {
                    logger.LogMessage("UI: Wim Map page is loaded. Calling LoadVMData()...");
                    // Just load existing data if the image data path has already been set
                    vm.LoadVMData();

                }

			}
            var uc = sender as RecoveryWimMapPageView;
            if (uc != null)
            {
                var diskEntries = vm.DiskDrives.Count;

                var window = Window.GetWindow(uc);

                if (window != null)
                {
                    // Worked example: a window with ActualHeight 800 gives windowHeight 710, and
                    // the disk grid row gets 710 - 300 = 410 pixels.
                    windowHeight = window.ActualHeight - FudgeFactor;
                    numPixelsAvailableForDiskGrid = windowHeight - numPixelsAboveDiskGrid;
                    GridLength gLength = new GridLength(numPixelsAvailableForDiskGrid);
                    this.diskGridHeight.Height = gLength;
                }
            }

        }

        /// <summary>
        /// This empties the image and disk collections. The next Loaded fills them again through
        /// LoadVMData or PopulateViewModelData. Exceptions are logged and not rethrown.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;

                logger.LogMessage("UI: Wim Map page is unloading. Clear image and disk data.");

                DragDropHelper.ItemDropped -= new EventHandler<DragDropEventArgs>(DragDropHelper_ItemDropped);

                if (vm != null)
                {
                    if (vm.ImageProfileVMs != null)
                    {
                        vm.ImageProfileVMs.Clear();
                    }
                    else
                    {
                        logger.LogMessage("UI: IV-1794: Wim Map page unload - ImageProfileVMs is unexpectantly set to null", LogLevel.WARNING);
                    }

                    if (vm.DiskDrives != null)
                    {
                        vm.DiskDrives.Clear();
                    }
                    else
                    {
                        logger.LogMessage("UI: IV-1794: Wim Map page unload - DiskDrives is unexpectantly set to null", LogLevel.WARNING);
                    }

                }

                logger.LogMessage("UI: IV-1794: Wim Map page unload has successfully cleared the image and disk data structures.");
            }
            catch(Exception er)
            {
                logger.LogMessage("UI: IV-1794: Wim Map page unload: Unhandled Exception caught. Message: {0}", er.Message);
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.WidthChanged && e.HeightChanged)
                {
                    logger.LogMessage("UI: User has resized the mapping page. Old width = {0}, New width = {1}, Old height = {2}, New height = {3}", e.PreviousSize.Width.ToString(), e.NewSize.Width.ToString(), e.PreviousSize.Height.ToString(), e.NewSize.Height.ToString());
                }
                else if (e.WidthChanged)
                {
                    logger.LogMessage("UI: User has resized the mapping page width. Old width = {0}, New width = {1}", e.PreviousSize.Width.ToString(), e.NewSize.Width.ToString());
                }
                else if (e.HeightChanged)
                {
                    logger.LogMessage("UI: User has resized the mapping page height. Old height = {0}, New height = {1}", e.PreviousSize.Height.ToString(), e.NewSize.Height.ToString());
                }
                else
                {
                    logger.LogMessage("UI: Unexpected result: User has resized the mapping page but width and height arguments didn't change.");
                }
            }
            catch (Exception)
            {
                logger.LogMessage("UI: Exception error caught in Size Changed function trying to log height/width changes.");
            }

            // This is kept apart from the logging try above, so a failure while logging the size
            // cannot skip the layout update.
            try
            {
                RecoveryWimMapPageView uc = sender as RecoveryWimMapPageView;
                if (uc != null)
                {
                    var window = Window.GetWindow(uc);
                    if (window != null)
                    {
                        // The view is given the window's full height. The disk grid row below gets
                        // the window height less FudgeFactor and numPixelsAboveDiskGrid.
                        uc.Height = window.ActualHeight;

                        RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;

                        if (vm != null)
                        {
                            if (vm.DiskDrives != null && vm.DiskDrives.Count > 0)
                            {
                                var diskEntries = vm.DiskDrives.Count;

                                // The grid row is resized only while the window's Height is above
                                // 410 and at least one disk is listed. Smaller windows keep the
                                // previous row height.
                                if ((uc != null) && (window != null) && (window.Height > 410))
                                {
                                    windowHeight = window.ActualHeight - FudgeFactor;

                                    double pixelsForDiskGrid = windowHeight - numPixelsAboveDiskGrid;

                                    GridLength gLength = new GridLength(pixelsForDiskGrid);

                                    logger.LogMessage("UI: Setting disk grid height to {0}", gLength.ToString());
                                    this.diskGridHeight.Height = gLength;


                                    // This goes back to zero whenever the grid row is resized.
                                    currentDiskGridExpandedToPixels = 0;
                                }
                            }

                            // If we're displaying a vertical scrollbar we'll need to remove it from the width of the DiskPartitionGrid
                            if ((window.ActualWidth - (SystemParameters.VerticalScrollBarWidth + 1.0)) > 0)
                            {
                                DiskPartGrid.Width = window.ActualWidth - SystemParameters.VerticalScrollBarWidth;
                            }

                            // needed to calculate segments on screen with the deviceCell Background colours
                            vm.CtrlWidth = DiskPartGrid.ActualWidth;

                            vm.RecalculateDeviceCellWidths();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogMessage("UI: Exception Error while resizing the disk grid was {0}", ex.Message);
            }


        }

		private void OpenLocation_Click(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Building the image store can show a message box for an invalid folder. All failures
		/// other than UnexpectedExceptionCaughtException are logged or shown, and not rethrown.
		/// </summary>
		private void PopulateViewModelData()
		{
			// Call into PlatformAPI.WinMachine

            PlatformAPI wimPetBuilder = new PlatformAPI();

            // Load the images from the image store
            RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;
            if (vm != null)
			{
				try
				{
					// The old images are cleared first, so a folder that fails to build leaves no
					// images from an earlier folder behind.
					vm.Recovery.ClearWimImages();
					vm.Recovery.Wims = wimPetBuilder.BuildImageStore(vm.Recovery.WimFileTopLevelPath);
					logger.LogMessage("UI: openLocation(): Calling LoadVMData() for wim file {0}", vm.Recovery.WimFileTopLevelPath);
					vm.LoadVMData();
				}
                catch (NoBackupImageException ex)
                {
                    MessageBox.Show("This is not a valid TelriRo Image data folder location! Pease select a valid folder.", "Invalid Folder Selection", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (UnexpectedExceptionCaughtException ex)
                {
                    string exm = "";
                    string exmInner = "";
                    string exStackTrace = "";
                    // new StackTrace() records the stack at this catch point, not the stack stored
                    // in the caught exception.
                    StackTrace exst = new StackTrace();
                    if (exst != null)
                    {
                        exStackTrace = "Stack trace : " + exst.ToString();
                    }
                    if (ex != null)
                    {
                        exm = ex.Message;
                        if (ex.InnerException != null)
                        {
                            exmInner = "InnerException : ";
                            exmInner += ex.InnerException.Message;
                        }
                    }
                    string exFullError = "UI: openLocation(): UnexpectedExceptionCaughtException occurred: " + exm + " " + exmInner + " " + exStackTrace;
                    logger.LogMessage(exFullError, LogLevel.ERROR);
                    System.Console.WriteLine(exFullError);

                    // Only this case is rethrown, wrapped with the caught exception as its inner
                    // exception. The other catches log or show a message and return normally.
                    throw new UnexpectedExceptionCaughtException("openLocation() method in UI RecoveryWimMapPageView.xaml.cs caught UnexpectedExceptionCaughtException from Platofrm code during call to BuildImageStore", ex);
                }
                catch (TelriRoException ex)
                {
                    MessageBox.Show("The selected folder does not contain the necessary TelriRo backup files to perform a recovery! Pease select another folder.", "Invalid Folder Selection", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    string exm = "";
                    string exmInner = "";
                    string exStackTrace = "";
                    StackTrace exst = new StackTrace();
                    if (exst != null)
                    {
                        exStackTrace = "Stack trace : " + exst.ToString();
                    }
                    if (ex != null)
                    {
                        exm = ex.Message;
                        if (ex.InnerException != null)
                        {
                            exmInner = "InnerException : ";
                            exmInner += ex.InnerException.Message;
                        }
                    }
                    string exFullError = "UI: openLocation(): Exception occurred: " + exm + " " + exmInner + " " + exStackTrace;
                    logger.LogMessage(exFullError, LogLevel.ERROR);
                    System.Console.WriteLine(exFullError);
                }
            }

        }

		#region Map/Unmap Handlers
		/// <summary>
		/// This is a preview handler, so it runs before the DataGrid's own click handling. It sets
		/// the selected row itself and records selectedImage, which the drop handler later assigns
		/// to a volume.
		/// </summary>
		private void WimGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            logger.LogMessage("UI: WimGrid_PreviewMouseLeftButtonDown() function entered...");
            string txt = "UI: The following image file has been selected by code or button click: ";
            mouseLeftButtonDown = true;
            DataGrid grd = sender as DataGrid;

            int currRowIndex = VisualTreeAPI.GetDataGridItemCurrentRowIndex(new VisualTreeAPI.GetDragDropPosition(e.GetPosition), grd);

            String txt2;
            // A negative index means the press did not land on an item row, so no image is
            // selected and no drag image is made.
            if (currRowIndex < 0)
            {
                txt2 = String.Format("UI: Error?: WimGrid_PreviewMouseLeftButtonDown() function - currRowIndex < 0 (={0})", currRowIndex);
                logger.LogMessage(txt2, LogLevel.ERROR);
                return;
            }

            grd.SelectedIndex = currRowIndex;

            selectedImage = grd.Items[currRowIndex] as ImageVolumeViewModel;

            if (selectedImage == null)
            {
                txt2 = String.Format("UI: Error?: WimGrid_PreviewMouseLeftButtonDown() function - selectedImage = null");
                logger.LogMessage(txt2, LogLevel.ERROR);
                return;
            }

            DependencyObject obj = (DependencyObject)e.OriginalSource;

            // The visual tree is walked up from the clicked element to its DataGridRow, and a
            // snapshot of that row becomes the drag image shown through NodeImage.
            while (obj != null && !(obj is DataGridRow))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }

            System.Drawing.Bitmap btmp = null;

            if (obj != null && obj is DataGridRow)
            {
                DataGridRow row = (DataGridRow)obj;

                var n = row.ActualWidth;
                var m = row.ActualHeight;

                btmp = (System.Drawing.Bitmap)ScreenImage.CopyUIElementToClipboard(row);
            }
            RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;
            if ((vm != null)
                && (grd.SelectedCells.Count > 0))
            {
                vm.NodeText = "";

                // Drag and drop WIM images

                IntPtr hBitmap = btmp.GetHbitmap(System.Drawing.Color.Transparent);
                try
                {
                    vm.NodeImage = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, new System.Windows.Int32Rect(0, 0, btmp.Width, btmp.Height), null);
                }
                finally
                {
                    DeleteObject(hBitmap);
                }

                // This guard covers only the log text built from the selected cell's item.
                try
                {
                    txt += "backup set name: " + ((ImageVolumeViewModel)grd.SelectedCells[0].Item).BackupSetName + "  Label: " + ((ImageVolumeViewModel)grd.SelectedCells[0].Item).Label
               + "  Drive Letter: " + ((ImageVolumeViewModel)grd.SelectedCells[0].Item).DriveLetter + "   Size: " + ((ImageVolumeViewModel)grd.SelectedCells[0].Item).Size;
                }
                catch
                {
                    logger.LogMessage("UI: WimGrid_PreviewMouseLeftButtonDown(): Exception error thrown trying to log information on wim image.", LogLevel.ERROR);
                }

            }
            if (btmp != null)
            {
                btmp.Dispose();
            }
            logger.LogMessage(txt);
        }

        /// <summary>
        /// This handler is shared by every WimGrid generated from the tree's item template.
        /// </summary>
        private void WimGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;
            ImageVolumeViewModel dgvm = ((DataGrid)sender).SelectedItem as ImageVolumeViewModel;

            if (dgvm != null)
            {
                // Set the selected wim volume, but only if the selected row was changed by the user selecting 
                // a different WIM. Don't change the WIM if the user has simply clicked on the already 
                // selected WIM.
                if(dgvm.IsSelected == true)
                {
                    vm.Recovery.logger.LogMessage("UI: WimGrid_SelectionChanged(): User selected wim from backup set {0} (label: {1}, drive letter: {2}, size: {3})", dgvm.BackupSetName, dgvm.Label, dgvm.DriveLetter, dgvm.Size);

                    if (vm != null)
                    {
                        if (vm.Recovery != null)
                        {
                            if (vm.DiskDrives != null && vm.DiskDrives.Count > 0)
                            {
                                vm.Recovery.logger.LogMessage("UI: WimGrid_SelectionChanged(): Found {0} disk drives on the recovery machine. Next check for BCDStore and BootManager...", vm.DiskDrives.Count);

                                // Check that boot disk is available before proceeding
                                if ((vm.Recovery.Machines != null) && ((vm.Recovery.Machines.BCDStore == null) || (vm.Recovery.Machines.BCDStore.BootManager == null)))
                                {
                                    // This runs only when Machines exists but BCDStore or its
                                    // BootManager is missing. A disk counts as clean when none of
                                    // its segments has a PartitionRef, so a disk with no segments
                                    // is clean too. The first clean disk ends the search.
                                    bool bCleanDiskFound = true;
                                    bool messageShown = false;
                                    int diskIndex = 0; int segIndex = 0;

                                    // Check for a clean disk
                                    vm.Recovery.logger.LogMessage("UI: WimGrid_SelectionChanged(): Found that there is no Boot Manager or BCD Store on this machine. Check for a clean disk...");

                                    foreach (DiskViewModel<uint> drive in vm.DiskDrives)
                                    {
                                        bCleanDiskFound = true;
                                        foreach (DiskSegmentViewModel<uint> segVM in drive.PartitionVMs)
                                        {
                                            if (segVM.PartitionRef != null)
                                            {
                                                bCleanDiskFound = false;
                                                break;
                                            }
                                            ++segIndex;
                                        }
                                        if (bCleanDiskFound == true)
                                        {
                                            vm.Recovery.logger.LogMessage("UI: WimGrid_SelectionChanged(): Found a clean disk at disk index {0}! A wim can be dropped here!", diskIndex);
                                            messageShown = true;
                                            break;
                                        }
                                        ++diskIndex;
                                        vm.Recovery.logger.LogMessage("UI: WimGrid_SelectionChanged(): Didnd't find a clean disk. Move to next disc at index {0}", diskIndex);
                                    }

                                    if (messageShown == true)
                                    {
                                        // The boot-manager message box is shown once for each
                                        // selection that reaches this check.
                                        vm.Recovery.logger.LogMessage("UI: WimGrid_SelectionChanged(): Found clean disk; pop up message box to user", diskIndex);
                                        MessageBox.Show("A necessary component for the recovery application was not found on the recovery machine - there is no 'boot manager'. In this case you can only map an image to an empty disk, where a boot manager will be created for you.", "No Boot Manager Found", MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                    else
                                    {
                                        vm.Recovery.logger.LogMessage("UI: WimGrid_SelectionChanged(): Did not find a clean disk; pop up message box to user and return without updating wim map", diskIndex);
                                        // With no clean disk the selection is undone and the
                                        // method returns, so SelectedWimVolume, the cell
                                        // backgrounds and prevRow keep their earlier values.
                                        MessageBox.Show("A necessary component for the recovery application was not found on the recovery machine - there is no 'boot manager'. One can be created for you but only on a clean disc. To clean a disc All existing partitions must be deleted from it. Only then can an image be mapped to the disk.", "No Boot Manager Found", MessageBoxButton.OK, MessageBoxImage.Information);
                                        e.Handled = true;
                                        dgvm.IsSelected = false;
                                        return;
                                    }
                                }
                                else
                                {
                                    string txt = "UI: WimGrid_SelectionChanged(): Not checking for a clean disk because ";
                                    if (vm.Recovery.Machines == null)
                                    {
                                        txt += "Machines = null; ";
                                    }
                                    if (vm.Recovery.Machines != null && vm.Recovery.Machines.BCDStore != null)
                                    {
                                        txt += "BCDStore = null; ";
                                    }
                                    if (vm.Recovery.Machines != null && vm.Recovery.Machines.BCDStore.BootManager != null)
                                    {
                                        txt += "BootManager = null ";
                                    }
                                    vm.Recovery.logger.LogMessage(txt);
                                }
                            }
                            else
                            {
                                vm.Recovery.logger.LogMessage("UI: WimGrid_SelectionChanged(): No disks were found on the machine!");
                            }
                        }

                        if (vm.SelectedWimVolume != dgvm)
                        {
                            vm.SelectedWimVolume = dgvm;
                        }

                        // Update the device cell background properties
                        vm.Recovery.logger.LogMessage("UI: WimGrid_SelectionChanged(): Making call to recalculate device cell background colors...");
                        vm.RecalculateDeviceCellBackgrounds(dgvm);

                        vm.prevRow = dgvm;
                    }
                }


				// This clears the selection in the WimGrid of a different tree item, so only one
				// image row is selected across all backup sets.
				if (((prevGrid != null) && (prevGrid != (DataGrid)sender)))
				{
					prevGrid.UnselectAll();
				}

                // Set the TreeView.SelectedItem to that of the item that owns this grid
                DependencyObject obj = (DependencyObject)sender;
                int iterations = 0;
                while ((obj is TreeViewItem) == false && iterations < 1000)
                {
                    obj = VisualTreeHelper.GetParent(obj);
                    ++iterations;
                }
                if (obj != null)
                {
                    TreeViewItem item = obj as TreeViewItem;
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }

            }

			// This is recorded even when no row is selected, so the next selection in another grid
			// clears this one.
			prevGrid = (DataGrid)sender;

        }

        private void WimGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement element = e.OriginalSource as UIElement;
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
                // Tab moves focus to the next element instead of being handled inside the grid.
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }

        }

        private void _treeView_Selected(object sender, RoutedEventArgs e)
        {
            TreeView tv = sender as TreeView;

            // Need to set the tag on the treeview since the _treeView.SelectedItem - below - correctly 
            // identifys the TreeViewItem but the cast to a TreeViewItem in the method below fails.
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            // The TreeViewItem that raised Selected is kept in Tag for
            // _treeView_SelectedItemChanged.
            tv.Tag = item;

        }
        private void _treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            object newValue = e.NewValue;
            object oldValue = e.OldValue;

            logger.LogMessage("UI: a new wim image has been selected either by the code, or by the user clicking on it.");


            TreeView tv = sender as TreeView;
            if (tv != null)
            {
                // Only act on the TreeViewItem stored in the tag by _treeView_Selected, and only when it is selected.
                TreeViewItem item = tv.Tag as TreeViewItem; 
                if (item != null && item.IsSelected == true)
                {
                    RecoveryWimMapPageViewModel vm = tv.DataContext as RecoveryWimMapPageViewModel;
                    if ((vm != null) && (vm.prevRow != null))
                    {
                        // The row and grid selected under the previous tree item are cleared
                        // before the first row of the new item's grid is selected.
                        vm.prevRow.IsSelected = false;
                    }

                    if (prevGrid != null)
                    {
                        prevGrid.UnselectAll();
                    }

                    // Get the WimGrid from the selected TreeViewItem and select its first row
                    DataGrid dg = MelneRa.TelriRo.RecoveryApp.RecoveryLibrary.VisualTreeAPI.FindChild<DataGrid>(item, "WimGrid");
                    if (dg != null && dg.Items != null && dg.Items.Count > 0)
                    {
                        object ob = dg.Items[0];
                        if (ob != null)
                        {
                            dg.SelectedItem = ob;
                            dg.ScrollIntoView(ob);
                        }

                        prevGrid = dg;
                    }
                }
            }
        }

        private void _treeView_Loaded(object sender, RoutedEventArgs e)
        {
            BindingExpression expr = null;

            // This is the same binding refresh as AllDoneViewActionExecute, but here the tree's
            // DataContext is always replaced by the page's.
            expr = BindingOperations.GetBindingExpression(_treeView, ItemsControl.ItemsSourceProperty);
            if (expr != null)
            {
                expr.UpdateTarget();

                RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;
                if (vm != null)
                {
                    _treeView.DataContext = this.DataContext;
                    vm.WimGridHasData = System.Windows.Visibility.Hidden;
                    vm.WimGriddoesntHaveData = System.Windows.Visibility.Hidden;
                }
            }
        }

        private void DragDropHelper_ItemDropped(object sender, DragDropEventArgs e)
        {
            DataGrid tgt = e.Uie as DataGrid;
            Point point = e.Mea.GetPosition(tgt);
            string tmpString = "UI: An image has been dragged and dropped ";

            hitResultsList.Clear();
            // The hit test is taken at the drop point inside the target grid. MyHitTestResult
            // fills hitResultsList with at most one element.
            VisualTreeHelper.HitTest(tgt, null, new HitTestResultCallback(MyHitTestResult), new PointHitTestParameters(point));

            // The result may be a segment border, in which case it's been dropped over a disk segment/volume
            // and we need to reference the WimGrid selected item, or it may be detecting a cell in the first 
            // column of the drop target grid, in which case it will detect a disk rather than a segment.
            //
            if (hitResultsList.Count > 0)
            {
                object obj = ((hitResultsList[0]) as FrameworkElement).DataContext;
                // This is an exact type match. Only a drop on a disk segment assigns the image; a
                // hit on a disk row's Border is logged and ignored.
                if (obj.GetType() == typeof(DiskSegmentViewModel<uint>))
                {
                    tmpString += "to a disk segment/partition/volume. Calling AssignImageToVolume().";
                    logger.LogMessage(tmpString);

                    RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;
                    if (vm != null)
                    {
                        SegmentBorder sb = hitResultsList[0] as SegmentBorder;

                        uint lastDskNumber;
                        string lastTxt;
                        vm.AssignImageToVolume(sb, this.selectedImage, out lastDskNumber, out lastTxt);
                    }
                }
                else
                {
                    logger.LogMessage("UI: DragDropHelper_ItemDropped(): The selected drop target is not supported in this function.");
                    return;
                }
            }
            else
            {
                logger.LogMessage("UI: DragDropHelper_ItemDropped(): Unable to determine where the wim image was dropped.");
                MessageBox.Show("Unable to determine where the wim image was dropped at the end of the drag and drop operation. Please try again.", "Image Drop Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        /// <summary>
        /// The types are compared exactly, so a SegmentBorder never matches the Border test and is
        /// caught by the second test. Hit testing visits the topmost visuals first, so Stop keeps
        /// the first matching element.
        /// </summary>
        public HitTestResultBehavior MyHitTestResult(HitTestResult result)
        {
            if (typeof(Border) == result.VisualHit.GetType())
            {

                object obj = ((result.VisualHit) as FrameworkElement).DataContext;
                if (obj.GetType() == typeof(DiskViewModel<uint>))
                {
                    hitResultsList.Add(result.VisualHit);
                    return HitTestResultBehavior.Stop;
                }
            }
            if (typeof(SegmentBorder) == result.VisualHit.GetType())
            {
                hitResultsList.Add(result.VisualHit);
                return HitTestResultBehavior.Stop;
            }
            return HitTestResultBehavior.Continue;
        }

        // When a new segment/volume is selected then the TemplateCellColour property of the previously selected cell
        // is is used to nullify, or revert, the Background property back to that of the original template colour.
        private void DiskPartGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            DataGrid grd = (DataGrid)sender;
            RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;
            logger.LogMessage("UI: The selected disk segment has changed.");

            if (vm != null && grd != null && grd.SelectedCells != null && grd.SelectedCells.Count > 0)
            {
                DataGridCellInfo cellInfo = grd.SelectedCells[0];
                // Column 0 holds the disk expander. Selecting it deselects the previously selected
                // segment and restores its colour. TemplateCellColour is then cleared so that
                // colour is restored only once.
                if (cellInfo.Column.DisplayIndex == 0)
                {
                    if (vm.prevBorder != null)
                    {
                        DiskSegmentViewModel<uint> prevDsvm = vm.prevBorder.DataContext as DiskSegmentViewModel<uint>;
                        if (prevDsvm != null)
                        {
                            prevDsvm.IsSelected = false;
                            vm.prevBorder.bIsSelected = false;
                            var br = prevDsvm.TemplateCellColour;
                            if (br == null)
                            {
                                vm.prevBorder.ClearValue(Border.BackgroundProperty);
                            }
                            else
                            {
                                vm.prevBorder.Background = br;
                            }

                            // Update the map, delete and undo button enabled state. 
                            vm.OnPropertyChanged("CanMap");
                            vm.OnPropertyChanged("CanDelete");

                            prevDsvm.TemplateCellColour = null;
                        }
                    }
                }
                else
                {
                    var cellInfo1 = grd.SelectedCells[0];
                    DiskViewModel<uint> disk = cellInfo1.Item as DiskViewModel<uint>;

                    if (disk != null)
                    {
                        DataGridRow dgrid = (DataGridRow)grd.ItemContainerGenerator.ContainerFromItem(disk);

                        DataGridCell cell = VisualTreeAPI.GetCell(grd, dgrid, e.AddedCells[0].Column.DisplayIndex);
                    }
                }

            }
        }

        private void outterBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SegmentBorder sb = sender as SegmentBorder;
            DiskSegmentViewModel<uint> dsvm = null;
            if (sb != null)
            {
                dsvm = (sender as FrameworkElement).DataContext as DiskSegmentViewModel<uint>;
                // 99 is what gets logged when the segment has no disk reference.
                uint dskNumber = 99;
                if (dsvm != null)
                {
                    if (dsvm.SegmentRef != null && dsvm.SegmentRef.Disk != null)
                    {
                        dskNumber = dsvm.SegmentRef.Disk.Number;
                    }
                    string ptn = dsvm.PartitionNumber;
                    string name = dsvm.PartitionName;
                    string driveLetter = dsvm.VolumeDriveLetter;
                    string volname = dsvm.VolumeName;
                    bool bMap = dsvm.IsMapped;
                    bool bSelect = dsvm.IsSelected;

                    string txt = "UI: User clicked on disk number '" + dskNumber + "', disk segment number '" + ptn + "', name: '" + name + "', volume drive letter: '" + driveLetter + "', volume name: '" + volname + "'";

                    logger.LogMessage(txt);
                }
                else
                {
                    logger.LogMessage("UI: outterBorder_MouseDown(): Error: dsvm object reference is null", LogLevel.ERROR);
                }

                RecoveryWimMapPageViewModel rwmp = this.DataContext as RecoveryWimMapPageViewModel;
                if (rwmp != null && dsvm != null)
                {
                    // This color is used to nullify/restore the original color of the segment back to its last valid color
                    Brush br = null;
                    if (rwmp.prevBorder != null)
                    {
                        DiskSegmentViewModel<uint> prevDsvm = rwmp.prevBorder.DataContext as DiskSegmentViewModel<uint>;
                        // The previous segment is reset only when it is a different segment.
                        // Clicking the same segment again just toggles it below.
                        if (prevDsvm != null && prevDsvm != dsvm)
                        {
                            prevDsvm.IsSelected = false;
                            rwmp.prevBorder.bIsSelected = false;
                            br = prevDsvm.TemplateCellColour;
                            if (br == null)
                            {
                                rwmp.prevBorder.ClearValue(Border.BackgroundProperty);
                            }
                            else
                            {
                                rwmp.prevBorder.Background = br;
                            }
                        }
                    }

                    // Selection is toggled from the border's bIsSelected, not from the view
                    // model's IsSelected, so a value preset on the view model is overwritten here.
                    if (sb.bIsSelected == true)
                    {
                        dsvm.IsSelected = false;
                        sb.bIsSelected = false;
                    }
                    else
                    {
                        dsvm.IsSelected = true;
                        sb.bIsSelected = true;
                    }

                    // After the toggle the border shows its segment's TemplateCellColour. With no
                    // colour set, the style's background applies again.
                    br = dsvm.TemplateCellColour;
                    if (br == null)
                    {
                        sb.ClearValue(Border.BackgroundProperty);
                    }
                    else
                    {
                        sb.Background = br;
                    }

                    // This border is remembered so the next click, or a click on the expander
                    // column, can restore it.
                    rwmp.prevBorder = sb;

                    // e is null when the keyboard handler calls this method.
                    if (e != null)
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        private void Map_Click(object sender, RoutedEventArgs e)
        {
            RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;

            uint nNumberOfPartsMapped = 99;
            string mapSegmentText = "";

            if (vm != null)
            {
                logger.LogMessage("UI: User clicked the Map button. Calling DoMap()...");
                // The out values are not used here. This call only starts the mapping in the view
                // model.
                vm.DoMap(out nNumberOfPartsMapped, out mapSegmentText);
            }
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;
            if (vm != null)
            {
                vm.DoUndo();
            }
        }

        private void DeletePartition_Click(object sender, RoutedEventArgs e)
        {
            RecoveryWimMapPageViewModel vm = this.DataContext as RecoveryWimMapPageViewModel;

            uint nNumberOfPartsDeleted = 99;
            string deleteSegmentText = "";
            double tmpWindowHeight = vm.recoveryWindowHeight;

            if (vm != null)
            {
                logger.LogMessage("UI: User clicked the Delete Partition button. Calling DeletePartition()...");
                // A return value of 0 is logged as success. Any other value is logged as an error
                // or a cancel.
                if (vm.DeletePartition(out nNumberOfPartsDeleted, out deleteSegmentText, out tmpWindowHeight) == 0)
                {
                    logger.LogMessage("UI: Delete Partition returned SUCCESS");
                }
                else
                {
                    logger.LogMessage("UI: Delete Partition returned ERROR or CANCEL");
                }
            }
        }

        #endregion Map/Unmap Handlers

        #region MappingGrid Handlers + helpers

        private void ShowMappingDetails_Button_Click(object sender, RoutedEventArgs e)
        {
            // Cast the sender to a Button first
            Button myButton = sender as Button;

            if(myButton != null)
            {
                // Now navigate up through the visual tree until we get the border
                DependencyObject myDepObj = VisualTreeHelper.GetParent(myButton);
                // The walk goes up to the nearest ancestor whose type is exactly SegmentBorder. It
                // stops at null when there is none, and then nothing changes.
                while(myDepObj != null && myDepObj.GetType() != typeof(SegmentBorder))
                {
                    myDepObj = VisualTreeHelper.GetParent(myDepObj);
                }

                
                if(myDepObj != null && myDepObj.GetType() == typeof(SegmentBorder))
                {
                    // Cast the data context of the border to a segment VM
                    DiskSegmentViewModel<uint> segVM = (DiskSegmentViewModel<uint>)((SegmentBorder)(myDepObj as SegmentBorder)).DataContext;

                    if (segVM != null)
                    {
                        // The Show and Hide buttons share this handler, and each click flips
                        // PanelContracted. The segment border's adorner is shown while
                        // PanelContracted is true.
                        segVM.PanelContracted = !segVM.PanelContracted;
                        Adorners.SetIsVisible((SegmentBorder)(myDepObj as SegmentBorder), segVM.PanelContracted);
                    }
                }
            }
        }

        private void outterBorder_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In WPF Key.Return and Key.Enter are the same value.
            if (e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.Enter)
            {
                if (sender != null)
                {
                    // Cast the data context of the SegmentBorder into the Disk Segment View Model
                    DiskSegmentViewModel<uint> cell = (DiskSegmentViewModel<uint>)(sender as SegmentBorder).DataContext;
                    if (cell != null)
                    {
                        cell.IsSelected = true;
                        // The mouse handler is reused with a null event so keyboard and mouse
                        // selection behave the same. The IsSelected set just above is then
                        // replaced by that handler's toggle.
                        outterBorder_MouseDown(sender, null);
                    }
                }
            }
        }

        private void DirText_KeyDown(object sender, KeyEventArgs e)
        {
        }

        // GetRowColumn determines where in a datagrid the given position lies.
        public static void GetRowColumn(DataGrid grd, Point position, out int row, out int column)
        {
            // The column is the count of columns whose left edge is at or before X, minus one. For
            // widths 100 and 200, X = 150 gives column 1, and any X below 0 gives -1. A point past
            // the last column still reports the last column.
            column = -1;
            double num = 0;
            foreach (DataGridColumn dataGridColumn in grd.Columns)
            {
                if (position.X < num)
                {
                    break;
                }
                column++;
                num += dataGridColumn.ActualWidth;
            }
            // Rows are measured the same way, adding each row's ActualHeight in order.
            row = -1;
            num = 0;
            foreach (DataGridRow dataGridRow in grd.Items)
            {
                if (position.Y < num)
                {
                    break;
                }
                row++;
                num += dataGridRow.ActualHeight;
            }
        }

        #endregion MappingGrid Handlers + helpers


        #region Disk ExpanderHandlers


        private void diskSegmentExpander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander exp = sender as Expander;
            if (exp != null)
            {
                Rect rect = new Rect(0, 55, 0, 55);
                // This asks the enclosing ScrollViewer to scroll until the given rectangle of the
                // expander is in view.
                exp.BringIntoView(rect);
                var height = exp.Height;
            }


        }
        private void diskSegmentExpander_Collapsed(object sender, RoutedEventArgs e)
        {
        }
        private void diskDetailsExpander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander exp = sender as Expander;
            if (exp != null)
            {
                Rect rect = new Rect(0, 55, 0, 55);
                exp.BringIntoView(rect);
            }
        }
        private void diskDetailsExpander_Collapsed(object sender, RoutedEventArgs e)
        {
        }


        #endregion Disk ExpanderHandlers

        #region Various ScrollHandlers
        private void DiskPartGridScroller_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event scrolls a fixed 30 pixels whatever the size of Delta. A Delta of
            // zero scrolls down.
            if (e.Delta > 0)
            {
                {
                    this.DiskPartGridScroller.ScrollToVerticalOffset(this.DiskPartGridScroller.VerticalOffset - 30);
                }
            }
            else
            {
                {
                    this.DiskPartGridScroller.ScrollToVerticalOffset(this.DiskPartGridScroller.VerticalOffset + 30);
                }
            }
        }

        private void DiskPartGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        #region additionalMouseEventHandlers

        private void WholePageScroller_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseLeftButtonDown = true;
        }
        private void WholePageScroller_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mouseLeftButtonDown = false;
        }

        private void WholePageGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseLeftButtonDown = true;
        }

        private void ImageGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseLeftButtonDown = true;
        }

        private void WIMImageGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseLeftButtonDown = true;
        }

        private void _treeView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseLeftButtonDown = true;
        }

        #endregion additionalMouseEventHandlers


        #endregion Various ScrollHandlers
        #endregion private methods
    }
}
