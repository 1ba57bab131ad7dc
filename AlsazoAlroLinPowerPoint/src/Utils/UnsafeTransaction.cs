using Microsoft.Office.Interop.PowerPoint;

namespace Alsazo.AlroLin.PowerPoint.Utils
{
    /// <summary>
    /// Marks a set of changes made to a presentation; nothing rolls them back, hence unsafe.
    /// </summary>
    public class UnsafeTransaction
    {
        public UnsafeTransaction(Presentation presentation)
        {
            Presentation = presentation;
        }

        public Presentation Presentation { get; private set; }
    }
}
