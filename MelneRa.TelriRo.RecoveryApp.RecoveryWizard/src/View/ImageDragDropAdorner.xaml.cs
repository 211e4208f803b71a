using System.Windows.Controls;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    public partial class ImageDragDropAdorner : DragDropAdornerBase
    {
        public ImageDragDropAdorner()
        {
            // InitializeComponent builds the adornerImage element declared in the XAML markup.
            InitializeComponent();
        }
    }
}
