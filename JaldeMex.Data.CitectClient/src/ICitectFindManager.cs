/*
 * FindFirst opens a table search and yields the first object handle, FindNext advances until it
 * returns false, and FindClose ends the search. GetProperty reads a named field of an object
 * handle into a StringBuilder or as a string.
 */
namespace JaldeMex.Data.CitectClient
{
    using System;
    using System.Text;

    public interface ICitectFindManager : ICitectConnection, IBaseCitectConnection, IDisposable
    {
        IntPtr FindFirst(string tableName, string filter, out IntPtr objectHandle);
        IntPtr FindFirst(string tableName, string filter, string cluster, out IntPtr objectHandle);
        bool FindNext(IntPtr tableHandle, out IntPtr objectHandle);
        bool FindClose(IntPtr tableHandle);

        void GetProperty(IntPtr objectHandle, string fieldName, StringBuilder fieldValue, int maxFieldWidth, CitectDataType citectDataType);
        void GetProperty(IntPtr objectHandle, string fieldName, StringBuilder fieldValue, CitectDataType citectDataType);
        string GetProperty(IntPtr objectHandle, string fieldName, CitectDataType citectDataType);
    }
}
