using System;
using System.Runtime.InteropServices;
using System.Text;
using JaldeMex.Data.CitectClient.Native;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// P/Invoke declarations of the CtAPI client library (CtApi.dll; under Mono libCtApi.so from the
    /// assembly's folder). Failures return false or IntPtr.Zero and leave the error code for
    /// <see cref="Marshal.GetLastWin32Error"/>: 0x10000000 + <see cref="CitectApiError"/>, or a Win32 code.
    /// </summary>
    internal static class NativeMethods
    {
        private const string CtApi = "CtApi.dll";

        /// <summary>ctClientCreate: a new, not yet open client handle.</summary>
        [DllImport(CtApi, EntryPoint = "ctClientCreate", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern IntPtr ClientCreate();

        /// <summary>ctOpenEx: opens the client handle to the given computer.</summary>
        [DllImport(CtApi, EntryPoint = "ctOpenEx", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool Open(string computer, string user, string password, int mode, IntPtr hCtapi);

        /// <summary>ctCancelIO: cancels pending I/O on the client handle.</summary>
        [DllImport(CtApi, EntryPoint = "ctCancelIO", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool CancelIO(IntPtr hCtapi, IntPtr pOverlapped);

        /// <summary>ctCloseEx: closes the client handle, and frees it when destroy is true.</summary>
        [DllImport(CtApi, EntryPoint = "ctCloseEx", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool Close(IntPtr hCtapi, bool destroy);

        /// <summary>ctCicode: runs a Cicode command and copies its result into the buffer.</summary>
        [DllImport(CtApi, EntryPoint = "ctCicode", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool Cicode(IntPtr hCtapi, string command, IntPtr hWin, int mode, StringBuilder result, int length, IntPtr pOverlapped);

        /// <summary>ctFindFirst: the find handle and first row object of a table query, or zero.</summary>
        [DllImport(CtApi, EntryPoint = "ctFindFirst", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern IntPtr FindFirst(IntPtr hCtapi, string table, string filter, out IntPtr hObject, int flags);

        /// <summary>ctFindFirstEx: as ctFindFirst, limited to a cluster (empty for all).</summary>
        [DllImport(CtApi, EntryPoint = "ctFindFirstEx", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern IntPtr FindFirst(IntPtr hCtapi, string table, string filter, string cluster, out IntPtr hObject, int flags);

        /// <summary>ctFindNext: moves to the next row object; false at the end.</summary>
        [DllImport(CtApi, EntryPoint = "ctFindNext", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool FindNext(IntPtr hFind, out IntPtr hObject);

        /// <summary>ctFindClose: ends a find.</summary>
        [DllImport(CtApi, EntryPoint = "ctFindClose", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool FindClose(IntPtr hFind);

        /// <summary>ctGetProperty: copies a field of a row object into the buffer.</summary>
        [DllImport(CtApi, EntryPoint = "ctGetProperty", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool GetProperty(IntPtr hObject, string name, StringBuilder data, int bufferLength, IntPtr pResultLength, CitectDataType type);

        /// <summary>ctTagReadEx: reads a tag value as text.</summary>
        [DllImport(CtApi, EntryPoint = "ctTagReadEx", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool TagRead(IntPtr hCtapi, string tag, StringBuilder value, int length, [In, Out] TagValueItems items);

        /// <summary>ctTagWrite: writes a tag value given as text.</summary>
        [DllImport(CtApi, EntryPoint = "ctTagWrite", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool TagWrite(IntPtr hCtapi, string tag, string value);

        /// <summary>ctListNew: a new tag list.</summary>
        [DllImport(CtApi, EntryPoint = "ctListNew", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern IntPtr ListNew(IntPtr hCtapi, CitectListModes mode);

        /// <summary>ctListFree: frees a list and its items.</summary>
        [DllImport(CtApi, EntryPoint = "ctListFree", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool ListFree(IntPtr hList);

        /// <summary>ctListAdd: adds a tag to a list; returns the item handle.</summary>
        [DllImport(CtApi, EntryPoint = "ctListAdd", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern IntPtr ListAdd(IntPtr hList, string tag);

        /// <summary>ctListAddEx: as ctListAdd, with poll period (ms) and deadband (-1 for the default).</summary>
        [DllImport(CtApi, EntryPoint = "ctListAddEx", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern IntPtr ListAdd(IntPtr hList, string tag, bool raw, uint pollPeriodMs, double deadband);

        /// <summary>ctListDelete: removes an item from its list.</summary>
        [DllImport(CtApi, EntryPoint = "ctListDelete", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool ListDelete(IntPtr hTag);

        /// <summary>ctListData: copies an item's value into the buffer.</summary>
        [DllImport(CtApi, EntryPoint = "ctListData", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool ListData(IntPtr hTag, StringBuilder buffer, int length, int mode);

        /// <summary>ctListItem: copies one property of an item into the buffer.</summary>
        [DllImport(CtApi, EntryPoint = "ctListItem", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool ListItem(IntPtr hTag, ListItemProperty item, StringBuilder buffer, int length, PropertyFormatModes mode);

        /// <summary>ctListEvent: the next changed item of a list; zero with last error 0 when none is left.</summary>
        [DllImport(CtApi, EntryPoint = "ctListEvent", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern IntPtr ListEvent(IntPtr hList, int mode);

        /// <summary>ctListRead: refreshes every item of a list.</summary>
        [DllImport(CtApi, EntryPoint = "ctListRead", SetLastError = true, CharSet = CharSet.Ansi)]
        internal static extern bool ListRead(IntPtr hList, IntPtr pOverlapped);
    }

    /// <summary>
    /// CT_TAGVALUE_ITEMS: timestamps and quality that ctTagReadEx returns beside the value. A class,
    /// so that it is passed as a pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class TagValueItems
    {
        public uint dwLength;
        public ulong nTimestamp;
        public ulong nValueTimestamp;
        public ulong nQualityTimestamp;
        public byte bQualityGeneral;
        public byte bQualitySubstatus;
        public byte bQualityLimit;
        public byte bQualityExtendedSubstatus;
        public uint nQualityDatasourceErrorCode;
        public byte bOverride;
        public byte bControlMode;

        /// <summary>Sets <see cref="dwLength"/> to the structure's size, as the API expects.</summary>
        public TagValueItems()
        {
            dwLength = (uint)Marshal.SizeOf(typeof(TagValueItems));
        }
    }
}
