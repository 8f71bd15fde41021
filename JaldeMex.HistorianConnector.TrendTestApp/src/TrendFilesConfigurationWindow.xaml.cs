namespace JaldeMex.HistorianConnector.TrendTestApp
{
    /// <summary>
    /// Interaction logic for TrendFilesConfigurationWindow.xaml. The caller sets the DataContext.
    /// </summary>
    public partial class TrendFilesConfigurationWindow
    {
        public TrendFilesConfigurationWindow()
        {
            InitializeComponent();
        }
    }
}
