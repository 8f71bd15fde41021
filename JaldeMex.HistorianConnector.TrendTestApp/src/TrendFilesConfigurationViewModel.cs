/*
 * Backs a dialog that edits the single folder setting of a trend-files connection string.
 * FromConfigurationString reads only the folder. ToConfigurationString writes the folder together
 * with a cluster the caller supplies, because the cluster is not stored here. Edits raise
 * PropertyChanged on change, validation is delegated to a DataErrorInfoSupport over this instance,
 * and OkCommand closes with DialogResult true only when no error is reported.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using JaldeMex.HistorianConnector.Citect;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    public class TrendFilesConfigurationViewModel
        : ViewModelBase, IDataErrorInfo
    {
        private readonly DataErrorInfoSupport dataErrorInfoSupport;
        private RelayCommand<Window> okCommand;
        private RelayCommand<Window> cancelCommand;
        private string folder;

        /// <summary>
        /// Copies the folder from another instance; it is a string, so the copy can be edited
        /// independently. A null model throws ArgumentNullException.
        /// </summary>
        public TrendFilesConfigurationViewModel(
            TrendFilesConfigurationViewModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            this.dataErrorInfoSupport = new DataErrorInfoSupport(
                this);

            this.folder = model.folder;
        }

        public TrendFilesConfigurationViewModel(
            string folder)
        {
            this.dataErrorInfoSupport = new DataErrorInfoSupport(
                this);

            this.folder = folder;
        }

        public string Folder
        {
            get
            {
                return this.folder;
            }

            set
            {
                // Ordinal string comparison, so the same text again, or null over null, raises
                // nothing.
                if (this.folder != value)
                {
                    this.folder = value;
                    this.OnPropertyChanged("Folder");
                }
            }
        }

        public ICommand OkCommand
        {
            get
            {
                // Created on first access and reused. It is always executable, so invalid input is
                // caught in ExecuteOk.
                return this.okCommand ??
                       (this.okCommand = new RelayCommand<Window>(
                            this.ExecuteOk,
                            o => true));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return this.cancelCommand ??
                       (this.cancelCommand = new RelayCommand<Window>(
                            ExecuteCancel));
            }
        }

        public string Error
        {
            get
            {
                return this.dataErrorInfoSupport.Error;
            }
        }

        public string this[string columnName]
        {
            get
            {
                return this.dataErrorInfoSupport[columnName];
            }
        }

        /// <summary>
        /// Any cluster in the input string is dropped; only Folder reaches the view model.
        /// </summary>
        public static TrendFilesConfigurationViewModel FromConfigurationString(
            string citectConfig)
        {
            TrendFilesConnectionStringBuilder builder =
                new TrendFilesConnectionStringBuilder(citectConfig);

            return new TrendFilesConfigurationViewModel(
                builder.Folder);
        }

        /// <summary>
        /// The cluster comes from the caller on each call and is handed to the builder as given.
        /// </summary>
        public string ToConfigurationString(string cluster)
        {
            TrendFilesConnectionStringBuilder builder =
                new TrendFilesConnectionStringBuilder
                    {
                        Folder = this.Folder,
                        Cluster = cluster
                    };

            return builder.ConnectionString;
        }

        /// <summary>
        /// Closes without a result, so ShowDialog returns false. Nothing happens if the parameter
        /// is not a Window.
        /// </summary>
        private static void ExecuteCancel(object parameter)
        {
            Window window = parameter as Window;

            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Errors show a message box and keep the window open. Otherwise DialogResult is set to
        /// true, which requires a window opened by ShowDialog, and the window is closed.
        /// </summary>
        private void ExecuteOk(object parameter)
        {
            if (this.HasErrors())
            {
                MessageBox.Show(
                    "One or more configuration settings are invalid");
                return;
            }

            Window window = parameter as Window;

            if (window != null)
            {
                window.DialogResult = true;
                window.Close();
            }
        }

        /// <summary>
        /// Routes to MvvmLight's RaisePropertyChanged.
        /// </summary>
        private void OnPropertyChanged(
            [CallerMemberName] string propertyName = null)
        {
            this.RaisePropertyChanged(propertyName);
        }
    }
}
