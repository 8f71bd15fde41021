using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using JaldeMex.Collections.Generic;
using JaldeMex.Data.CitectClient.Properties;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    ///     A list is used to read multiple values from the Citect I/O server efficiently.
    /// </summary>
    /// <remarks>
    ///     This list is based on the Citect native API.
    /// </remarks>
    public class CitectList : ICitectList
    {
        /// <summary>
        /// This value lies outside the 0 to 100 range that the deadband overload accepts. It
        /// reaches AddToList only through the overloads that take no deadband.
        /// </summary>
        private const double DefaultDeadbandValue = -1;

        /// <summary>
        /// Read in this order for each item, with one ReadListItem call per property. For example,
        /// 6 properties × 10 items = 60 calls per ReadAll.
        /// </summary>
        private static readonly ListItemProperty[] defaultPropertiesToRead =
        {
            ListItemProperty.Value,
            ListItemProperty.Timestamp,
            ListItemProperty.QualityGeneral,
            ListItemProperty.QualitySubStatus,
            ListItemProperty.QualityLimit,
            ListItemProperty.QualityExtendedSubStatus
        };

        /// <summary>
        ///     The connection that owns the list.
        /// </summary>
        [NotNull]
        private readonly ICitectConnection connection;

        /// <summary>
        ///     The list mode.
        /// </summary>
        private readonly ListCreationMode mode;

        /// <summary>
        ///     The list items.
        /// </summary>
        [NotNull]
        private readonly List<CitectListItem> items = new List<CitectListItem>();

        /// <summary>
        ///     The Citect list handle.
        /// </summary>
        private IntPtr listHandle;

        private bool disposed;

        internal CitectList([NotNull] ICitectConnection connection, ListCreationMode mode)
        {
            this.connection = connection;
            this.connection.StateChanged += ConnectionOnStateChanged;

            // If this returns IntPtr.Zero, the list behaves as closed: Add and ReadAll throw.
            listHandle = this.connection.CreateNewList(mode);
            this.mode = mode;
        }

        ~CitectList()
        {
            // The finalizer only marks the list disposed. It does not free the server-side list
            // handle.
            Dispose(false);
        }

        /// <summary>
        ///     Gets the read only collection of <see cref="CitectListItem" />.
        /// </summary>
        public IReadOnlyCollection<CitectListItem> Items
        {
            get { return items.ToReadOnlyCollection(); }
        }

        /// <summary>
        ///     Closes the list.
        /// </summary>
        public void Close()
        {
            // Close can be called repeatedly; a zero handle means the list is already closed.
            if (listHandle == IntPtr.Zero)
            {
                return;
            }

            connection.FreeList(listHandle);
            listHandle = IntPtr.Zero;
        }

        /// <summary>
        ///     Adds a tag to the list with the default settings.
        /// </summary>
        /// <param name="tagName">Name of the tag.</param>
        /// <returns>CitectListItem.</returns>
        public CitectListItem Add(string tagName)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tagName, "tagName");
            ThrowHelper.ThrowInvalidOperation(listHandle == IntPtr.Zero, Resource.Exception_ListClosed);

            CitectListItem citectItem = null;
            IntPtr itemHandle = connection.AddToList(listHandle, tagName);
            // A zero handle means the tag was not added. Null is returned and nothing is tracked.
            // Adding the same tag name twice creates two separate items.
            if (itemHandle != IntPtr.Zero)
            {
                citectItem = new CitectListItem(itemHandle, tagName);
                items.Add(citectItem);
            }

            return citectItem;
        }

        /// <summary>
        ///     Adds the tag to the list with a defined poll interval.
        /// </summary>
        /// <param name="tagName">Name of the tag.</param>
        /// <param name="raw">Read using a raw request</param>
        /// <param name="pollInterval">minimum time between each poll.</param>
        /// <returns>CitectListItem.</returns>
        public CitectListItem Add(string tagName, bool raw, TimeSpan pollInterval)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tagName, "tagName");
            // Zero and negative intervals are rejected.
            ThrowHelper.ThrowIfArgumentOutOfRange(pollInterval.TotalMilliseconds <= 0, "pollInterval");
            ThrowHelper.ThrowInvalidOperation(listHandle == IntPtr.Zero, Resource.Exception_ListClosed);

            CitectListItem citectItem = null;
            IntPtr itemHandle = connection.AddToList(listHandle, tagName, raw, pollInterval, DefaultDeadbandValue);
            if (itemHandle != IntPtr.Zero)
            {
                citectItem = new CitectListItem(itemHandle, tagName, raw, pollInterval, DefaultDeadbandValue);
                items.Add(citectItem);
            }

            return citectItem;
        }

        /// <summary>
        ///     Adds the specified tag to the list.
        /// </summary>
        /// <param name="tagName">Name of the tag.</param>
        /// <param name="raw">Read using a raw request.</param>
        /// <param name="pollInterval">The maximum time between polls.</param>
        /// <param name="deadband">The percent of change before reading.</param>
        /// <returns>CitectListItem.</returns>
        public CitectListItem Add(string tagName, bool raw, TimeSpan pollInterval, double deadband)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tagName, "tagName");
            ThrowHelper.ThrowIfArgumentOutOfRange(pollInterval.TotalMilliseconds <= 0, "pollInterval");
            // Both bounds are inclusive: 0 and 100 are accepted.
            ThrowHelper.ThrowIfArgumentOutOfRange(deadband < 0 || deadband > 100, "deadband");
            ThrowHelper.ThrowInvalidOperation(listHandle == IntPtr.Zero, Resource.Exception_ListClosed);

            CitectListItem citectItem = null;
            IntPtr itemHandle = connection.AddToList(listHandle, tagName, raw, pollInterval, deadband);
            if (itemHandle != IntPtr.Zero)
            {
                citectItem = new CitectListItem(itemHandle, tagName, raw, pollInterval, deadband);
                items.Add(citectItem);
            }

            return citectItem;
        }

        /// <summary>
        ///     Removes the specified item from the list.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>A <see cref="bool" /> indicating success.</returns>
        public bool Remove(CitectListItem item)
        {
            ThrowHelper.ThrowIfArgumentNull(item, "item");
            // Items already removed, or invalidated by a non-open connection state, carry a zero
            // handle and are rejected here.
            ThrowHelper.ThrowArgumentException(item.Handle == IntPtr.Zero, "item", Resource.Exception_ListItemDisposed);

            // The server-side removal happens only for items tracked by this list. An item from
            // another list returns false.
            bool success = items.Remove(item);
            if (success)
            {
                connection.RemoveFromList(item.Handle);
                item.Handle = IntPtr.Zero;
            }

            return success;
        }

        /// <summary>
        ///     Reads the value, quality and timestamp for all items in the list.
        /// </summary>
        public int ReadAll()
        {
            ThrowHelper.ThrowInvalidOperation(listHandle == IntPtr.Zero, Resource.Exception_ListClosed);

            // The lightweight refresh always runs. In Events mode its count is 0, and the count
            // from ReadEvents replaces it.
            int recordCount = ReadLightweight();

            // read status changes
            if (mode == ListCreationMode.Event)
            {
                recordCount = ReadEvents();
            }

            return recordCount;
        }

        public int ReadAll(ListItemProperty[] properties)
        {
            ThrowHelper.ThrowInvalidOperation(listHandle == IntPtr.Zero, Resource.Exception_ListClosed);

            if (mode == ListCreationMode.Event)
            {
                // Unlike the parameterless ReadAll, Events mode here skips the lightweight
                // refresh.
                return ReadEvents(properties);
            }
            return ReadLightweight(properties);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private int ReadLightweight()
        {
            return ReadLightweight(defaultPropertiesToRead);
        }

        private int ReadLightweight(ListItemProperty[] properties)
        {
            connection.RefreshLightweightList(listHandle);
            // In modes other than Lightweight, only the refresh happens and zero items are
            // reported.
            if (mode != ListCreationMode.Lightweight)
            {
                return 0;
            }

            int count = 0;

            // One buffer is reused for every property of every item. Each value is copied out with
            // ToString before the next read overwrites it.
            StringBuilder fieldValue = new StringBuilder(CitectConnection.MaxFieldWidth);
            // Iterating a copy keeps the loop valid if items is changed while the reads are in
            // progress. Items whose re-add after a reconnect failed carry a zero handle and are
            // skipped.
            foreach (CitectListItem item in items.Where(i => i.Handle != IntPtr.Zero).ToArray())
            {
                count++;
                UpdateItemValues(item, item.Handle, fieldValue, properties);
            }

            return count;
        }

        private int ReadEvents()
        {
            return ReadEvents(defaultPropertiesToRead);
        }

        private int ReadEvents(ListItemProperty[] properties)
        {
            int count = 0;
            StringBuilder fieldValue = new StringBuilder(CitectConnection.MaxFieldWidth);

            // Each call returns the next pending event handle, and the loop drains them until
            // IntPtr.Zero. Events for handles not held by any item are consumed but not counted.
            IntPtr eventHandle = connection.RefreshEventList(listHandle, ListEventModes.New | ListEventModes.Status);
            while (eventHandle != IntPtr.Zero)
            {
                CitectListItem item = items.FirstOrDefault(i => i.Handle == eventHandle);
                if (item != null)
                {
                    count++;
                    UpdateItemValues(item, eventHandle, fieldValue, properties);
                }

                eventHandle = connection.RefreshEventList(listHandle, ListEventModes.New | ListEventModes.Status);
            }

            return count;
        }

        private void UpdateItemValues(CitectListItem item, IntPtr eventHandle, StringBuilder fieldValue, IEnumerable<ListItemProperty> propertiesToRead)
        {
            foreach (var itemProperty in propertiesToRead)
            {
                connection.ReadListItem(eventHandle, itemProperty, PropertyFormatModes.None, fieldValue);
                item.Update(itemProperty, fieldValue.ToString());
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Don't want to throw in the Dispose() method")]
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Exceptions from Close are swallowed. The state handler is removed first, so a
                // disposed list is not re-created on a later reopen even if Close throws.
                try
                {
                    connection.StateChanged -= ConnectionOnStateChanged;
                    Close();
                }
                catch
                {
                }
            }

            disposed = true;
        }

        private void ConnectionOnStateChanged(object sender, ConnectionStateChangedEventArgs connectionStateChangedEventArgs)
        {
            // On Open, a new list is created and every item is re-added with the raw, poll interval
            // and deadband it was added with (the name-only AddToList when it had none). An item
            // whose re-add throws, and those after it, keep the zero handle they got when the
            // connection left Open.
            if (connectionStateChangedEventArgs.NewState == System.Data.ConnectionState.Open)
            {
                listHandle = connection.CreateNewList(mode);
                foreach (var item in items)
                {
                    item.Handle = item.PollInterval > TimeSpan.Zero
                        ? connection.AddToList(listHandle, item.Name, item.Raw, item.PollInterval, item.Deadband)
                        : connection.AddToList(listHandle, item.Name);
                }
            }
            else
            {
                // In any other state, all handles are zeroed. Add and ReadAll then throw
                // ListClosed, and Remove rejects every item, until an Open state arrives.
                listHandle = IntPtr.Zero;
                foreach (var item in items)
                {
                    item.Handle = IntPtr.Zero;
                }
            }
        }
    }
}
