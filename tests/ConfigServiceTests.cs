using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using JaldeMex.HistorianConnector;
using JaldeMex.HistorianConnector.Host;
using Xunit;

namespace JaldeMex.Tests
{
    /// <summary>
    /// The connector service as a client sees it: the host's ConfigService on a free localhost
    /// port, reached through a duplex channel.
    /// </summary>
    public class ConfigServiceTests
    {
        private sealed class Callback : IConfigServiceCallback
        {
            public readonly System.Collections.Concurrent.ConcurrentQueue<ActivityNotificationEventArgs> Received = new System.Collections.Concurrent.ConcurrentQueue<ActivityNotificationEventArgs>();

            public void Notify(ActivityNotificationEventArgs eventArgs)
            {
                Received.Enqueue(eventArgs);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void WriteThenReadConfigRoundTripsAndABlankKeyFaults()
        {
            ConfigStorageForTests.UseTemporaryFile();
            using (var host = new IHCApplicationHost(FreePort()))
            {
                host.Open();
                var factory = new DuplexChannelFactory<IConfigServiceContract>(new InstanceContext(new Callback()), new NetTcpBinding(SecurityMode.None), new EndpointAddress(host.Address));
                var client = factory.CreateChannel();
                Assert.True(client.WriteConfig("Test.Key", "value 1"));
                Assert.Equal("value 1", client.ReadConfig("Test.Key"));
                Assert.ThrowsAny<FaultException>(() => client.ReadConfig(" "));
                factory.Abort();
            }
        }
    }
}
