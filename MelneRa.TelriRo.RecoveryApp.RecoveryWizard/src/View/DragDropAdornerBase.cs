using System.Windows.Controls;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Base of the controls DragDropHelper shows under the mouse while an item is dragged. The
    /// helper places the control on its adorner canvas and tells it whether the mouse is over a
    /// drop target.
    /// </summary>
    public class DragDropAdornerBase : UserControl
    {
        public DragDropAdornerBase()
        {
            // The adorner only follows the mouse; hit tests pass through it to the drop target.
            IsHitTestVisible = false;
        }

        /// <summary>
        /// Called when the mouse moves onto or off a drop target. The base shows no difference.
        /// </summary>
        public virtual void StateChangedHandler(DropState state)
        {
        }
    }
}
