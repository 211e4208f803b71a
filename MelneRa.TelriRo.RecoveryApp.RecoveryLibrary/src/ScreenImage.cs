using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    /// <summary>
    /// Snapshot of an element as it is drawn on the screen (used as the drag image of a row).
    /// </summary>
    public static class ScreenImage
    {
        /// <summary>
        /// Renders the element, puts the picture on the clipboard and returns it as a
        /// System.Drawing.Bitmap.
        /// </summary>
        public static object CopyUIElementToClipboard(FrameworkElement element)
        {
            int width = (int)System.Math.Ceiling(element.ActualWidth);
            int height = (int)System.Math.Ceiling(element.ActualHeight);
            RenderTargetBitmap rtb = new RenderTargetBitmap(System.Math.Max(width, 1), System.Math.Max(height, 1), 96, 96, PixelFormats.Pbgra32);
            rtb.Render(element);
            Clipboard.SetImage(rtb);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));
            MemoryStream stream = new MemoryStream();
            encoder.Save(stream);
            // The stream stays open: System.Drawing.Bitmap reads from it for its whole life.
            return new System.Drawing.Bitmap(stream);
        }
    }
}
