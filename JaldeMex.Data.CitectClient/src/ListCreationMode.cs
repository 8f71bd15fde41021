namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Defines opening list modes used by <see cref="ICitectConnection.CreateNewList(ListCreationMode)"/>
    /// </summary>
    public enum ListCreationMode
    {
        /// <summary>
        /// Attempt to create Event based list, may fall back upon Lightweight if older cluster.
        /// </summary>
        Event,

        /// <summary>
        /// Force the list to be of the Lightweight type, even if cluster supports Event list.
        /// </summary>
        Lightweight
    }
}
