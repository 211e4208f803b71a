using System;
using System.Windows;
using System.Windows.Controls;

using MelneRa.Common.Args;

using System.ComponentModel;
using System.Windows.Markup;

using MelneRa.Logger;



namespace MelneRa.Tools.VersionUpdate
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        public MainWindowData mwd;

        public bool cancelButtonClicked;

        /// <summary>
        /// This is the exit code on the four-argument path of Main. It stays 99 until the argument
        /// constructor sets 44.
        /// </summary>
        public int returnValue = 99;

        public VLLogger logger;

        private BackgroundWorker bgw;

        public bool exitButtonClick = false;

        public Application thisApp;

        public bool displayPopUpOnExit = true;

        /// <summary>
        /// Default MainWindow constructor
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            returnValue = 99;
            MessageBox.Show("Inside MainWindow() default ctor - DON'T WANT TO BE HERE");
            mwd = new MainWindowData();
            this.DataContext = mwd;
        }
        

        /// <summary>
        /// MainWindow Constructor
        /// </summary>
        /// <param name="args"></param>
        public MainWindow( Arguments xyz )
        {
            
            InitializeComponent();
            
            // xyz is vital, as it is a reference to the main program
            // (passed in from the main program), and
            // mwd is a big part of the DataBinding layer
            mwd = new MainWindowData(xyz, this);

            this.DataContext = mwd;

            // Main builds this window before it creates its Application object, so
            // Application.Current is null here on both of its paths.
            thisApp = Application.Current;

            // Main's four-argument path returns this value as the process exit code, so 44 is what
            // the caller sees unless something changes it while the window is open.
            returnValue = 44;

        }


        /// <summary>
        /// Check For Updates EventHandler
        /// 
        /// Gets called when the "Check For Updates" button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckForUpdates_ButtonClick(object sender, RoutedEventArgs e)
        {
            if (mwd != null && mwd.compVers != null)
            {
                // make sure to reset this here.
                cancelButtonClicked = false;

                mwd.compVers.DownloadXMLFile_wpf();
            }
            else
            {
                MessageBox.Show("Error: Null reference error in algorithm.");
            }
        }

        /// <summary>
        /// Cancel EventHandler
        /// 
        /// Gets called when the "Cancel" button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_ButtonClick(object sender, RoutedEventArgs e)
        {
            this.cancelButtonClicked = true;
        }


        /// <summary>
        /// DownloadNewVersion_ButtonClick
        ///
        /// Gets called when the "Download New Version" button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadNewVersion_ButtonClick(object sender, RoutedEventArgs e)
        {
            this.cancelButtonClicked = false;

            MessageBox.Show("Download New Version button is under construction.");
        }

        /// <summary>
        /// Window Loaded Event Handler
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// This fires after the window's content is first drawn, so the version check starts with
        /// the window already on screen rather than inside the constructor.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // With a null Arguments, mwd.compVers stays null and the invalid-arguments message is
            // shown instead of a check.
            if (mwd != null && mwd.compVers != null)
            {
                // make sure to reset this here.
                cancelButtonClicked = false;

                mwd.compVers.DownloadXMLFile_wpf();
            }
            else
            {
                MessageBox.Show("Invalid arguments were passed into the TelriRo Update Program. The program is not able to run.",
                    "TelriRo Update Program" 
                    , MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }


        private void Exit_Button_Click(object sender, RoutedEventArgs e)
        {
            exitButtonClick = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }

    // MainWindowData
    //
    // Enables Data Binding for MainWindow
    public class MainWindowData : INotifyPropertyChanged
    {

        public CompareFileVersions compVers;

        /// <summary>
        /// These read-only wrappers expose the helper fields to data binding.
        /// </summary>
        public CompareFileVersions CompareSubClass
        {
            get
            {
                return compVers;
            }
        }

        public DownloadEXE download;

        public DownloadEXE DownloadSubClass
        {
            get
            {
                return download;
            }
        }

        public MainWindowData()
        {
            compVers = null;
            download = null;
        }

        /// <summary>
        /// Both helpers get the caller's arguments and this window, so they can read its public
        /// fields such as cancelButtonClicked. Null arguments leave both helpers null after showing
        /// an error.
        /// </summary>
        public MainWindowData(Arguments callerArgs, MainWindow mw)
        {
            if (callerArgs != null)
            {
                compVers = new CompareFileVersions(callerArgs, mw);
                download = new DownloadEXE(callerArgs, mw);
            }
            else
            {
                MessageBox.Show("Invalid arguments were passed into the TelriRo Update Program. The program is not able to run.",
                    "TelriRo Update"
                    , MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged( string propertyName )
        {
            // The handler is copied to a local so a handler removed on another thread between the
            // null check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;

            if( handler != null )
            {
                handler( this, new PropertyChangedEventArgs( propertyName )  );
            }
        }
    }
}
