using System;
using System.IO;
using JaldeMex.HistorianConnector.Properties;

namespace JaldeMex.Tests.Support
{
    /// <summary>
    /// Points JaldeMex.HistorianConnector's configuration store (ConfigurationRepository, and ConfigService through it) at
    /// one temporary SQLite file for the whole test process.
    /// </summary>
    /// <remarks>
    /// ConfigurationRepository reads Settings.Default.ConfigStoragePath once, into static readonly
    /// fields, the first time the class is touched; Path.Combine with an absolute second path
    /// ignores the configuration folder. So <see cref="UseTemporaryStore" /> must run before that
    /// first touch: call it from the constructor of every test class that uses
    /// ConfigurationRepository (directly or through ConfigService), not from the test method.
    /// </remarks>
    internal static class ConfigStorage
    {
        private static readonly object Padlock = new object();

        private static string path;

        /// <summary>
        /// Sets the storage path once per process and returns it; later calls return the same path.
        /// The folder is deleted when the process ends.
        /// </summary>
        public static string UseTemporaryStore()
        {
            lock (Padlock)
            {
                if (path == null)
                {
                    var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    path = Path.Combine(folder, "ConnectorConfiguration.sqlite");
                    Settings.Default["ConfigStoragePath"] = path;
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => DeleteFolder(folder);
                    AppDomain.CurrentDomain.DomainUnload += (s, e) => DeleteFolder(folder);
                }

                return path;
            }
        }

        private static void DeleteFolder(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
