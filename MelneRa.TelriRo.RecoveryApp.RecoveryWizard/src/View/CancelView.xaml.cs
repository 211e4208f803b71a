/*
 * Shows a cancel dialog in which radio-button clicks record one of three exit choices in a field.
 * The exit handler logs that choice, closes the window and throws a UICancelButtonException
 * carrying the choice's text, so the decision leaves the dialog as an exception rather than as a
 * return value. The cancel handler only closes the window.
 */
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using System;
using System.Windows;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Interaction logic for CancelView.xaml
    /// </summary>
    public partial class CancelView : System.Windows.Window
    {
		private enum RadioButtonSelection
		{
			Restart,
			Exit,
			Reboot
		};

		/// <summary>
		/// Starts as Restart, the enum's zero value, so Exit_Click acts as Restart if no radio
		/// button has been clicked.
		/// </summary>
		private CancelView.RadioButtonSelection radioButtonSelected;

		private VLLogger logger;

		/// <summary>
		/// Keeps the logger only when one is passed, and gives the OK button keyboard focus once
		/// the XAML content exists.
		/// </summary>
		public CancelView(VLLogger Logger, MelneRa.TelriRo.RecoveryApp.RecoveryLibrary.Recovery recovery)
		{
			this.InitializeComponent();
			if (Logger != null)
			{
				this.logger = Logger;
			}
			this.OK_Button.Focus();
		}

		/// <summary>
		/// The switch maps each recorded choice to a log line and an exit option. The window is
		/// closed before the throw, so the dialog is gone by the time the exception unwinds past
		/// this handler.
		/// </summary>
		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			UICancelButtonException uICancelButtonException = null;
			switch (this.radioButtonSelected)
			{
				case CancelView.RadioButtonSelection.Reboot:
			    {
					this.logger.LogMessage("Cancel button was clicked. User selected to Reboot the machine.", LogLevel.Info);
					uICancelButtonException = new UICancelButtonException(RecoveryAppExitOptions.REBOOT_MACHINE.ToString());
					break;
				}
				case CancelView.RadioButtonSelection.Restart:
			    {
					this.logger.LogMessage("Cancel button was clicked. User selected to Restart the Recovery Application.", LogLevel.Info);
					uICancelButtonException = new UICancelButtonException(RecoveryAppExitOptions.EXIT_AND_RESTART_RECOVERY_APP.ToString());
					break;
				}
				case CancelView.RadioButtonSelection.Exit:
			    {
					this.logger.LogMessage("Cancel button was clicked. User selected to exit to the command prompt.", LogLevel.Info);
					uICancelButtonException = new UICancelButtonException(RecoveryAppExitOptions.RETURN_TO_COMMAND_PROMPT.ToString());
					break;
				}
				default:
			    {
					this.logger.LogMessage("Error: Unsupported case in Cancel button options", LogLevel.Error);
					break;
				}
			}
			base.Close();
			throw uICancelButtonException;
		}

		/// <summary>
		/// Closes without throwing, so no exit option leaves the dialog.
		/// </summary>
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
		    this.Close();
		}
        private void Window_ContentRendered(object sender, EventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
		{

		}
		private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Lets the window be moved by dragging it with the left mouse button held down.
			base.DragMove();
		}

		private void RadioButton_RestartClick(object sender, RoutedEventArgs e)
		{
			this.radioButtonSelected = CancelView.RadioButtonSelection.Restart;
		}

		private void RadioButton_ExitClick(object sender, RoutedEventArgs e)
		{
			this.radioButtonSelected = CancelView.RadioButtonSelection.Exit;
		}

		private void RadioButton_RebootClick(object sender, RoutedEventArgs e)
		{
			this.radioButtonSelected = CancelView.RadioButtonSelection.Reboot;
		}
    }
}
