namespace Alsazo.AlroLin.PowerPoint.Views
{
    /// <summary>
    /// Interaction logic for StatisticsView.xaml
    /// </summary>
    public partial class StatisticsView
    {
        public StatisticsView()
        {
            InitializeComponent();
        }
    }
}
