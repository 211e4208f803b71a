using System.Windows;
using System.Windows.Shell;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Taskbar;
using MelneRa.Tools.VersionUpdate.CommandLine;

namespace MelneRa.Tools.VersionUpdate {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {
		/// <summary>
		/// Private access is enough because the generated entry point lives inside this partial
		/// class.
		/// </summary>
		private App() {
			System.Windows.MessageBox.Show("Inside App() method!");
		}
	}
}
