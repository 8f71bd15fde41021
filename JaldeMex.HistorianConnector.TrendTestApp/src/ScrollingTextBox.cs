/*
 * TextBox that, when AutoScrollToEnd is set, scrolls to the end after each text change once the
 * base handler has run.
 */
using System.Windows.Controls;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    public class ScrollingTextBox : TextBox
    {
        public bool AutoScrollToEnd { get; set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            if (this.AutoScrollToEnd)
            {
                this.ScrollToEnd();
            }
        }
    }
}
