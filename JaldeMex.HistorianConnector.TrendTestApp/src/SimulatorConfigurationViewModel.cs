/*
 * Backs a dialog that edits the settings of a simulated trend source: tag count and prefix, sample
 * interval, generated time span, value range and step count. Values come from a connection string
 * through FromConfigurationString or from a constructor. They are edited through properties that
 * raise PropertyChanged only on a real change, and are written back with ToConfigurationString.
 * Validation goes through a DataErrorInfoSupport over this instance. OkCommand closes the window
 * with DialogResult true only when Error is empty, and CancelCommand closes it without a result.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using JaldeMex.HistorianConnector.Simulation;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    public class SimulatorConfigurationViewModel
        : ViewModelBase, IDataErrorInfo
    {
        private readonly DataErrorInfoSupport dataErrorInfoSupport;
        private RelayCommand<Window> okCommand;
        private RelayCommand<Window> cancelCommand;
        private uint tagCount;
        private string tagPrefix;
        private TimeSpan sampleInterval;
        private TimeSpan generationTimeSpan;
        private double minimumValue;
        private double maximumValue;
        private uint steps;

        /// <summary>
        /// Copies each setting through the source's public getters, which return the fields as
        /// stored. All seven are strings or value types, so the copy can be edited without touching
        /// the source. No change notifications are raised. A null model is rejected by ThrowHelper
        /// before any field is read.
        /// </summary>
        public SimulatorConfigurationViewModel(
            SimulatorConfigurationViewModel model)
        {
            ThrowHelper.ThrowIfArgumentNull(
                model,
                "model");

            this.dataErrorInfoSupport = new DataErrorInfoSupport(
                this);

            this.tagCount = model.TagCount;
            this.tagPrefix = model.TagPrefix;
            this.sampleInterval = model.SampleInterval;
            this.generationTimeSpan = model.GenerationTimeSpan;
            this.minimumValue = model.MinimumValue;
            this.maximumValue = model.MaximumValue;
            this.steps = model.Steps;
        }

        /// <summary>
        /// Stores each value as given. Checking is left to Error and the indexer.
        /// </summary>
        public SimulatorConfigurationViewModel(
            uint tagCount,
            string tagPrefix,
            TimeSpan sampleInterval,
            TimeSpan generationTimeSpan,
            double minimumValue,
            double maximumValue,
            uint steps)
        {
            this.dataErrorInfoSupport = new DataErrorInfoSupport(
                this);

            this.tagCount = tagCount;
            this.tagPrefix = tagPrefix;
            this.sampleInterval = sampleInterval;
            this.generationTimeSpan = generationTimeSpan;
            this.minimumValue = minimumValue;
            this.maximumValue = maximumValue;
            this.steps = steps;
        }

        public uint TagCount
        {
            get
            {
                return this.tagCount;
            }

            set
            {
                if (this.tagCount != value)
                {
                    this.tagCount = value;
                    this.OnPropertyChanged("TagCount");
                }
            }
        }

        public string TagPrefix
        {
            get
            {
                return this.tagPrefix;
            }

            set
            {
                if (this.tagPrefix != value)
                {
                    this.tagPrefix = value;
                    this.OnPropertyChanged("TagPrefix");
                }
            }
        }

        public TimeSpan SampleInterval
        {
            get
            {
                return this.sampleInterval;
            }

            set
            {
                // TimeSpan equality compares ticks, so replacing 60 seconds with 1 minute counts
                // as no change and raises no notification.
                if (this.sampleInterval != value)
                {
                    this.sampleInterval = value;
                    this.OnPropertyChanged("SampleInterval");
                }
            }
        }

        public TimeSpan GenerationTimeSpan
        {
            get
            {
                return this.generationTimeSpan;
            }

            set
            {
                if (this.generationTimeSpan != value)
                {
                    this.generationTimeSpan = value;
                    this.OnPropertyChanged("GenerationTimeSpan");
                }
            }
        }

        public double MinimumValue
        {
            get
            {
                return this.minimumValue;
            }

            set
            {
                // Uses Equals rather than != so that NaN counts as equal to itself. Assigning NaN
                // over NaN raises nothing, whereas NaN != NaN is always true and would notify on
                // every set. 0.0 and -0.0 compare equal either way.
                if (!this.minimumValue.Equals(value))
                {
                    this.minimumValue = value;
                    this.OnPropertyChanged("MinimumValue");
                }
            }
        }

        public double MaximumValue
        {
            get
            {
                return this.maximumValue;
            }

            set
            {
                // Uses the same NaN-aware comparison as MinimumValue.
                if (!this.maximumValue.Equals(value))
                {
                    this.maximumValue = value;
                    this.OnPropertyChanged("MaximumValue");
                }
            }
        }

        public uint Steps
        {
            get
            {
                return this.steps;
            }

            set
            {
                if (this.steps != value)
                {
                    this.steps = value;
                    this.OnPropertyChanged("Steps");
                }
            }
        }

        public ICommand OkCommand
        {
            get
            {
                // Built once on first access. Its can-execute is always true, so an invalid form
                // is refused inside ExecuteOk with a message rather than by a disabled button.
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
                // Has no can-execute predicate, so cancel is always available.
                return this.cancelCommand ??
                       (this.cancelCommand = new RelayCommand<Window>(
                            ExecuteCancel));
            }
        }

        public string Error
        {
            get
            {
                // Whole-object validation through the support object; an empty string means no
                // errors.
                return this.dataErrorInfoSupport.Error;
            }
        }

        public string this[string columnName]
        {
            get
            {
                // Per-property validation. A name that is not a property of this class makes
                // DataErrorInfoSupport throw ArgumentException.
                return this.dataErrorInfoSupport[columnName];
            }
        }

        /// <summary>
        /// Parsing is done by TrendSimulationConnectionStringBuilder. Its Prefix, Minimum and
        /// Maximum map to TagPrefix, MinimumValue and MaximumValue.
        /// </summary>
        public static SimulatorConfigurationViewModel FromConfigurationString(
            string configuration)
        {
            TrendSimulationConnectionStringBuilder builder =
                new TrendSimulationConnectionStringBuilder(configuration);

            return new SimulatorConfigurationViewModel(
                builder.TagCount,
                builder.Prefix,
                builder.SampleInterval,
                builder.GenerationTimeSpan,
                builder.Minimum,
                builder.Maximum,
                builder.Steps);
        }

        /// <summary>
        /// A new builder receives all seven settings, so nothing else from an earlier string is
        /// carried over.
        /// </summary>
        public string ToConfigurationString()
        {
            TrendSimulationConnectionStringBuilder builder =
                new TrendSimulationConnectionStringBuilder()
                    {
                        GenerationTimeSpan = this.GenerationTimeSpan,
                        Minimum = this.MinimumValue,
                        Maximum = this.MaximumValue,
                        Prefix = this.TagPrefix,
                        SampleInterval = this.SampleInterval,
                        Steps = this.Steps,
                        TagCount = this.TagCount
                    };

            return builder.ConnectionString;
        }

        /// <summary>
        /// Closing without DialogResult makes a ShowDialog caller get false. A parameter that is
        /// not a Window leaves the window open.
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
        /// On any validation error a message box is shown and the dialog stays open for correction.
        /// DialogResult may only be set on a window shown modally through ShowDialog.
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
        /// Forwards to MvvmLight's RaisePropertyChanged. Every setter passes its own name, so the
        /// CallerMemberName default only matters for calls without an argument.
        /// </summary>
        private void OnPropertyChanged(
            [CallerMemberName] string propertyName = null)
        {
            this.RaisePropertyChanged(propertyName);
        }
    }
}
