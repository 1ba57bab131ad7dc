/*
 * Code-behind that loads the XAML and sets a supplied view model as PresenterControl's data
 * context.
 */
using Alsazo.AlroLin.PowerPoint.ViewModels;

namespace Alsazo.AlroLin.PowerPoint.Views
{
	public partial class PresentationView
	{
		public PresentationView()
		{
			InitializeComponent();
		}

		public PresentationView(PresentationViewModel viewModel):this()
		{
			PresenterControl.DataContext = viewModel;
		}
	}
}
