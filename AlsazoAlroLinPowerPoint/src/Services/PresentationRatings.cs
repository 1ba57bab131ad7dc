/*
 * Resolves a statistics view model from the add-in's Ninject container, initializes it with the
 * publication id, and opens a statistics window bound to it.
 */
using Ninject;
using Alsazo.AlroLin.PowerPoint.ViewModels;
using Alsazo.AlroLin.PowerPoint.Views;

namespace Alsazo.AlroLin.PowerPoint.Services
{
    public class PresentationRatings : IPresentationRatings
    {
        public void Show(string publicationId)
        {
            var viewModel = ThisAddIn.Services.Get<PresentationStatisticsViewModel>();
            viewModel.Init(publicationId);

            var ratingsView = new StatisticsView {DataContext = viewModel};
            ratingsView.Show();
        }
    }
}
