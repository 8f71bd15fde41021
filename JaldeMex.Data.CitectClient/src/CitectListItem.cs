using System;
using System.Collections.Generic;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// A tag in a <see cref="CitectList" />, holding the property texts last read for it.
    /// </summary>
    public class CitectListItem
    {
        private readonly Dictionary<ListItemProperty, string> values = new Dictionary<ListItemProperty, string>();

        public CitectListItem(IntPtr handle, string name)
        {
            Handle = handle;
            Name = name;
        }

        /// <summary>The raw, poll and deadband settings are kept so a reconnect can re-add the item with them.</summary>
        public CitectListItem(IntPtr handle, string name, bool raw, TimeSpan pollInterval, double deadband)
            : this(handle, name)
        {
            Raw = raw;
            PollInterval = pollInterval;
            Deadband = deadband;
        }

        /// <summary>Gets the native item handle; zero once the item is removed or the connection is lost.</summary>
        public IntPtr Handle { get; internal set; }

        public string Name { get; private set; }

        public bool Raw { get; private set; }

        public TimeSpan PollInterval { get; private set; }

        public double Deadband { get; private set; }

        /// <summary>Gets the text last read for a property, or null when it was never read.</summary>
        public string this[ListItemProperty property]
        {
            get { return values.TryGetValue(property, out var value) ? value : null; }
        }

        /// <summary>Stores the text read for a property.</summary>
        public void Update(ListItemProperty property, string value)
        {
            values[property] = value;
        }
    }
}
