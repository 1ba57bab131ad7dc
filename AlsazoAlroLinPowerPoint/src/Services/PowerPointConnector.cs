using System;
using Microsoft.Office.Interop.PowerPoint;

namespace Alsazo.AlroLin.PowerPoint.Services
{
    /// <summary>
    /// IPowerPoint over the application that PowerPoint hands to the add-in.
    /// </summary>
    public class PowerPointConnector : IPowerPoint
    {
        public PowerPointConnector(Application application)
        {
            Application = application;
        }

        public Application Application { get; private set; }

        public Presentation ActivePresentation
        {
            get
            {
                // PowerPoint has no active presentation while no deck is open.
                return Application.Presentations.Count == 0 ? null : Application.ActivePresentation;
            }
        }

        public bool Is2007
        {
            get { return Application.Version.StartsWith("12.", StringComparison.Ordinal); }
        }
    }
}
