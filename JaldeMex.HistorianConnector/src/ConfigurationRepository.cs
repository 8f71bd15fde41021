namespace JaldeMex.HistorianConnector
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Manages the configuration for the Service
    /// </summary>
    public static class ConfigurationRepository
    {
        /// <summary>
        /// The storage path for configuration directory.
        /// </summary>
        private static readonly string storagePath = Path.Combine(global::JaldeMex.Contracts.Paths.ConfigurationFolder, HistorianConnector.Properties.Settings.Default.ConfigStoragePath);

        /// <summary>
        /// The storage provider to use for configuration.
        /// </summary>
        private static readonly IConfigurationStorageProvider storageProvider = new SecureConfigurationStorageProvider(new ConfigurationStorageProvider(storagePath));

        /// <summary>
        /// Reads a configuration from storage.
        /// </summary>
        /// <param name="key">The key to retrieve.</param>
        /// <returns>The stored configuration value or <c>null</c> if there is no configuration value stored.</returns>
        public static string ReadConfig(string key)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(key, "key");

            return storageProvider.ReadConfig(key);
        }

        /// <summary>
        /// Reads a configuration object from storage.
        /// </summary>
        /// <typeparam name="T">The configuration type to retrieve.</typeparam>
        /// <returns>The stored configuration instance or <c>null</c> if there is no configuration value stored.</returns>
        public static T ReadConfig<T>() where T : class
        {
            // The storage key is derived from the type, so each configuration type has a single
            // stored entry.
            string config = ReadConfig(typeof(T).ToPersistenceKey());

            // A missing or empty stored value is reported as no configuration.
            if (string.IsNullOrEmpty(config))
            {
                return null;
            }

            return config.DeserializeFromString<T>();
        }

        /// <summary>
        /// Writes the configuration to storage.
        /// </summary>
        /// <param name="key">The configuration key.</param>
        /// <param name="value">The configuration value.</param>
        /// <returns><c>true</c> if the configuration was written successfully, otherwise <c>false</c>.</returns>
        public static bool WriteConfig(string key, string value)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(key, "key");

            return storageProvider.WriteConfig(key, value);
        }

        /// <summary>
        /// Writes the configuration to storage.
        /// </summary>
        /// <typeparam name="T">The configuration type to retrieve.</typeparam>
        /// <param name="instance">The configuration value.</param>
        /// <returns><c>true</c> if the configuration was written successfully, otherwise <c>false</c>.</returns>
        public static bool WriteConfig<T>(T instance) where T : class
        {
            ThrowHelper.ThrowIfArgumentNull(instance, "instance");

            // The instance is stored as a serialized string under its type's key.
            return ConfigurationRepository.WriteConfig(typeof(T).ToPersistenceKey(), instance.SerializeToString());
        }
    }
}
