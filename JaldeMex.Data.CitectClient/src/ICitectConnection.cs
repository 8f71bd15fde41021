/*
 * Extends the base connection with Cicode execution, table readers, single tag reads and writes,
 * and tag lists managed through native IntPtr handles. A list handle comes from CreateNewList,
 * gets items through AddToList and is released with FreeList. Item handles are used with
 * ReadListItem and RemoveFromList.
 */
namespace JaldeMex.Data.CitectClient
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using Native;

    /// <summary>
    /// Represents an open connection to a Citect data source.
    /// </summary>
    public interface ICitectConnection : IBaseCitectConnection, IDisposable
    {
        string ConnectionString { get; set; }
        TimeSpan ConnectionTimeout { get; }
        int MaxThreads { get; }

        string ExecuteCicode(CicodeCommandDefinition command);
        string ExecuteCicode(CicodeCommandDefinition command, IntPtr windowHandle);

        IDataReader ExecuteTableReader(string tableName, string filter, string cluster, IEnumerable<string> fields);

        string ReadTag(string tag);
        void WriteTag(string tag, string value);

        IntPtr CreateNewList(ListCreationMode mode);
        void FreeList(IntPtr listHandle);
        IntPtr AddToList(IntPtr listHandle, string tag);
        /// <summary>
        /// Same as the two-argument overload, but raw, interval and deadband are given explicitly.
        /// </summary>
        IntPtr AddToList(IntPtr listHandle, string tag, bool raw, TimeSpan interval, double deadband);
        void RemoveFromList(IntPtr itemHandle);
        string ReadListItem(IntPtr itemHandle);
        void ReadListItem(IntPtr itemHandle, StringBuilder value);
        void ReadListItem(IntPtr itemHandle, ListItemProperty itemProperty, PropertyFormatModes format, StringBuilder value);
        /// <summary>
        /// Takes ListEventModes flags, so New and Status can be combined.
        /// </summary>
        IntPtr RefreshEventList(IntPtr listHandle, ListEventModes modes);
        void RefreshLightweightList(IntPtr listHandle);
    }
}
