using System;
using JaldeMex.HistorianConnector;
using JaldeMex.HistorianConnector.Contracts;
using JaldeMex.Tests.Support;
using Xunit;

namespace JaldeMex.Tests
{
    /// <summary>
    /// Configuration storage: ConfigurationRepository over SecureConfigurationStorageProvider and
    /// the SQLite store.
    /// </summary>
    /// <remarks>
    /// The storage path comes from JaldeMex.HistorianConnector's Settings.ConfigStoragePath and is read once, when
    /// ConfigurationRepository is first touched. The constructor therefore calls
    /// <see cref="ConfigStorage.UseTemporaryStore" />, which sets it once per process to one
    /// temporary file; any other test class that uses ConfigurationRepository (or ConfigService)
    /// must do the same in its constructor. Keys are unique per test, as the file is shared.
    /// </remarks>
    public class ConfigurationStorageTests
    {
        private readonly string storagePath;

        public ConfigurationStorageTests()
        {
            this.storagePath = ConfigStorage.UseTemporaryStore();
        }

        [Fact]
        public void SettingsAndKeysRoundTripEncrypted()
        {
            var key = "Test.Key." + Guid.NewGuid();
            Assert.True(ConfigurationRepository.WriteConfig(key, "first value"));
            Assert.True(ConfigurationRepository.WriteConfig(key, "plain secret"));
            Assert.Equal("plain secret", ConfigurationRepository.ReadConfig(key));

            // The store is the temporary file, and what it holds under the key is not the plain text.
            Assert.True(System.IO.File.Exists(this.storagePath));
            var stored = new ConfigurationStorageProvider(this.storagePath).ReadConfig(key);
            Assert.False(string.IsNullOrEmpty(stored));
            Assert.DoesNotContain("plain secret", stored);

            var connector = ConnectorSetting.CreateDefault();
            connector.UpdateIntervalInMinute = 3;
            connector.ClusterSelection = "Cluster1";
            connector.InputSource = JaldeMex.HistorianConnector.Contracts.InputSource.All;
            connector.UpdateEventIntervalInMinute = 7;
            Assert.True(ConfigurationRepository.WriteConfig(connector));

            var readConnector = ConfigurationRepository.ReadConfig<ConnectorSetting>();
            Assert.Equal(3, readConnector.UpdateIntervalInMinute);
            Assert.Equal("Cluster1", readConnector.ClusterSelection);
            Assert.Equal(JaldeMex.HistorianConnector.Contracts.InputSource.All, readConnector.InputSource);
            Assert.Equal(7, readConnector.UpdateEventIntervalInMinute);
            Assert.Equal(connector.DataFolderPath, readConnector.DataFolderPath);
        }

        [Fact]
        public void UnknownKeyReadsNullAndBlankKeyIsRefused()
        {
            Assert.Null(ConfigurationRepository.ReadConfig("Unknown." + Guid.NewGuid()));
            Assert.Throws<ArgumentException>(() => ConfigurationRepository.ReadConfig(" "));
            Assert.Throws<ArgumentException>(() => ConfigurationRepository.WriteConfig(string.Empty, "value"));
        }
    }
}
