using System;
using System.Threading.Tasks;

namespace Alsazo.AlroLin.PowerPoint.Utils
{
    /// <summary>
    /// Keeps failed slide uploads until they can be reported.
    /// </summary>
    public interface ILogger
    {
        void LogSlideUploadError(Exception ex, string publicationCode, string slideId, int slideIndex);
        Task SaveLog();
    }
}
