namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Defines an abstraction over Citect connections, RDB readers, and FIND managers
    /// </summary>
    public interface ICitectConnectionFactory
    {
        /// <summary>Gets or sets the connection string.</summary>
        string ConnectionString { get; set; }

        /// <summary>Opens and returns a connection.</summary>
        /// <returns>a connection.</returns>
        ICitectConnection OpenConnection();

        /// <summary>Creates a connection.</summary>
        /// <returns>a connection that has been created.</returns>
        ICitectConnection CreateConnection();

        /// <summary>Creates a connection.</summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>a connection that has been created.</returns>
        ICitectConnection CreateConnection(string connectionString);

        /// <summary>Creates a Citect FIND manager interface.</summary>
        /// <returns>a Citect FIND manager that has been created.</returns>
        ICitectFindManager CreateCitectFindManager();

        /// <summary>Creates a Citect FIND manager.</summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>a Citect FIND manager that has been created.</returns>
        ICitectFindManager CreateCitectFindManager(string connectionString);

        /// <summary>Creates an alarm reader.</summary>
        /// <returns>An alarm reader.</returns>
        IAlarmReader CreateAlarmReader();

        /// <summary>Creates a tag reader.</summary>
        /// <returns>a tag reader that has been created.</returns>
        IRuntimeTagReader CreateRuntimeTagReader();
    }
}
