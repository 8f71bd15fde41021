// Stand-in for the Wonderware historian client API (ArchestrA): keeps tags in memory and appends
// written values and events to text files. Not the real client. This file stands in for the
// ArchestrA host logger.
using System;

namespace ArchestrA
{
    /// <summary>
    /// Stand-in for the ArchestrA host logger: writes each line to standard error.
    /// </summary>
    public static class HostLogger
    {
        private static readonly object sync = new object();

        /// <summary>
        /// Writes one line to standard error. Safe to call from any thread.
        /// </summary>
        public static void Log(string message)
        {
            lock (sync)
            {
                Console.Error.WriteLine(message);
            }
        }
    }
}
