using System.Threading.Tasks;

namespace Alsazo.AlroLin.PowerPoint.Services
{
    /// <summary>
    /// Shares the active presentation with an audience.
    /// </summary>
    public interface IPublicationProcess
    {
        Task PublishCurrentPresentation();
    }
}
