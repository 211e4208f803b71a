using System.Windows;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Runtime.CompilerServices;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    public class SegmentBorder : Border
    {
        public bool bIsSelected { get; set; }
        public bool IsMapped { get; set; }
        /// <summary>
        /// With ClipToBounds off, no layout clip is returned, so content can draw beyond the
        /// border's layout slot.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (!ClipToBounds)
            {
                return null;
            }
            else
            {
                return base.GetLayoutClip(layoutSlotSize);
            }
        }
    }

}
