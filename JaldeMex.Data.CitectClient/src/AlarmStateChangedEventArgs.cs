using System;
using System.Diagnostics.Contracts;
using JaldeMex.Data.CitectClient.Properties;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Represents event data for alarm state changes.
    /// </summary>
    public class AlarmStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Unknown is rejected by the constructor; it only serves as the default value.
        /// </summary>
        public enum Field
        {
            Unknown,
            LastSample,
            LastRaiseTransition,
            LastSequenceTime
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmStateChangedEventArgs"/> class.
        /// </summary>
        /// <param name="tag">The tag to use.</param>
        /// <param name="changedField">The changed field.</param>
        public AlarmStateChangedEventArgs(ITagBase tag, Field changedField)
        {
            ThrowHelper.ThrowIfArgumentNull(tag, "tag");
            ThrowHelper.ThrowArgumentException(changedField == Field.Unknown, "changedField", Resource.Exception_UnknownAlarmStateChangedField);
            Tag = tag;
            ChangedField = changedField;
        }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        public ITagBase Tag { get; private set; }

        /// <summary>
        /// Gets the changed field.
        /// </summary>
        public Field ChangedField { get; private set; }
    }
}
