using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alsazo.AlroLin.PowerPoint.Utils;
using Alsazo.AlroLin.Presenter.Model;
using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

namespace Alsazo.AlroLin.PowerPoint.Services
{
    public class PublicationCreator : IPublicationCreator
    {
        /// <summary>
        /// How long the audience can find a publication by its code.
        /// </summary>
        private static readonly TimeSpan Validity = TimeSpan.FromDays(30);

        private const int ExportWidth = 1280;

        /// <summary>
        /// One empty slide for each visible slide and for each info slide that decorating the deck
        /// adds later; the slides are paired with the exported files by index.
        /// </summary>
        public Publication CreatePublicationWithEmptySlides(Presentation presentation)
        {
            int slideCount = presentation.Slides.OfType<Slide>().Count(s => !s.IsHidden()) + PresentationDecorator.InfoSlideCount;
            var publishedAt = DateTime.Now;

            return new Publication
            {
                Presentation = new Alsazo.AlroLin.Presenter.Model.Presentation
                {
                    Title = Path.GetFileNameWithoutExtension(presentation.Name),
                    Slides = Enumerable.Range(0, slideCount).Select(i => new Alsazo.AlroLin.Presenter.Model.Slide()).ToArray(),
                },
                PublishedAt = publishedAt,
                ValidUntil = publishedAt + Validity,
            };
        }

        public Task<string> ExportSlideContent(Slide slide, int index)
        {
            var pageSetup = ((Presentation)slide.Parent).PageSetup;
            int height = (int)Math.Round(ExportWidth * pageSetup.SlideHeight / pageSetup.SlideWidth);
            string file = Path.Combine(Path.GetTempPath(), $"AlroLin_{Guid.NewGuid():N}_{index}.png");

            slide.Export(file, "PNG", ExportWidth, height);

            return Task.FromResult(file);
        }

        public Task AddSlideContent(string slideFile, Alsazo.AlroLin.Presenter.Model.Slide slide)
        {
            slide.Bytes = File.ReadAllBytes(slideFile);
            return Task.FromResult(0);
        }
    }
}
