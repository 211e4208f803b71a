using System.Windows.Threading;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard
{
    /// <summary>
    /// Shows start-up and shut-down messages on the splash window. Main runs no dispatcher loop
    /// around the splash, so each message lets the dispatcher draw it before Main goes on.
    /// </summary>
    public class MessageListener
    {
        private static readonly MessageListener _instance = new MessageListener();

        private MessageListener()
        {
        }

        public static MessageListener Instance
        {
            get { return _instance; }
        }

        public void ReceiveMessage(string message)
        {
            SplashScreen splash = SplashScreenManager.Splash;
            SplashViewModel vm = (splash != null) ? splash.DataContext as SplashViewModel : null;
            if (vm != null)
            {
                vm.Message = message;
                DoEvents();
            }
        }

        /// <summary>
        /// Runs the dispatcher until everything queued at render priority and above is done.
        /// </summary>
        internal static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate (object f)
                {
                    ((DispatcherFrame)f).Continue = false;
                    return null;
                }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
