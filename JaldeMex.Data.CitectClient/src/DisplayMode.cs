namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Defines the Enum values for display mode.
    /// </summary>
    public enum DisplayMode
    {
        /// <summary>
        /// Used for Citect Display Client OS.
        /// </summary>
        DisplayClient,
        
        /// <summary>
        /// Used for Historian Web Client OS.
        /// </summary>
        HistorianWebClient,
        
        /// <summary>
        /// Used for Citect Web Client OS.
        /// </summary>
        CitectWebClient,
        
        /// <summary>
        ///  For server; no display.
        /// </summary>
        None
    }
}
