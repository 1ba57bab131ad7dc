namespace Alsazo.AlroLin.PowerPoint.Services
{
    /// <summary>
    /// Shows the audience's ratings of a publication.
    /// </summary>
    public interface IPresentationRatings
    {
        void Show(string publicationId);
    }
}
