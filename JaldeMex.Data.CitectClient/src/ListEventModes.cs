namespace JaldeMex.Data.CitectClient
{
    using System;

    /// <summary>
    /// Defines list event mode flags used in the <see cref="ICitectConnection.RefreshEventList(IntPtr, ListEventModes)"/>
    /// </summary>
    [Flags]
    public enum ListEventModes
    {
        /// <summary>
        /// No list events
        /// </summary>
        None = 0x00,

        /// <summary>
        /// New list item added to list
        /// </summary>
        New = 0x01,

        /// <summary>
        /// A list item has changed
        /// </summary>
        Status = 0x02
    }
}
