using System;
using System.Threading.Tasks;

namespace Alsazo.AlroLin.PowerPoint.Services
{
    /// <summary>
    /// Shows how far a publication got; disposing it ends the display.
    /// </summary>
    public interface IPublicationProcessProgress : IDisposable
    {
        void Show();

        /// <summary>
        /// Shows the code; the task ends when the user is done with it.
        /// </summary>
        Task Done(string code);

        /// <summary>
        /// A percentage from 0 to 100, or -1 when the amount is unknown.
        /// </summary>
        void UpdateProgress(int percentage = -1);
    }
}
