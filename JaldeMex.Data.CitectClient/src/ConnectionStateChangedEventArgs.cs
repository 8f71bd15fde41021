using System;
using System.Data;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Carries the old and new state of a connection for a StateChanged event.
    /// </summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionState OldState { get; set; }

        public ConnectionState NewState { get; set; }
    }
}
