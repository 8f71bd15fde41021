using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using JaldeMex.Data.CitectClient.Native;
using JaldeMex.Data.CitectClient.Properties;
using JaldeMex.Data.Orm;
using Timer = System.Timers.Timer;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Owns one native CtAPI client handle, a 15-second liveness timer and the server version and
    /// culture learned on each transition to Open. Table, tag and list calls all go through the
    /// same handle.
    /// </summary>
    internal sealed class CitectConnection : ICitectFindManager, ICitectConnection
    {
        public const                                             int MaxFieldWidth = 256;
        /// <summary>
        /// Native error codes at or above this base are Citect API errors offset by the base. Codes
        /// below it are plain Win32 errors. For example 0x10000000 + 5 becomes CitectApiError value
        /// 5, and 0x00000005 stays a Win32Exception with code 5.
        /// </summary>
        private const                                     int ErrorUserDefinedBase = 0x10000000;
        /// <summary>
        /// These Cicode calls are issued once per transition to Open. They fill Version and
        /// Culture, and cicodeTime serves as the liveness probe.
        /// </summary>
        private static readonly CicodeCommandDefinition cicodeMajorVersion           = new CicodeCommandDefinition("Version", new IConvertible[] { 0 });
        private static readonly CicodeCommandDefinition cicodeMinorVersion           = new CicodeCommandDefinition("Version", new IConvertible[] { 1 });
        private static readonly CicodeCommandDefinition cicodePatchVersion           = new CicodeCommandDefinition("Version", new IConvertible[] { 2 });
        private static readonly CicodeCommandDefinition cicodeDateFormat             = new CicodeCommandDefinition("DateInfo", new IConvertible[] { 5 });
        private static readonly CicodeCommandDefinition cicodeTimeSeparator          = new CicodeCommandDefinition("TimeInfo", new IConvertible[] { 2 });
        private static readonly CicodeCommandDefinition cicodeMorningDesignator      = new CicodeCommandDefinition("TimeInfo", new IConvertible[] { 3 });
        private static readonly CicodeCommandDefinition cicodeAfternoonDesignator    = new CicodeCommandDefinition("TimeInfo", new IConvertible[] { 4 });
        private static readonly CicodeCommandDefinition cicodeTime                   = new CicodeCommandDefinition("Time", new IConvertible[] { 1 });
        /// <summary>
        /// 15 seconds, that is 15000 ms, between liveness probes.
        /// </summary>
        private static readonly TimeSpan               timerInterval                 = TimeSpan.FromSeconds(15);
        private readonly                      Timer timer;

        private           string                  connectionString;
        private           CitectConnectionStringBuilder connectionBuilder;
        [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources", Justification = "Safely disposed")]
        private           IntPtr                     ctapiInstance;
        private           bool                     disposed;
        private           ConnectionState          state;
        /// <summary>
        /// Held while a timer-driven check runs, to drop overlapping ticks, and while the native
        /// handle is closed or replaced, so a tick never probes a handle being closed.
        /// </summary>
        private readonly  object                   sync = new object();

        public event EventHandler<ConnectionStateChangedEventArgs> StateChanged;

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Safely disposed")]
        internal CitectConnection(string connectionString)
        {
            // The timer starts in the constructor, before Open, so the 15-second probe also runs
            // while the connection is closed or still being opened.
            timer = new Timer
            {
                Interval = timerInterval.TotalMilliseconds
            };
            // state already defaults to Closed (enum value 0), so this assignment returns early in
            // the setter and raises no StateChanged event from the constructor.
            State = ConnectionState.Closed;
            this.connectionString = connectionString;
            connectionBuilder = new CitectConnectionStringBuilder(connectionString);
            // Version stays 0.0 until the first transition to Open replaces it. Read<T> selects
            // its field names by this value.
            Version = new Version();
            timer.Elapsed += (sender, args) =>
            {
                OnTimerElapsed();
            };
            timer.Start();
        }
        ~CitectConnection()
        {
            Dispose(false);
        }

        #region IBaseCitectConnection Members

        /// <summary>
        ///     Gets or sets the connection string used to establish the initial connection.
        /// </summary>
        /// <remarks><placeholder>The exception that is thrown when an invalid connection string argument is provided.</placeholder></remarks>
        /// <exception cref="ArgumentException">Thrown if an invalid (malformed or disallowed by connection string validation) connection string argument is used to set the attribute. The message contains details of the exception.</exception>
        /// <returns>A string containing the connection string used by the <see cref="T:System.Data.Common.DbConnection"/> (or <see cref="T:System.Data.Odbc.OdbcConnection"/>).</returns>
        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                connectionString = value;
                // The builder is rebuilt so that DataSource, credentials, timeout, culture and
                // time zone follow the new string. A native session that is already open is left
                // as it is.
                connectionBuilder = new CitectConnectionStringBuilder(value);
            }
        }

        /// <summary>
        ///     Gets the time to wait while trying to establish a connection before terminating the attempt and generating an error.
        /// </summary>
        /// <returns>
        ///     The time (in seconds) to wait for a connection to open. The default value is 15 seconds.
        /// </returns>
        public TimeSpan ConnectionTimeout
        {
            get
            {
                // ConnectTimeout is given in seconds, so a value of 15 becomes a 15-second
                // TimeSpan.
                return TimeSpan.FromSeconds(connectionBuilder.ConnectTimeout);
            }
        }

        /// <summary>
        ///     Gets the current state of the connection.
        /// </summary>
        /// <returns>
        ///     A bitwise combination of the <see cref="T:System.Data.ConnectionState"/> values. The default is <see cref="F:System.Data.ConnectionState.Closed"/>. 
        /// </returns>
        public ConnectionState State
        {
            get
            {
                return state;
            }
            private set
            {
                // Equal states return before the event is raised or the server is queried. The
                // 15-second probe therefore refreshes Version and Culture only on a real
                // transition into Open, not on every successful tick.
                if (value == state)
                {
                    return;
                }
                ConnectionState oldState = state;
                state = value;
                // Version and Culture are fetched before StateChanged fires, so handlers reacting
                // to Open already see the server's values. Any exception from these Cicode calls
                // leaves the state at Open without raising the event.
                if (state == ConnectionState.Open)
                {
                    Version = GetVersion();
                    Culture = GetCulture();
                }
                OnStateChanged(oldState);
            }
        }

        /// <summary>
        ///     Gets the Citect SCADA server version information.
        /// </summary>
        /// <value>The Citect SCADA server version information.</value>
        public Version Version
        {
            get;
            private set;
        }

        /// <summary>
        ///     Gets the Citect SCADA server culture information.
        /// </summary>
        /// <value>The Citect SCADA server culture information.</value>
        public CultureInfo Culture
        {
            get;
            private set;
        }

        /// <summary>
        ///     Gets the Citect SCADA server time zone.
        /// </summary>
        /// <value>The Citect SCADA server time zone.</value>
        public TimeZoneInfo TimeZone
        {
            get
            {
                return connectionBuilder.TimeZone;
            }
        }

        /// <summary>
        ///     Gets the maximum number of allowed threads that are used when executing the <see cref="o:JaldeMex.Data.CitectClient.ICitectConnection.Read`1"/> methods.
        /// </summary>
        /// <value>The maximum allowed number of threads involved in reading data.</value>
        public Int32 MaxThreads
        {
            get
            {
                return connectionBuilder.MaxThreads;
            }
        }

        /// <summary>
        ///     Opens a database connection with the property settings specified by the <see cref="ICitectConnection.ConnectionString"/>.
        /// </summary>
        /// <exception cref="CitectException">A system-level error occurred.</exception>
        public void Open()
        {
            State = ConnectionState.Connecting;
            // Built as a long because 0x80000002 does not fit a signed int as a constant. Outside
            // a checked context the cast at the call keeps the same 32-bit pattern, and the
            // web-client bit is ORed in before that cast.
            long openMode = 0x80000002L;
            if (connectionBuilder.DisplayMode == DisplayMode.CitectWebClient)
            {
                openMode |= (long)CitectOpenMode.WebClient;
            }
            // A fresh client handle is created on every Open, and Close and Dispose reset the
            // field to Zero. While it is Zero every guarded member throws ConnectionNotOpen. A
            // handle left by an earlier Open, e.g. one that failed, is closed first.
            lock (sync)
            {
                if (ctapiInstance != IntPtr.Zero)
                {
                    NativeMethods.Close(ctapiInstance, true);
                }
                ctapiInstance = NativeMethods.ClientCreate();
            }
            Boolean result;
            // The request timer covers only the native Open call. Disposing it at the end of the
            // using block stops the timeout before the error check and the liveness probe run.
            using (var openTimer = new CitectRequestTimer(ConnectionTimeout, OnConnectionTimeout))
            {
                openTimer.Start();
                result = NativeMethods.Open(connectionBuilder.DataSource, connectionBuilder.UserId, connectionBuilder.Password, (int)openMode,
                                                                   ctapiInstance);
            }
            // A failed native open throws here, before CheckConnectionState could move the state
            // to Open, so the state stays Connecting.
            CheckLastErrorAndThrow(result);
            // A successful open goes from Connecting to Open through the probe, which raises
            // StateChanged twice during one Open.
            CheckConnectionState();
        }

        /// <summary>
        ///     Closes the connection to the database.
        /// </summary>
        public void Close()
        {
            // The state changes first, so StateChanged handlers still see the native handle.
            // Pending I/O is cancelled before the native close, and zeroing the handle makes later
            // calls fail the ConnectionNotOpen guards. A timer probe running meanwhile is waited
            // for, and later ticks wait for the close.
            lock (sync)
            {
                State = ConnectionState.Closed;
                NativeMethods.CancelIO(ctapiInstance, IntPtr.Zero);
                NativeMethods.Close(ctapiInstance, true);
                ctapiInstance = IntPtr.Zero;
            }
        }

        /// <summary>
        ///     Executes the specified Cicode function on the Citect SCADA server and returns its result.
        /// </summary>
        /// <param name="command">The Cicode function with arguments that will be executed.</param>
        /// <returns>The result of the Cicode function in its string representation.</returns>
        public String ExecuteCicode(CicodeCommandDefinition command)
        {
            ThrowHelper.ThrowIfArgumentNull(command, "command");

            // The server's result is read into a MaxFieldWidth buffer, and its capacity is passed
            // as the limit the native call may write.
            var result = new StringBuilder(MaxFieldWidth);
            var success = NativeMethods.Cicode(ctapiInstance, command.BuildCommand(), IntPtr.Zero, 0, result,
                                               result.Capacity, IntPtr.Zero);
            CheckLastErrorAndThrow(success);
            return result.ToString();
        }

        /// <summary>
        ///     Executes the specified Cicode function on the Citect SCADA server and returns its result.
        /// </summary>
        /// <param name="command">The Cicode function with arguments that will be executed.</param>
        /// <param name="windowHandle">The window handle to which results will get send to if the command displays a pop-up.</param>
        /// <returns>The result of the Cicode function in its string representation.</returns>
        public String ExecuteCicode(CicodeCommandDefinition command, IntPtr windowHandle)
        {
            ThrowHelper.ThrowIfArgumentNull(command, "command");

            var result = new StringBuilder(MaxFieldWidth);
            var success = NativeMethods.Cicode(ctapiInstance, command.BuildCommand(), windowHandle, 0, result,
                                               result.Capacity, IntPtr.Zero);
            CheckLastErrorAndThrow(success);

            return result.ToString();
        }

        /// <summary>
        ///     Synchronously sends a command or statement to the data source, and returns a <see cref="T:System.Data.IDataReader"/> object.
        /// </summary>
        /// <typeparam name="T">The element type of the returned enumerable collection.</typeparam>
        /// <param name="tableName">The name of the table to read data from.</param>
        /// <returns>An <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}"/> which contains the read data.</returns>
        public IReadOnlyCollection<T> Read<T>(string tableName) where T : new()
        {
            // Throws when T is scalar. Table reads map whole records onto T's properties, so a
            // scalar must use the fieldName overload.
            ThrowHelper.ThrowArgumentException(OrmExtensions.IsScalar<T>(), "<T>", string.Format(CultureInfo.CurrentCulture, Resource.Exception_TypeMustNotBeScalar, typeof(T)));

            // Field names come from T's descriptor filtered by the server version fetched on Open.
            // Before the first Open, Version is 0.0.
            IReadOnlyCollection<string> fields = typeof(T).GetTypeDescriptor().GetDataStoreNamesForVersion(Version);

            using (IDataReader reader = ExecuteTableReader(tableName, String.Empty, String.Empty, fields))
            {
                return reader.ConvertToList<T>(Culture);
            }
        }

        /// <summary>
        ///     Synchronously sends a command or statement to the data source, and returns a <see cref="T:System.Data.IDataReader"/> object.
        /// </summary>
        /// <typeparam name="T">The element type of the returned enumerable collection.</typeparam>
        /// <param name="tableName">The name of the table to read data from.</param>
        /// <param name="filter">A string expression specifying a field and a search string. Use the format <c>FIELDNAME[?]OPERATOR[?]COMPAREVALUE</c> where <c>FIELDNAME</c> is the field to search in, <c>COMPAREVALUE</c> is the value to search for and <c>OPERATOR</c> is the type of comparison to execute.</param>
        /// <param name="cluster">The logical name of the Citect SCADA cluster.</param>
        /// <returns>An <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}"/> which contains the read data.</returns>
        public IReadOnlyCollection<T> Read<T>(string tableName, string filter, string cluster) where T : new()
        {
            ThrowHelper.ThrowArgumentException(OrmExtensions.IsScalar<T>(), "<T>", string.Format(CultureInfo.CurrentCulture, Resource.Exception_TypeMustNotBeScalar, typeof(T)));

            IReadOnlyCollection<string> fields = typeof(T).GetTypeDescriptor().GetDataStoreNamesForVersion(Version);

            using (IDataReader reader = ExecuteTableReader(tableName, filter, cluster, fields))
            {
                return reader.ConvertToList<T>(Culture);
            }
        }

        /// <summary>
        ///     Synchronously sends a command or statement to the data source, and returns a <see cref="T:System.Data.IDataReader"/> object.
        /// </summary>
        /// <typeparam name="T">The element type of the returned enumerable collection.</typeparam>
        /// <param name="tableName">The name of the table to read data from.</param>
        /// <param name="filter">A string expression specifying a field and a search string. Use the format <c>FIELDNAME[?]OPERATOR[?]COMPAREVALUE</c> where <c>FIELDNAME</c> is the field to search in, <c>COMPAREVALUE</c> is the value to search for and <c>OPERATOR</c> is the type of comparison to execute.</param>
        /// <param name="cluster">The logical name of the cluster. </param>
        /// <param name="top">Indicates the maximum number of records to retrieve at a time.</param>
        /// <returns>
        ///     An <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}"/> which contains the read data, limited to <code>top</code> elements.
        /// </returns>
        public IReadOnlyCollection<T> Read<T>(string tableName, string filter, string cluster, int? top) where T : new()
        {
            ThrowHelper.ThrowArgumentException(OrmExtensions.IsScalar<T>(), "<T>", string.Format(CultureInfo.CurrentCulture, Resource.Exception_TypeMustNotBeScalar, typeof(T)));

            IReadOnlyCollection<string> fields = typeof(T).GetTypeDescriptor().GetDataStoreNamesForVersion(Version);

            using (IDataReader reader = ExecuteTableReader(tableName, filter, cluster, fields))
            {
                // Limiting to top happens during conversion. The table reader itself is opened
                // without a row limit.
                return reader.ConvertToList<T>(Culture, top);
            }
        }

        /// <summary>
        ///     Synchronously sends a command or statement to the data source, and returns a <see cref="T:System.Data.IDataReader"/> object.
        /// </summary>
        /// <typeparam name="T">The element type of the returned enumerable collection.</typeparam>
        /// <param name="tableName">The name of the table to read data from.</param>
        /// <param name="filter">A string expression specifying a field and a search string. Use the format <c>FIELDNAME[?]OPERATOR[?]COMPAREVALUE</c> where <c>FIELDNAME</c> is the field to search in, <c>COMPAREVALUE</c> is the value to search for and <c>OPERATOR</c> is the type of comparison to execute.</param>
        /// <param name="cluster">The logical name of the cluster.</param>
        /// <param name="fieldName">The name of the field within the table to read.</param>
        /// <returns>An <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}"/> which contains the read data.</returns>
        public IReadOnlyCollection<T> Read<T>(string tableName, string filter, string cluster, string fieldName)
        {
            // Reverse of the record overloads. T must be scalar, and only the one named column is
            // read.
            ThrowHelper.ThrowArgumentException(!OrmExtensions.IsScalar<T>(), "fieldName", string.Format(CultureInfo.CurrentCulture, Resource.Exception_TypeMustBeScalar, typeof(T)));

            using (IDataReader reader = ExecuteTableReader(tableName, filter, cluster, new[]
            {
                fieldName
            }))
            {
                return reader.Column<T>(Culture);
            }
        }

        /// <summary>
        ///     Executes the query specified by the <paramref name="tableName"/> and <paramref name="filter"/> parameters against the connection object.
        /// </summary>
        /// <param name="tableName">The name of the Citect SCADA table to be queried. Set to <see langword="String.Empty"/> to query the default table, 'IOArray". The maximum length of <paramref name="tableName"/> is 31 bytes.</param>
        /// <param name="filter">A string expression specifying a field and a search string. Use the format  FIELDNAME[?]OPERATOR[?]COMPAREVALUE. The maximum length of <paramref name="filter"/> is 255 bytes.</param>
        /// <param name="cluster">The logical name of the Citect SCADA cluster. Set to <see langword="String.Empty"/> to query the local cluster.</param>
        /// <param name="fields">An enumerable collection of fields which should be read from the database table.</param>
        /// <returns>An <see cref="IDataReader"/> that may be used to iterate over the database contents.</returns>
        /// <exception cref="CitectException">A system-level error occurred.</exception>
        public IDataReader ExecuteTableReader(string tableName, string filter, string cluster, IEnumerable<string> fields)
        {
            return new CitectTableDataReader(this, tableName, filter, cluster, fields);
        }

        #endregion

        #region ICitectFindManager Members

        /// <summary>
        ///     Reads the first record matching the specified filter from the specified database <paramref name="tableName"/> and returns a value bound to that table.
        /// </summary>
        /// <param name="tableName">The name of the Citect SCADA table to be queried. Set to <see langword="String.Empty"/> to query the default table, 'IOArray".</param>
        /// <param name="filter">A string expression specifying a field and a search string. Use the format  FIELDNAME[?]OPERATOR[?]COMPAREVALUE. The maximum length of <paramref name="filter"/> is 255 bytes.</param>
        /// <param name="objectHandle">When the method is called the specified <paramref name="objectHandle"/> specifies the handle of the object bound to the 
        ///                            specified database table. The function sets the <paramref name="objectHandle"/> to <see cref="IntPtr.Zero"> if no matching record could be read from the table.</param>
        /// <returns>The handle of the specified database table. The function returns <see cref="IntPtr.Zero"/> if there is no matching record in the database table <paramref name="tableName"/>.</returns>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public IntPtr FindFirst(string tableName, string filter, out IntPtr objectHandle)
        {
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            IntPtr result = NativeMethods.FindFirst(ctapiInstance, tableName, filter, out objectHandle, 0);
            return CheckFindResultAndThrow(result);
        }

        /// <summary>
        ///     Reads the first record matching the specified filter from the specified database <paramref name="tableName"/> and returns a value bound to that table.
        /// </summary>
        /// <param name="tableName">The name of the Citect SCADA table to be queried. Set to <see langword="String.Empty"/> to query the default table, 'IOArray".</param>
        /// <param name="filter">A string expression specifying a field and a search string. Use the format  FIELDNAME[?]OPERATOR[?]COMPAREVALUE. The maximum length of <paramref name="filter"/> is 255 bytes.</param>
        /// <param name="cluster">The logical name of the Citect SCADA cluster. Set to <see langword="String.Empty"/> to query the local cluster.</param>
        /// <param name="objectHandle">When the method is called the specified <paramref name="objectHandle"/> specifies the handle of the object bound to the 
        ///                            specified database table. The function sets the <paramref name="objectHandle"/> to <see cref="IntPtr.Zero"> if no matching record could be read from the table.</param>
        /// <returns>The handle of the specified database table. The function returns <see cref="IntPtr.Zero"/> if there is no matching record in the database table <paramref name="tableName"/>.</returns>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public IntPtr FindFirst(String tableName, String filter, String cluster, out IntPtr objectHandle)
        {
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            IntPtr result = NativeMethods.FindFirst(ctapiInstance, tableName, filter, cluster, out objectHandle, 0);
            return CheckFindResultAndThrow(result);
        }

        /// <summary>
        ///     Reads the next record from a table specified in a previous call to the <see cref="ICitectFindManager.FindFirst(string, string, out IntPtr)">FindFirst</see> function and returns the object bound to the open table.
        /// </summary>
        /// <param name="tableHandle">The handle of the table as returned by the <see cref="ICitectFindManager.FindFirst(string, string, out IntPtr)">FindFirst</see> function.</param>
        /// <param name="objectHandle">Gets the handle of the object bound to the specified open table. The function sets <paramref name="objectHandle"/> to <see cref="IntPtr.Zero"/> if no data could be read. If the parameter is set to <see cref="IntPtr.Zero"/> only uses the function to merely advance the currently selected row in the table.</param>
        /// <returns><see langword="true"/> if the function can advance to the next record in the specified table and read data from that record; otherwise <see langword="false"/>.</returns>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public Boolean FindNext(IntPtr tableHandle, out IntPtr objectHandle)
        {
            // The table handle is checked before the connection, so a zero handle reports an
            // argument error even when the connection is closed.
            ThrowHelper.ThrowArgumentException(tableHandle == IntPtr.Zero, "tableHandle", Resource.Exception_InvalidTableHandle);
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            Boolean result = NativeMethods.FindNext(tableHandle, out objectHandle);
            return CheckFindResultAndThrow(result);
        }

        /// <summary>
        ///     Terminates a find operation started with <see cref="ICitectFindManager.FindFirst(string, string, out IntPtr)">FindFirst</see>.
        /// </summary>
        /// <param name="tableHandle">Specifies the handle of the table to be closed. This value is obtained from a previous call to <see cref="ICitectFindManager.FindFirst(string, string, out IntPtr)">FindFirst</see>.</param>
        /// <returns><see langword="true"/> if the function succeeds; otherwise <see langword="false"/>.</returns>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public Boolean FindClose(IntPtr tableHandle)
        {
            ThrowHelper.ThrowArgumentException(tableHandle == IntPtr.Zero, "tableHandle", Resource.Exception_InvalidTableHandle);
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            Boolean result = NativeMethods.FindClose(tableHandle);
            CheckLastErrorAndThrow(result);
            return result;
        }

        /// <summary>
        ///     Returns the value of a property of a database item.
        /// </summary>
        /// <param name="objectHandle">The handle to the database item whose field value is being returned.</param>
        /// <param name="fieldName">The name of the field whose value is being returned.</param>
        /// <param name="fieldValue">A preallocated buffer that receives the value of the specified field in its string representation.</param>
        /// <param name="maxFieldWidth">Specifies the maximum number of characters to copy to the specified buffer. The maximum length of a database field is 255 characters.</param>
        /// <param name="citectDataType">The data type of the field value on the Citect SCADA server.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public void GetProperty(IntPtr objectHandle, string fieldName, StringBuilder fieldValue, int maxFieldWidth, CitectDataType citectDataType)
        {
            ThrowHelper.ThrowArgumentException(objectHandle == IntPtr.Zero, "objectHandle", Resource.Exception_InvalidObjectHandle);
            ThrowHelper.ThrowIfArgumentNull(fieldValue, "fieldValue"); ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            Boolean result = NativeMethods.GetProperty(objectHandle, fieldName, fieldValue, maxFieldWidth, IntPtr.Zero, citectDataType);
            CheckLastErrorAndThrow(result, String.Format(CultureInfo.InvariantCulture, Resource.Exception_ErrorReadingProperty, fieldName));
        }

        /// <summary>
        ///     Returns the value of a property of a database item.
        /// </summary>
        /// <param name="objectHandle">The handle to the database item whose field value is being returned.</param>
        /// <param name="fieldName">The name of the field whose value is being returned.</param>
        /// <param name="fieldValue">A preallocated buffer that receives the value of the specified field in its string representation. The maximum length of a database field is 255 characters,
        ///                          so an allocation size of this maximum is reccomended to avoid an <see cref="InsufficientMemoryException"/>.
        /// </param>
        /// <param name="citectDataType">The data type of the field value on the Citect SCADA server.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public void GetProperty(IntPtr objectHandle, string fieldName, StringBuilder fieldValue, CitectDataType citectDataType)
        {
            // The null check must come before reading Capacity, because the delegated overload
            // checks fieldValue only after this argument is evaluated.
            ThrowHelper.ThrowIfArgumentNull(fieldValue, "fieldValue");
            GetProperty(objectHandle, fieldName, fieldValue, fieldValue.Capacity, citectDataType);
        }

        /// <summary>
        ///     Returns the value of a property of a database item.
        /// </summary>
        /// <param name="objectHandle">The handle to the database item whose field value is being returned.</param>
        /// <param name="fieldName">The name of the field whose value is being returned.</param>
        /// <param name="citectDataType">The data type of the field value on the Citect SCADA server.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public string GetProperty(IntPtr objectHandle, string fieldName, CitectDataType citectDataType)
        {
            // The buffer is allocated before the guards run, and MaxFieldWidth is passed as both
            // its capacity and the copy limit.
            var fieldValue = new StringBuilder(MaxFieldWidth);
            ThrowHelper.ThrowArgumentException(objectHandle == IntPtr.Zero, "objectHandle", Resource.Exception_InvalidObjectHandle);
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            Boolean result = NativeMethods.GetProperty(objectHandle, fieldName, fieldValue, MaxFieldWidth, IntPtr.Zero, citectDataType);
            CheckLastErrorAndThrow(result);
            return fieldValue.ToString();
        }

        /// <summary>
        ///     Reads the current value from a single database tag.
        /// </summary>
        /// <param name="tag">Gets the name of the tag to read from.</param>
        /// <returns>The value of the specified database <paramref name="tag"/> in its string representation.</returns>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public String ReadTag(String tag)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tag, "tag"); ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            var value = new StringBuilder(MaxFieldWidth);
            var timeoutValue = new TagValueItems();
            Boolean result = NativeMethods.TagRead(ctapiInstance, tag, value, value.Capacity, timeoutValue);
            CheckLastErrorAndThrow(result);
            return value.ToString();
        }

        /// <summary>
        ///     Writes a value to a single database tag.
        /// </summary>
        /// <param name="tag">Gets the name of the tag to write.</param>
        /// <param name="value">Gets the string representation of the value to write to the database tag.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public void WriteTag(String tag, String value)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tag, "tag"); ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            Boolean result = NativeMethods.TagWrite(ctapiInstance, tag, value);
            CheckLastErrorAndThrow(result);
        }

        /// <summary>
        ///     Creates a new list and returns its handle.
        /// </summary>
        /// <param name="mode"><see cref="ListCreationMode.Event"/> creates an event list; any other value creates a lightweight list.</param>
        /// <returns>The handle of the newly created list object.</returns>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public IntPtr CreateNewList(ListCreationMode mode)
        {
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            // Only Event maps to the native event mode. Every other ListCreationMode value,
            // including undefined ones, creates a lightweight list.
            CitectListModes creationMode = mode == ListCreationMode.Event ? CitectListModes.Event : CitectListModes.Lightweight;
            IntPtr result = NativeMethods.ListNew(ctapiInstance, creationMode);
            return CheckLastResultAndThrow(result);
        }

        /// <summary>
        ///     Deletes the specified list and all database objects within it.
        /// </summary>
        /// <param name="listHandle">The handle of the list.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public void FreeList(IntPtr listHandle)
        {
            ThrowHelper.ThrowArgumentException(listHandle == IntPtr.Zero, "listHandle", Resource.Exception_InvalidListHandle);
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            Boolean result = NativeMethods.ListFree(listHandle);
            CheckLastErrorAndThrow(result);
        }

        /// <summary>
        ///     Adds an item to a list, resolves the tag and updates item fields if is exists.
        /// </summary>
        /// <param name="listHandle">The handle of the list object.</param>
        /// <param name="tag">The name of the tag to add.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public IntPtr AddToList(IntPtr listHandle, string tag)
        {
            ThrowHelper.ThrowArgumentException(listHandle == IntPtr.Zero, "listHandle", Resource.Exception_InvalidListHandle);
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            IntPtr result = NativeMethods.ListAdd(listHandle, tag);
            return CheckLastResultAndThrow(result);
        }

        /// <summary>
        ///     Adds an item to a list, resolves the tag and updates item fields if it exists.
        /// </summary>
        /// <param name="listHandle">The handle of the list object.</param>
        /// <param name="tag">The name of the tag to add.</param>
        /// <param name="raw">If <see langword="true"/> the content of <paramref name="tag"/> is treated as item record not a tag.</param>
        /// <param name="interval">The interval in which data changes are updated.</param>
        /// <param name="deadband">The percentage by which a value must change from its last posting before it is re-posted.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public IntPtr AddToList(IntPtr listHandle, string tag, Boolean raw, TimeSpan interval, Double deadband)
        {
            ThrowHelper.ThrowArgumentException(listHandle == IntPtr.Zero, "listHandle", Resource.Exception_InvalidListHandle);
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            // Fractions of a millisecond are dropped by the cast, so 1.5 seconds becomes 1500 and
            // 0.4 milliseconds becomes 0.
            IntPtr result = NativeMethods.ListAdd(listHandle, tag, raw, (UInt32)interval.TotalMilliseconds, deadband);
            return CheckLastResultAndThrow(result);
        }

        /// <summary>
        ///     Deletes an item from a list.
        /// </summary>
        /// <param name="itemHandle">The handle of the list object.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public void RemoveFromList(IntPtr itemHandle)
        {
            ThrowHelper.ThrowArgumentException(itemHandle == IntPtr.Zero, "itemHandle", Resource.Exception_InvalidListHandle);
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            Boolean result = NativeMethods.ListDelete(itemHandle);
            CheckLastErrorAndThrow(result);
        }

        /// <summary>
        ///     Returns the value of the specified list item.
        /// </summary>
        /// <param name="itemHandle">The handle of the list item object.</param>
        /// <returns>The item value in its string representation.</returns>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public String ReadListItem(IntPtr itemHandle)
        {
            var value = new StringBuilder(MaxFieldWidth);
            ReadListItem(itemHandle, value);
            return value.ToString();
        }

        /// <summary>
        ///     Returns the value of the specified list item.
        /// </summary>
        /// <param name="itemHandle">The handle of the list item object.</param>
        /// <param name="value">The buffer used to retrieve the item value. Allocation size must be sufficient to hold the item value. Reccomended size is <see cref="MaxFieldWidth" />.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public void ReadListItem(IntPtr itemHandle, StringBuilder value)
        {
            ThrowHelper.ThrowArgumentException(itemHandle == IntPtr.Zero, "itemHandle", Resource.Exception_InvalidListHandle);
            ThrowHelper.ThrowIfArgumentNull(value, "value"); ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            // The buffer's current capacity is the copy limit, so callers size it in advance,
            // typically to MaxFieldWidth.
            Boolean result = NativeMethods.ListData(itemHandle, value, value.Capacity, 0);
            CheckLastErrorAndThrow(result);
        }

        /// <summary>
        ///     Returns the value of a volatile property of a list item.
        /// </summary>
        /// <param name="itemHandle">The handle of the list item object.</param>
        /// <param name="itemProperty">The volatile property of the list item.</param>
        /// <param name="format">A value defining the format applied to the buffer being returned.</param>
        /// <param name="value">The buffer used to describe the returned volatile property of the list item.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>        
        public void ReadListItem(IntPtr itemHandle, ListItemProperty itemProperty, PropertyFormatModes format, StringBuilder value)
        {
            ThrowHelper.ThrowArgumentException(itemHandle == IntPtr.Zero, "itemHandle", Resource.Exception_InvalidListHandle);
            ThrowHelper.ThrowIfArgumentNull(value, "value"); ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            Boolean result = NativeMethods.ListItem(itemHandle, itemProperty, value, value.Capacity, format);
            CheckLastErrorAndThrow(result);
        }

        /// <summary>
        ///     Refreshes all the items in a list created with the <see cref="ListCreationMode.Event"/> option.
        /// </summary>
        /// <param name="listHandle">The handle of the list object.</param>
        /// <param name="modes">Specifies how items are refreshed when an attempt is made to change them after a digital item has been toggled.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public IntPtr RefreshEventList(IntPtr listHandle, ListEventModes modes)
        {
            ThrowHelper.ThrowArgumentException(listHandle == IntPtr.Zero, "listHandle", Resource.Exception_InvalidListHandle);
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            IntPtr result = NativeMethods.ListEvent(listHandle, (Int32)modes);
            // A zero result alone is not taken as failure here. Only a non-zero last error throws,
            // so Zero with error 0 is handed back to the caller unchanged.
            if (result == IntPtr.Zero)
            {
                Int32 error = Marshal.GetLastWin32Error();
                if (error != 0)
                {
                    throw CreateException(error);
                }
            }
            return result;
        }

        /// <summary>
        ///     Refresh all items in a list created with the <see cref="ListCreationMode.Lightweight"/> option.
        /// </summary>
        /// <param name="listHandle">The handle of the list object.</param>
        /// <exception cref="Win32Exception">A system-level error occurred in the Win32_32 stack.</exception>
        /// <exception cref="CitectException">A system-level error occurred in Citect SCADA.</exception>
        public void RefreshLightweightList(IntPtr listHandle)
        {
            ThrowHelper.ThrowArgumentException(listHandle == IntPtr.Zero, "listHandle", Resource.Exception_InvalidListHandle);
            ThrowHelper.ThrowInvalidOperation(ctapiInstance == IntPtr.Zero, Resource.Exception_ConnectionNotOpen);
            Boolean result = NativeMethods.ListRead(listHandle, IntPtr.Zero);
            CheckLastErrorAndThrow(result);
        }

        #endregion

        /// <summary>
        /// A zero handle with ObjectNotFound means no record matched, not a failure, and is
        /// returned as Zero. Every other Citect code becomes a CitectException and every lower code
        /// a Win32Exception. This one always throws when the handle is Zero for any other reason.
        /// </summary>
        private static IntPtr CheckFindResultAndThrow(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                return handle;
            }
            var error = Marshal.GetLastWin32Error();
            if (error >= ErrorUserDefinedBase)
            {
                var citectError = (CitectApiError)(error - ErrorUserDefinedBase);
                if (citectError == CitectApiError.ObjectNotFound)
                {
                    return IntPtr.Zero;
                }
                throw new CitectException(citectError);
            }
            throw new Win32Exception(error);
        }

        /// <summary>
        /// Same mapping as the handle overload. ObjectNotFound marks the end of the rows and yields
        /// false instead of throwing.
        /// </summary>
        private static Boolean CheckFindResultAndThrow(Boolean result)
        {
            if (result)
            {
                return true;
            }
            var error = Marshal.GetLastWin32Error();
            if (error >= ErrorUserDefinedBase)
            {
                var citectError = (CitectApiError)(error - ErrorUserDefinedBase);
                if (citectError == CitectApiError.ObjectNotFound)
                {
                    return false;
                }
                throw new CitectException(citectError);
            }
            throw new Win32Exception(error);
        }

        /// <summary>
        /// Unlike the find checks, any zero handle throws, including a Citect ObjectNotFound.
        /// </summary>
        private static IntPtr CheckLastResultAndThrow(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                return handle;
            }

            Int32 error = Marshal.GetLastWin32Error();
            throw CreateException(error);
        }

        private static void CheckLastErrorAndThrow(Boolean result)
        {
            if (result)
            {
                return;
            }
            Int32 error = Marshal.GetLastWin32Error();
            throw CreateException(error);
        }

        private static void CheckLastErrorAndThrow(Boolean result, string message)
        {
            if (result)
            {
                return;
            }
            Int32 error = Marshal.GetLastWin32Error();
            throw CreateException(error, message);
        }

        /// <summary>
        /// Same split as the one-argument overload, but the caller's message is kept, for example
        /// the name of the field whose read failed.
        /// </summary>
        private static Exception CreateException(Int32 win32Error, string message)
        {
            if (win32Error < ErrorUserDefinedBase)
            {
                return new Win32Exception(win32Error, message);
            }
            var citectError = (CitectApiError)(win32Error - ErrorUserDefinedBase);
            return new CitectException(message, citectError);
        }

        private static Exception CreateException(Int32 win32Error)
        {
            if (win32Error < ErrorUserDefinedBase)
            {
                return new Win32Exception(win32Error);
            }
            var citectError = (CitectApiError)(win32Error - ErrorUserDefinedBase);
            return new CitectException(citectError);
        }

        /// <summary>
        ///     Executes when timer has expired.
        /// </summary>
        private void OnConnectionTimeout()
        {
            State = ConnectionState.Broken;
            // The message reports the timeout in milliseconds, so a ConnectTimeout of 15 seconds
            // reads as 15000. The state is Broken before the exception leaves the callback.
            throw new CitectConnectionException(string.Format(CultureInfo.InvariantCulture, Resource.Exception_ConnectionTimeout, ConnectionTimeout.TotalMilliseconds));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Idempotent through the disposed flag. The native handle is closed on both paths, the
        /// timer only on the explicit Dispose path.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (disposed)
            {
                return;
            }
            // The handle is closed only when one is held, and it is zeroed so a repeated Close
            // or Dispose does not pass a stale handle to the native layer.
            lock (sync)
            {
                if (ctapiInstance != IntPtr.Zero)
                {
                    NativeMethods.Close(ctapiInstance, true);
                    ctapiInstance = IntPtr.Zero;
                }
            }
            if (disposing)
            {
                timer.Stop();
                timer.Dispose();
            }

            disposed = true;
        }

        /// <summary>
        ///     Gets the Citect SCADA server version information.
        /// </summary>
        private Version GetVersion()
        {
            String majorVersion = ExecuteCicode(cicodeMajorVersion);
            String minorVersion = ExecuteCicode(cicodeMinorVersion);
            String patchNumber = ExecuteCicode(cicodePatchVersion);
            // Each part is parsed as Int16 with the invariant culture. Non-numeric text throws
            // FormatException, and a value above 32767 throws OverflowException. For example "7",
            // "20" and "1" give version 7.20.1.
            var major = Convert.ToInt16(majorVersion, CultureInfo.InvariantCulture);
            var minor = Convert.ToInt16(minorVersion, CultureInfo.InvariantCulture);
            var patch = Convert.ToInt16(patchNumber, CultureInfo.InvariantCulture);
            return new Version(major, minor, patch);
        }

        /// <summary>
        ///     Gets the Citect SCADA server culture information.
        /// </summary>
        private CultureInfo GetCulture()
        {
            var timeSeparator = ExecuteCicode(cicodeTimeSeparator);
            var amDesignator = ExecuteCicode(cicodeMorningDesignator);
            var pmDesignator = ExecuteCicode(cicodeAfternoonDesignator);
            // Creating the culture from its name gives a writable instance, which the NumberFormat
            // and DateTimeFormat setters below need. The decimal separator is fixed to "."
            // whatever the configured culture uses.
            return new CultureInfo(connectionBuilder.Culture.Name)
            {
                NumberFormat = {
                    NumberDecimalSeparator = "."
                },
                DateTimeFormat = {
                    ShortDatePattern = GetDateFormat(),
                    TimeSeparator = timeSeparator,
                    AMDesignator = amDesignator,
                    PMDesignator = pmDesignator
                }
            };
        }

        private String GetDateFormat()
        {
            String dateFormat = ExecuteCicode(cicodeDateFormat);
            // An empty or whitespace date format from the server falls back to dd/MM/yyyy, so
            // ShortDatePattern is never set to an empty pattern.
            if (string.IsNullOrWhiteSpace(dateFormat))
            {
                dateFormat = "dd/MM/yyyy";
            }
            return dateFormat;
        }

        private void OnStateChanged(ConnectionState oldState)
        {
            // The delegate is copied first so that a handler removed between the null check and
            // the call cannot cause a NullReferenceException.
            var copy = StateChanged;
            if (copy != null)
            {
                copy(this, new ConnectionStateChangedEventArgs
                {
                    OldState = oldState,
                    NewState = state
                });
            }
        }

        private void OnTimerElapsed()
        {
            // Skips a tick while the previous check, or a close of the handle, is still running.
            // Elapsed is raised on pool threads and can overlap when one probe takes longer than
            // the 15-second interval.
            if (!Monitor.TryEnter(sync))
            {
                return;
            }
            try
            {
                CheckConnectionState();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        /// <summary>
        /// Runs the cheap Time function as a liveness probe. Success moves the state to Open, and
        /// that first transition triggers the version and culture queries. Both Open and the timer
        /// tick rely on this, so it must not depend on the caller's state.
        /// </summary>
        private void CheckConnectionState()
        {
            try
            {
                ExecuteCicode(cicodeTime);
                State = ConnectionState.Open;
            }
            catch (Exception ex)
            {
                // The state becomes Closed for every failure, including exceptions that are
                // rethrown. Only Win32Exception and CitectException are swallowed, so the timer
                // tick keeps running when the server merely stops answering.
                State = ConnectionState.Closed;
                // These are the failures that can result from a loss of connection
                if (!(ex is Win32Exception) && !(ex is CitectException))
                {
                    throw;
                }
            }
        }
    }
}
