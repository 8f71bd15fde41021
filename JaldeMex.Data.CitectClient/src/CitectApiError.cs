namespace JaldeMex.Data.CitectClient
{
    // Citect errors details from SDK v7.20 C-API

    /// <summary>
    /// Defines the Error numbers for the C-API.
    /// </summary>
    public enum CitectApiError
    {
        /// <summary>
        /// No error has occurred
        /// </summary>
        NoError = 0,

        /// <summary>
        /// Fatal internal programming error
        /// </summary>
        Software = 256,

        /// <summary>
        /// Value or Index out of range
        /// </summary>
        OutOfRange,

        /// <summary>
        /// Insufficient buffer provided
        /// </summary>
        BufferOverrun,

        /// <summary>
        /// Too many items in list or array
        /// </summary>
        ArrayOverrun,

        /// <summary>
        /// Path could not be found
        /// </summary>
        PathDoesNotExist,

        /// <summary>
        /// File could not be found
        /// </summary>
        FileDoesNotExist,

        /// <summary>
        /// Database or file could not be opened
        /// </summary>
        FileOpenError,

        /// <summary>
        /// Error while reading file
        /// </summary>
        FileReadError,

        /// <summary>
        /// Error while writing file
        /// </summary>
        FileWriteError,

        /// <summary>
        /// Attempt to open file with wrong type
        /// </summary>
        IncorrectFileType,

        /// <summary>
        /// Could not find tag field (property)
        /// </summary>
        FileFieldNotFound,

        /// <summary>
        /// Attempt to write to read only file, or read from write only file
        /// </summary>
        FileModeError,

        /// <summary>
        /// Could not find the key in the index of a table
        /// </summary>
        FileKeyNotFound,

        /// <summary>
        /// System did not understand handle
        /// </summary>
        BadHandle = 269,

        /// <summary>
        /// Only 100 active handles allowed at a time
        /// </summary>
        OutOfHandles = 271,

        /// <summary>
        /// Out of memory
        /// </summary>
        OutOfMemory,

        /// <summary>
        /// Integer divide by zero error
        /// </summary>
        DivideByZero,

        /// <summary>
        /// Argument with invalid range supplied
        /// </summary>
        InvalidArgument,

        /// <summary>
        /// Numerical overflow error
        /// </summary>
        Overflow,

        /// <summary>
        /// User has insufficient privileges
        /// </summary>
        Privileges,

        /// <summary>
        /// Operation does not apply to specified Area
        /// </summary>
        NoArea,

        /// <summary>
        /// Operation is busy performing something else
        /// </summary>
        Busy,

        /// <summary>
        /// The process time of a cyclic block is exceeded
        /// </summary>
        Late,

        /// <summary>
        /// I/O device or cluster ID not known
        /// </summary>
        UnknownId,

        /// <summary>
        /// Server not running
        /// </summary>
        NoServer,

        /// <summary>
        /// Process blocked. Specified tag or device may not be set up for indefinite blocking but an immediate return has been requested.
        /// </summary>
        CannotBlock,

        /// <summary>
        /// Missed samples before this time
        /// </summary>
        MissedSamples,

        /// <summary>
        /// Operation is disabled
        /// </summary>
        Disabled,

        /// <summary>
        /// Execution time exceeded, cyclic thread no longer active
        /// </summary>
        ExecutionTooLong,

        /// <summary>
        /// No more cyclic code threads available
        /// </summary>
        NoCodeThreads,

        /// <summary>
        /// Input is not valid. This error only occurs in processes using the C API (not Citect.exe processes)
        /// </summary>
        FloatTrap,

        /// <summary>
        /// Not enough shared memory to perform the requested function
        /// </summary>
        OutOfBuffers,

        /// <summary>
        /// Name not found
        /// </summary>
        NameDoesNotExist,

        /// <summary>
        /// Call was still executing when interrupted
        /// </summary>
        NotFinished,

        /// <summary>
        /// Database or file not in correct format, or file version out of date
        /// </summary>
        FileNotCitect,

        /// <summary>
        /// Attempt to execute a procedure or function that was not found or defined
        /// </summary>
        InvalidFunction,

        /// <summary>
        /// Unable to modify or view database
        /// </summary>
        FileError,

        /// <summary>
        /// Physical end of file has been reached
        /// </summary>
        EndOfFile,

        /// <summary>
        /// Stack has been exceeded
        /// </summary>
        StackOverflow,

        /// <summary>
        /// Queue or device is empty.
        /// </summary>
        QueueEmpty,

        /// <summary>
        /// Operation owner is no longer running
        /// </summary>
        SemaphoreOwnerDied,

        /// <summary>
        /// Timeout occurred
        /// </summary>
        SemaphoreTimeout,

        /// <summary>
        /// Outstanding operation cancelled
        /// </summary>
        Canceled,

        /// <summary>
        /// The pen has insufficient trend history
        /// </summary>
        NoTrend,

        /// <summary>
        /// Trend pen does not exist
        /// </summary>
        PenDoesNotExist,

        /// <summary>
        /// Trend database is not valid
        /// </summary>
        TrendDataInvalid,

        /// <summary>
        /// Animation is defective
        /// </summary>
        InvalidAnimation,

        /// <summary>
        /// (not implemented) Cannot connect to File Server - no longer available
        /// </summary>
        FileServerFailed,

        /// <summary>
        /// Animation number in adjacent page(s) in use
        /// </summary>
        AnimationNumberConflict,

        /// <summary>
        /// The returned data has been truncated because the provided output buffer was too small
        /// </summary>
        SqlTruncated,

        /// <summary>
        /// An error occurred in Citect SQL
        /// </summary>
        SqlError,

        /// <summary>
        /// A field in the result set had a NULL value in it
        /// </summary>
        SqlNullData,

        /// <summary>
        /// APIGetPenData is not currently gated
        /// </summary>
        TrendDataGated,

        /// <summary>
        /// Attempt to open database file with old version number
        /// </summary>
        BadVersion,

        /// <summary>
        /// We are trying to communicate with an alarm server but the tags on the server
        /// and on the client are not synchronized.  The client tags must match the alarm servers.
        /// </summary>
        AlarmTagSync,

        /// <summary>
        /// A MAPI error occurred other than those explicitly mapped to Citect error codes.
        /// </summary>
        MailGenericError,

        /// <summary>
        /// Attempted to send mail when Citect.exe has not been licensed for the MAPI interface module.
        /// </summary>
        NoMailApi,

        /// <summary>
        /// The MAPI transport provider cannot be contacted.  Please use the Substitute Data 
        /// Directory facility to run a Microsoft Exchange Server project offline
        /// </summary>
        MailOffline,

        /// <summary>
        /// Mail not sent because "Do not send mail" flag is enabled in the project.
        /// </summary>
        NoMail,

        /// <summary>
        /// User has been locked out of the system - APIGetLastError will return this message only when Password Handling is configured to use Citect Security
        /// </summary>
        LockedOut,

        /// <summary>
        /// Attempted to use function that was not developed for this version.
        /// </summary>
        NotInThisVersion,

        /// <summary>
        /// The recursion limit
        /// </summary>
        RecursionLimit,

        /// <summary>
        /// May apply to Enterprise Optimum Reliable servers with a physical memory requirement.
        /// </summary>
        LowPhysicalMemory,

        /// <summary>
        /// A window or process belonging to your application has been forced to terminate because it exceeded the permitted resource limit.
        /// </summary>
        FreeWindow,

        /// <summary>
        /// Specified font was not found - the TTF file may be missing, corrupt, or the specified family name may be incorrect.
        /// </summary>
        FontDoesNotExist,

        /// <summary>
        /// Refer to the documentation for information on how to install additional language resources for your operating system.
        /// </summary>
        LanguageFailure,

        /// <summary>
        /// Specified genie slot contains no animation page
        /// </summary>
        GenieNotAssigned,

        /// <summary>
        /// No longer used; reserved this error number to avoid contention
        /// </summary>
        [System.Obsolete("No longer used; reserved this error number to avoid contention")]
        TransparentNotAssigned = 324,

        /// <summary>
        /// Attempted to build an OPC Data Access 2.05A interface after already creating or reading objects, or failed to provide a complete schema.
        /// </summary>
        OluChanges = 325,

        /// <summary>
        /// The type or value being loaded will exceed the limits (256 bytes) of a variable of this type.
        /// </summary>
        OluCompiler,

        /// <summary>
        /// An attempt to connect to or create an object has failed because the object has no type associated with it.
        /// </summary>
        OleNoType,

        /// <summary>
        /// OPC Data Access Server does not accept multiple client connections on the same object.
        /// </summary>
        OluUserExists,

        /// <summary>
        /// Cannot combine point trends in a Historical Trend with other trend types.
        /// </summary>
        CannotMixTrendTypes = 329,

        /// <summary>
        /// API call APIPlotEventInfo not valid for the specified pen type.
        /// </summary>
        TrendEventTypeExpected = 336,

        /// <summary>
        /// No longer used; reserved this error number to avoid contention
        /// </summary>
        TrendInFileDoesNotExist,

        /// <summary>
        /// Retrieving a trend printing preference (TrendPlotMethod, TrendGridMethod, TrendGridInterval, TrendVerticalLines, CITPLotSizeAllowPageBreak)
        /// on a server branch, printing to a printer, or without exporting to Microsoft Excel.
        /// </summary>
        PlotPrerequisiteMissing,

        /// <summary>
        /// In Cicode APIPlotSetParams. Can only occur on export to CSV if no symbol name is defined.
        /// </summary>
        PlotMarkerSymbolNotDefined,

        /// <summary>
        /// When you try to create a subgroup from a trend group to display less than the entire group.
        /// </summary>
        SubgroupWrongSize,

        /// <summary>
        /// The project is configured to disable cursor retrieval through the API
        /// </summary>
        TrendCursorDisabled,

        /// <summary>
        /// The operating system has initiated a debugger breakpoint
        /// </summary>
        DebugBreak,

        /// <summary>
        /// Attempt to switch on API trace fail due to no write access to trace file
        /// </summary>
        DebugCannotBreak,

        /// <summary>
        /// This happen when writing a formmated string into a buffer pointed to by an argument, and the text overflows that buffer. It is a special case of BufferOverrun
        /// </summary>
        FormatOverflow,

        /// <summary>
        /// The trend historian has not yet had a chance to persist pending data. Retry the call after some time has elapsed.
        /// </summary>
        TrendDataNotReady,

        /// <summary>
        /// Your license configuration caused an overflow.
        /// </summary>
        DynamicLicenseOverflow,

        /// <summary>
        /// Specified object does not exist or has been deleted.
        /// </summary>
        ObjectNotFound,

        /// <summary>
        /// The specified object does not have the specified property (e.g. an unexecuted CCL program object can not provide source code, you should use a CCL program file object instead).
        /// </summary>
        PropertyDoesNotExist,

        /// <summary>
        /// There is insufficient memory resource to create a queue, this prevents the system from recieving further status notifications from server (cluster).
        /// </summary>
        CouldNotCreateQueue,

        /// <summary>
        /// RDB cannot located, RDB connection shutdown or RDB process shutdown.
        /// </summary>
        RdbNotFound,

        /// <summary>
        /// There is insuufficient memory resource to create an RDB cursor, RDB connection shutdown or RDB process shutdown.
        /// </summary>
        CouldNotCreateCursor,

        /// <summary>
        /// An error occur while searching for the control block in Citect.ini
        /// </summary>
        InvalidMetadataBlock,

        /// <summary>
        /// An error occur during file transferring (e.g, insufficient memory, failed to read/write file etc).
        /// </summary>
        FileTransferFailure,

        /// <summary>
        /// Bad Object Class passed to function
        /// </summary>
        OleBadObjectClass,

        /// <summary>
        /// COM object does not have the requested interface
        /// </summary>
        OleNoInterface,

        /// <summary>
        /// Execution threw a COM exception. The raised exception is saved using APISetLastCicodeError, which is set using APIGetLastCicodeErrorNumber and APIGetLastCicodeErrorMessage. This function can be used to look at the exception to see what attempts where made.
        /// </summary>
        OleException,

        /// <summary>
        /// More arguments than this functions supports passed to OLE function
        /// </summary>
        OleTooManyArguments,

        /// <summary>
        /// OLE call has too many arguments
        /// </summary>
        OleTooFewArguments,

        /// <summary>
        /// Object already exists on a server with the same name that was requested for the new object.
        /// </summary>
        OleObjectAlreadyExists,

        /// <summary>
        /// Source tag has been deleted since the tag came into service. The client tag manager will detect this error after validation with the server.
        /// </summary>
        OldBadObjectName = 360,

        /// <summary>
        /// Animation template defective.  Please contact Citect and give the template file or template code.
        /// </summary>
        AnimationCorrupt,

        /// <summary>
        /// New tags are being added at a faster rate than Citect can process.  The server now stops importing new tags when a certain number of tags are in the queue
        /// </summary>
        OleEventQueueFlooded = 362,

        /// <summary>
        /// Problem in arguments of event procedure.
        /// </summary>
        OleNoThisArgument = 363,

        /// <summary>
        /// FireEvent called with too many arguments (only a maximum of six arguments are supported).
        /// </summary>
        OleEventWrongArgumentCount = 364,

        /// <summary>
        /// No longer used; reserved this error number to avoid contention
        /// </summary>
        [System.Obsolete("No longer used; reserved this error number to avoid contention")]
        DeviceMissedRollover = 365,

        /// <summary>
        /// APIALMTagData, APIALMTagValue and APIALMWaitEvent cannot return data if alarms are disabled.
        /// </summary>
        AlarmDisabled,

        /// <summary>
        /// Cannot open the specified text or bitmap file, so it can not be printed.
        /// </summary>
        CannotPrintFile,

        /// <summary>
        /// During animation loading
        /// </summary>
        AnimationInvalid,

        /// <summary>
        /// During animation displaying
        /// </summary>
        AnimationDisplayText,

        /// <summary>
        /// An error occurred in closing a file when reading network directory information
        /// </summary>
        CannotCloseFindFile,

        /// <summary>
        /// The client attempted to connect to a server but insufficient points are available.
        /// </summary>
        DialBackFail,

        /// <summary>
        /// Server does not support the requested object.
        /// </summary>
        OlePlaceBadObjectClass,

        /// <summary>
        /// An unrecognized error has occurred.
        /// </summary>
        VbError,

        /// <summary>
        /// Generated for a PLC if there is an error during DATE_AND_TIME Set Template process.
        /// </summary>
        DateTimeConflict,

        /// <summary>
        /// The user account has not been used for some time, and therefore has been deactivated as per the project requirements.
        /// </summary>
        PasswordExpired,

        /// <summary>
        /// Cannot write to a remote trend as the trend server is not responding.
        /// </summary>
        TrendWriteError = 376,

        /// <summary>
        /// Cannot read from a remote trend as the trend server is not responding.
        /// </summary>
        TrendReadError,

        /// <summary>
        /// Cannot write to a remote shutdown trend as the trend server is not responding.
        /// </summary>
        TrendShutdownWriteError,

        /// <summary>
        /// Attempting to modify a read-only field.
        /// </summary>
        CannotModifyField,

        /// <summary>
        /// Attempting to import a field or add a record with a name that is already in use.
        /// </summary>
        NameExists,

        /// <summary>
        /// Attempting to import a malformed file or field.
        /// </summary>
        FileFormatError,

        /// <summary>
        /// Attempting to print a tabpage that is not the same resolution as the database.
        /// </summary>
        PageTabDatabaseMismatch,

        /// <summary>
        /// No longer used; reserved this error number to avoid contention
        /// </summary>
        [System.Obsolete("No longer used; reserved this error number to avoid contention")]
        ProjectMismatch = 383,

        /// <summary>
        /// This code belongs to a thread which has been detected as dead.
        /// </summary>
        CodeCanceledAsDead,

        /// <summary>
        /// Invalid HTTP response received while downloading web client signature file.
        /// </summary>
        WebSignatureDownload,

        /// <summary>
        /// No longer used; reserved this error number to avoid contention
        /// </summary>
        [System.Obsolete("No longer used; reserved this error number to avoid contention")]
        ApiOidCheckDisabled = 386,

        /// <summary>
        /// No longer used; reserved this error number to avoid contention
        /// </summary>
        [System.Obsolete("No longer used; reserved this error number to avoid contention")]
        PageOidCheckDisabled,

        /// <summary>
        /// An action requested was not performed because the addressed variable or parameter file database had changed.
        /// </summary>
        VdbOidCheckDisabled,

        /// <summary>
        /// No longer used; reserved this error number to avoid contention
        /// </summary>
        [System.Obsolete("No longer used; reserved this error number to avoid contention")]
        ScanOidCheckDisabled,

        /// <summary>
        /// No longer used; reserved this error number to avoid contention
        /// </summary>
        [System.Obsolete("No longer used; reserved this error number to avoid contention")]
        ApiOidCheck,

        /// <summary>
        /// You can run any Cicode function on the web client, provided you are licensed to do so and the Cicode function is allowed for use on the web client - otherwise this error occurs.
        /// </summary>
        WebClientCicodeLimitation,

        /// <summary>
        /// Set when a call to APIALMWaitTransition or APIALMWaitEvent returns because the wait time given expires before the event required occurs.
        /// </summary>
        TimeoutRandomAlarm,

        /// <summary>
        /// Callback page does not match queue RDB name
        /// </summary>
        PageRdbMismatch,

        /// <summary>
        /// The remote license has been lost - API functions will now return this error
        /// </summary>
        RemoteLicenseLost,

        /// <summary>
        /// Citect.exe has more than 15K (Special Edition) or 15K(Professional Edition) or 26K(Enterprise) or 15K(Runtime) tags in the Tag database
        /// </summary>
        PointCountWarning,

        /// <summary>
        /// Citect.exe has not been licensed with an Advanced license and these features have been automatically banned.
        /// </summary>
        LicenseNotification,

        /// <summary>
        /// Error (only visible to Cicode) occurs when attempting to save project while project is opened as READ_ONLY.
        /// </summary>
        ProjectIsReadOnly = 400,

        /// <summary>
        /// The server is not configured for redundancy.
        /// </summary>
        NoRedundantServer,

        /// <summary>
        /// An action that requires an explicit cluster designation received null or empty string instead.
        /// </summary>
        NoClusterSpecified,

        /// <summary>
        /// An action was requested for a cluster that is not configured in Citect.ini.
        /// </summary>
        ClusterNotFound,

        /// <summary>
        /// User attempted to connect to a cluster that is already in use.
        /// </summary>
        ClusterCollision,

        /// <summary>
        /// The cluster is not connected.
        /// </summary>
        ClusterNotConnected,

        /// <summary>
        /// Error occurs when connecting to a cluster using a project, while the project is either disabled, or there is already a project connected to the cluster.
        /// </summary>
        ClusterAlreadyConnected,

        /// <summary>
        /// Cannot find browse records data because the server is busy performing other tasks.
        /// </summary>
        DataBrowsePending,

        /// <summary>
        /// The functionality requested from the server is not supported by this server.
        /// </summary>
        NotSupported,

        /// <summary>
        /// Returned from WIN32_FIND_DATA API if a type definition is not found.
        /// </summary>
        DataBrowseTypeNotFound,

        /// <summary>
        /// Returned from APIDataBrowseNextEvt API if a session does not exist.
        /// </summary>
        DataBrowseSessionNotFound,

        /// <summary>
        /// Returned from APIDataBrowseConnectCluster if the session already exists.
        /// </summary>
        DataBrowseSessionExist,

        /// <summary>
        /// Returned from APIDataBrowseNextEvt and APIFindNextRecord API if storage area is exhausted.
        /// </summary>
        DataBrowseSessionEndOfFile,

        /// <summary>
        /// Returned from WIN32_FIND_DATA API if a data browse field is not found.
        /// </summary>
        DataBrowseFieldNotFound,

        /// <summary>
        /// Returned from APIDataBrowseFindNextRecord specified field is invalid.
        /// </summary>
        InvalidField,

        /// <summary>
        /// Returned from APIDataBrowseFindNextRecord if no command has been issued.
        /// </summary>
        DataBrowseNoCommand,

        /// <summary>
        /// Returned when attempting to connect to the next cluster in a cluster group
        /// and no other clusters are available in the group.
        /// </summary>
        DataBrowseNoNextCluster,

        /// <summary>
        /// A cluster is required for this operation.
        /// </summary>
        ClusterIsRequired,

        /// <summary>
        /// No server for cluster - no connection could be made to the specified cluster.
        /// </summary>
        ClusterNoServer,

        /// <summary>
        /// The I/O type does not match.
        /// </summary>
        IOTypeMismatch,

        /// <summary>
        /// The API has not been initialized to use the shared memory - only in process operations are supported.
        /// </summary>
        InProcessOnly,

        /// <summary>
        /// Transaction handle is invalid.
        /// </summary>
        InvalidTranHandle,

        /// <summary>
        /// Client failed to make outgoing call over dial up network.
        /// </summary>
        DialCallFailed,

        /// <summary>
        /// The tag subscription has not yet been propagated to the cluster, call functions again after a suitable delay.
        /// </summary>
        SubscriptionPending,

        /// <summary>
        /// The tag subscription requested is not found on this client.
        /// </summary>
        TagNotFound,

        /// <summary>
        /// ODBC operations are not directed to Citect.exe.
        /// </summary>
        NotConnector,

        /// <summary>
        /// Write operation to named pipe failed.
        /// </summary>
        NamedPipeWriteFailed,

        /// <summary>
        /// The queued Cicode request was serviced by a different cluster to the one specified.
        /// </summary>
        NonCicodeRedirection,

        /// <summary>
        /// An unexpected number of records were updated during a database transactio
        /// </summary>
        InvalidRecord,

        /// <summary>
        /// Trend objects with symbol markers cannot be printed to a printer. Instead output to a file and open the file.
        /// </summary>
        CannotPlotSymbolToPrinter,

        /// <summary>
        /// The sortable data required by the sort information specified is not contained in the alarm record.
        /// </summary>
        AlarmSortInfoMismatch,

        /// <summary>
        /// The sortable data required by the sort information specified is not contained in the alarm summary record.
        /// </summary>
        AlarmSummarySortInfoMismatch,

        /// <summary>
        /// An attempt to read or write a cluster property failed when that cluster’s Cicode was restarting.
        /// </summary>
        PropertyNotReady,

        /// <summary>
        /// The property, function argument or function return value’s data type does not match or could not be coerced to match the expected value’s type.
        /// </summary>
        CicodeTypeMismatch,

        /// <summary>
        /// The value being converted from one data type to another cannot be represented in the target data type.
        /// </summary>
        InvalidDataConversion,

        /// <summary>
        /// No longer used; reserved this error number to avoid contention
        /// </summary>
        [System.Obsolete("No longer used; reserved this error number to avoid contention")]
        NoTimeServerAddress,

        /// <summary>
        /// Re-enter password and specify if required
        /// </summary>
        InvalidPassword,

        /// <summary>
        /// Failed to load security DLL, project will terminate.
        /// </summary>
        AuthLoadSecurityLibrary,

        /// <summary>
        /// Authenticating new user.
        /// </summary>
        AuthPending,

        /// <summary>
        /// User authentication failed, on Web Client computer the Security DLL return FALSE on call to AccessPasswordValid.
        /// </summary>
        AuthFailed,

        /// <summary>
        /// Attempt to login with "lost" login ID.
        /// </summary>
        AuthSessionNoExist,

        /// <summary>
        /// Attempt to login with Required Role not configured on the Web Client.
        /// </summary>
        AuthRoleCheck,

        /// <summary>
        /// User has not been assigned a Security Level from the list of Security Levels loaded on the Web Client.
        /// </summary>
        AuthNoLinkedRole,

        /// <summary>
        /// Error initializing security services.
        /// </summary>
        AuthAcquireCredential,

        /// <summary>
        /// Security services failed to build authentication token.
        /// </summary>
        AuthAcquireToken,

        /// <summary>
        /// Security services failed to encrypt authentication token.
        /// </summary>
        AuthEncrypt,

        /// <summary>
        /// Failed to decryption server response.
        /// </summary>
        AuthDecrypt,

        /// <summary>
        /// Attempted to open a database SQL Table for which the named (*.DBF) file does not exist.
        /// </summary>
        TableNotExist,

        /// <summary>
        /// Attempted to write a record with a data size other than that defined for the table.
        /// </summary>
        RecordSizeMismatch,

        /// <summary>
        /// Re-authentication failed using current user from Security Service provider.
        /// </summary>
        LogOffDefaultUser,

        /// <summary>
        /// Data sent to Cluster Agent upon completion of tag resolution is corrupt.
        /// </summary>
        InvalidTagData,

        /// <summary>
        /// Attempt to call RDB reload when there is already an existing reload in progress.
        /// </summary>
        RdbReloadBusy,

        /// <summary>
        /// RDB session id not found in RDB reload information, caller did not call RDB reload begin before calling this function.
        /// </summary>
        RdbInvalidSession,

        /// <summary>
        /// Data has been submitted to a cluster so that the cluster's tag subscription list is open and so tag information is
        /// available but the cluster hasn't yet resolved the subscription list sufficiently to start monitoring data changes on tags.
        /// This can occur only during system start-up and should not occur after the system has been running for a short period.
        /// Retry the command that generated this error.
        /// </summary>
        SubscriptionPendingInitial,

        /// <summary>
        /// Problem with CCL of a Web Client or Secure Web Client, or security level of a user logged in on a Web Client.
        /// </summary>
        CicodeLibraryMismatch,

        /// <summary>
        /// This happens only if the test phone number is the same with the destination phone number.
        /// </summary>
        DialLineError,

        /// <summary>
        /// This error message will be displayed at login time, security DLL may check for insufficient disk space at login time.
        /// </summary>
        LowDiskSpace,

        /// <summary>
        /// Error occurred accessing remote server.
        /// </summary>
        Timeout = 512,

        /// <summary>
        /// User does not have permission to access this folder - User Management functions related to the design, configuration and management of your system.
        /// </summary>
        AccessDenied,

        /// <summary>
        /// View Only server does not allow login
        /// </summary>
        NoLogOnViewOnly,

        /// <summary>
        /// Alarm bit set called with wrong ID.
        /// </summary>
        IdMismatch,

        /// <summary>
        /// Alarm timestamp is out of the range already contained on the specified alarm, for example trying to put a TripTime before its BaseTime.
        /// </summary>
        AlarmTimeConflict,

        /// <summary>
        /// User attempted to open a page that is currently layed out for page printing.
        /// </summary>
        PageLocked,

        /// <summary>
        /// More arguments than this function supports passed to Citect function.
        /// </summary>
        CicodeTooManyArguments,

        /// <summary>
        /// Server not responding, function aborted.
        /// </summary>
        CicodeRpcInterrupted,

        /// <summary>
        /// Alarm category does not exist for the specified alarm type and cluster.
        /// </summary>
        AlarmCategoryInvalid,

        /// <summary>
        /// The requested DataBrowse object no longer exists in the RDB
        /// </summary>
        DataBrowseRecordDeleted,

        /// <summary>
        /// The trend archive of an old version is incompatible with the current proj
        /// </summary>
        TrendArchiveIncompatible,

        /// <summary>
        /// Specified alarm priority is invalid for the specified alarm type and cluster.
        /// </summary>
        AlarmCategoryPriorityInvalid,

        /// <summary>
        /// Ctapi321.dll has received a break character from COM port.
        /// </summary>
        ComBreakWarning,

        /// <summary>
        /// No data available to read past history of unknown duration, because the architecture is sado
        /// </summary>
        UncertainLastUsable,

        /// <summary>
        /// Failure to authenticate login for a server to cluster communication
        /// </summary>
        TranAuthFailed,

        /// <summary>
        /// Memory db is nearing full size and is removing old events. No restart needed!
        /// </summary>
        HighWatermarkReached,

        /// <summary>
        /// Failed to update page - no longer used
        /// </summary>
        ReducedResizePageSize,

        /// <summary>
        /// No event received after the wait time had expired.
        /// </summary>
        CicodeTooFewArguments,

        /// <summary>
        /// The function requires pointer arguments to be not null but one was missing.
        /// </summary>
        NullPointerArgument,

        /// <summary>
        /// The system has ignored a deprecated parameter
        /// </summary>
        DeprecatedParameter,

        /// <summary>
        /// If request tags are taking too long to resolve
        /// </summary>
        TagResolveTimeout,

        /// <summary>
        /// To reserve a range for NetBios Errors
        /// </summary>
        NetBiosOffset = 1024,

        /// <summary>
        /// Netbios attempt to process your request is limited to the network card's resources or your requested number of sessions exceeds the maximum permittable - User License Violation - Server Memory Allocation Failure - No network card. Please install a network card.
        /// </summary>
        NetBiosEndOffset = 1279,

        /// <summary>
        /// To reserve a range for Socket Errors
        /// Socket to use Citect, Internal Socket errors
        /// Occurs when attempting to send more that 8K of data over a socket connectio
        /// </summary>
        SocketOffset = 1280,

        /// <summary>
        /// To reserve a range for Socket Errors
        /// </summary>
        SocketEndOffset = 1535,

    }
}
