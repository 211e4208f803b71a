using System.Windows;
using System.Windows.Shell;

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
