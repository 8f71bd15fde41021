namespace JaldeMex.Data.CitectClient
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Managed wrapper around a native tag list; dispose it to free the native list.
    /// </summary>
    public interface ICitectList : IDisposable
    {
        /// <summary>
        /// Items added to the list.
        /// </summary>
        IReadOnlyCollection<CitectListItem> Items { get; }

        /// <summary>
        /// Frees the native list; the items cannot be read after this.
        /// </summary>
        void Close();

        /// <summary>Adds the specified tag name.</summary>
        /// <param name="tagName">Name of the tag.</param>
        CitectListItem Add(string tagName);

        /// <summary>Adds the specified tag name.</summary>
        /// <param name="tagName">Name of the tag.</param>
        /// <param name="raw">if set to <c>true</c> [raw].</param>
        /// <param name="pollInterval">The poll interval.</param>
        CitectListItem Add(string tagName, bool raw, TimeSpan pollInterval);

        /// <summary>Adds the specified tag name.</summary>
        /// <param name="tagName">Name of the tag.</param>
        /// <param name="raw">if set to <c>true</c> [raw].</param>
        /// <param name="pollInterval">The poll interval.</param>
        /// <param name="deadband">The deadband.</param>
        CitectListItem Add(string tagName, bool raw, TimeSpan pollInterval, double deadband);

        /// <summary>Removes the specified item.</summary>
        /// <param name="item">The item.</param>
        /// <returns>true if it was found, else false</returns>
        bool Remove(CitectListItem item);

        /// <summary>
        /// Refreshes the value of a list.
        /// returns number that have changed value
        /// </summary>
        int ReadAll();
    }
}
