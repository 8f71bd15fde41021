using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using JaldeMex.HistorianConnector;
using JaldeMex.HistorianConnector.Host;
using JaldeMex.Tests.Support;
using Xunit;

namespace JaldeMex.Tests
{
    /// <summary>
    /// The connector service as a client sees it: the host's ConfigService on a free localhost
    /// port, reached through a duplex channel.
    /// </summary>
    public class ConfigServiceTests
    {
        public ConfigServiceTests()
        {
            ConfigStorage.UseTemporaryStore();
        }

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
        public void HostProgramListensUntilEnter()
        {
            // The README's start command: the host in the build output, under Mono, on the port of
            // its IHCApplicationHost.exe.config (8731).
            var start = new System.Diagnostics.ProcessStartInfo("mono", "IHCApplicationHost.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                Assert.StartsWith("Listening on net.tcp://localhost:8731/ConfigService", process.StandardOutput.ReadLine());
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, 8731);
                }

                process.StandardInput.WriteLine();
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void WriteThenReadConfigRoundTripsAndABlankKeyFaults()
        {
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
