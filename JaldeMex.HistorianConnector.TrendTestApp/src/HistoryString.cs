using System;
using GalaSoft.MvvmLight;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    /// <summary>
    /// Historical string.
    /// </summary>
    public class HistoryString : ViewModelBase
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value
        {
            // Value does not raise PropertyChanged, so bound views do not see changes made after
            // binding; only LastUsed does.
            get;
            set;
        }

        private DateTime lastUsed;

        /// <summary>
        /// Gets or sets the last used datetime.
        /// </summary>
        public DateTime LastUsed
        {
            get
            {
                return lastUsed;
            }

            set
            {
                lastUsed = value;
                // The change is raised on every set even when the time is unchanged, so anything
                // sorting by LastUsed is asked to refresh.
                RaisePropertyChanged(() => LastUsed);
            }
        }
    }
}
