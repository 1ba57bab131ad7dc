using Microsoft.Office.Interop.PowerPoint;

namespace Alsazo.AlroLin.PowerPoint.Services
{
    /// <summary>
    /// The running PowerPoint, as the add-in sees it.
    /// </summary>
    public interface IPowerPoint
    {
        Application Application { get; }

        /// <summary>
        /// The presentation in the active window, or null when none is open.
        /// </summary>
        Presentation ActivePresentation { get; }

        bool Is2007 { get; }
    }
}
