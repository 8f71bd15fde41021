using System;
using System.IO;

namespace JaldeMex.Tests
{
    /// <summary>
    /// Points the configuration store at one temporary file for the whole test run, before
    /// ConfigurationRepository is first used (its storage path is read once).
    /// </summary>
    internal static class ConfigStorageForTests
    {
        private static readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Configuration.sqlite");

        public static void UseTemporaryFile()
        {
            JaldeMex.HistorianConnector.Properties.Settings.Default["ConfigStoragePath"] = path;
        }
    }
}
