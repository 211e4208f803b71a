using System.Windows;
using System.Windows.Controls;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Controls
{
    /// <summary>
    /// A TextBlock that wraps by default, so in a list view cell its text wraps at the width of
    /// the column instead of being cut off.
    /// </summary>
    public class WrappingTextBlock : TextBlock
    {
        static WrappingTextBlock()
        {
            TextWrappingProperty.OverrideMetadata(typeof(WrappingTextBlock), new FrameworkPropertyMetadata(TextWrapping.Wrap));
        }
    }
}
