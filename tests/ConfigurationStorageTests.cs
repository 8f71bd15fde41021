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
    /// The storage path comes from 003's Settings.ConfigStoragePath and is read once, when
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
            connector.InputSource = InputSource.All;
            connector.UpdateEventIntervalInMinute = 7;
            var hcal = HcalSetting.CreateDefault();
            hcal.Host = "historian";
            hcal.Password = "pw";
            hcal.Port = 1234;
            hcal.StoreForwardDurationInSecond = 90;
            var ctapi = CtapiSetting.CreateDefault();
            ctapi.Host = "scada";
            ctapi.UserName = "user";
            ctapi.EventsAcquisition = true;
            Assert.True(ConfigurationRepository.WriteConfig(connector));
            Assert.True(ConfigurationRepository.WriteConfig(hcal));
            Assert.True(ConfigurationRepository.WriteConfig(ctapi));

            var readConnector = ConfigurationRepository.ReadConfig<ConnectorSetting>();
            Assert.Equal(3, readConnector.UpdateIntervalInMinute);
            Assert.Equal("Cluster1", readConnector.ClusterSelection);
            Assert.Equal(InputSource.All, readConnector.InputSource);
            Assert.Equal(7, readConnector.UpdateEventIntervalInMinute);
            Assert.Equal(connector.DataFolderPath, readConnector.DataFolderPath);
            var readHcal = ConfigurationRepository.ReadConfig<HcalSetting>();
            Assert.Equal("historian", readHcal.Host);
            Assert.Equal("pw", readHcal.Password);
            Assert.Equal((ushort)1234, readHcal.Port);
            Assert.Equal(90u, readHcal.StoreForwardDurationInSecond);
            var readCtapi = ConfigurationRepository.ReadConfig<CtapiSetting>();
            Assert.Equal("scada", readCtapi.Host);
            Assert.Equal("user", readCtapi.UserName);
            Assert.True(readCtapi.EventsAcquisition);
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
