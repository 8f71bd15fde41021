using System;
using System.Windows;
using JaldeMex.Diagnostics;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml.
    /// </summary>
    public partial class MainWindow
    {
        private readonly MainWindowViewModel viewModel = new MainWindowViewModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = viewModel;

            // The view model made its SelectableLogFactory the LogManager's factory; the log box
            // joins it as the logger used whenever the ArchestrA logger is not selected.
            ((SelectableLogFactory)LogManager.LogFactory).AddFactory(
                MainWindowViewModel.LoggerWindow,
                new TextBoxLogFactory(LogTextBox));
        }

        protected override void OnClosed(EventArgs e)
        {
            viewModel.OnClosed();
            viewModel.Dispose();
            base.OnClosed(e);
        }

        /// <summary>
        /// The password cannot be bound, so each change is handed over as a SecureString.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.WonderwarePassword = PasswordBox.SecurePassword;
        }
    }
}
