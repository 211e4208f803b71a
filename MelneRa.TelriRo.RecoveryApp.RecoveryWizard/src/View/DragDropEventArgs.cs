using System;
using System.Windows;
using System.Windows.Input;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Carries dragged content together with Uie and Mea; the parameterless constructor leaves all
    /// three null.
    /// </summary>
    public class DragDropEventArgs : EventArgs
    {
        public object Content;
        public UIElement Uie;
        public MouseEventArgs Mea;

        public DragDropEventArgs()
        {
        }

        public DragDropEventArgs(object content, UIElement uie, MouseEventArgs mea)
        {
            Content = content;
            Uie = uie;
            Mea = mea;
        }
    }
}
