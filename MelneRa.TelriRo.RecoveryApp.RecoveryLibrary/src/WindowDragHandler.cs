using System;
using System.Windows;
using System.Windows.Interop;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    /// <summary>
    /// Moves a borderless window with the mouse while the left button is down.
    /// </summary>
    public static class WindowDragHandler
    {
        public static void DragMove(IntPtr hwnd)
        {
            HwndSource source = HwndSource.FromHwnd(hwnd);
            Window window = (source != null) ? source.RootVisual as Window : null;
            // Window.DragMove throws unless the left button is pressed.
            if (window != null && System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                window.DragMove();
            }
        }
    }
}
