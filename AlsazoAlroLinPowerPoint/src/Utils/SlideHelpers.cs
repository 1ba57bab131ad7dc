using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace Alsazo.AlroLin.PowerPoint.Utils
{
    public static class SlideHelpers
    {
        /// <summary>
        /// A hidden slide is left out of the slide show, and so out of the publication.
        /// </summary>
        public static bool IsHidden(this Slide slide)
        {
            return slide.SlideShowTransition.Hidden == MsoTriState.msoTrue;
        }
    }
}
