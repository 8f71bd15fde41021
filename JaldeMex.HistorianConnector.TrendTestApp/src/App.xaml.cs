using System.Windows;
using System.Windows.Media.Animation;

namespace JaldeMex.HistorianConnector.TrendTestApp 
{
    /// <summary>
    /// Interaction logic for App.xaml.
    /// </summary>
    public partial class App 
    {
    }
}
