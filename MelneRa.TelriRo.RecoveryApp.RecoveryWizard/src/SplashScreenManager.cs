namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard
{
    /// <summary>
    /// Holds the splash window that Main shows before and after the wizard.
    /// </summary>
    public static class SplashScreenManager
    {
        public static SplashScreen Splash { get; set; }

        public static void ShowSplash()
        {
            if (Splash != null)
            {
                Splash.Show();
                MessageListener.DoEvents();
            }
        }

        public static void HideSplash()
        {
            if (Splash != null)
            {
                Splash.Hide();
            }
        }
    }
}
