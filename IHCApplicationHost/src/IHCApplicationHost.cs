using System;
using System.ServiceModel;
using JaldeMex.HistorianConnector.Host.Properties;

namespace JaldeMex.HistorianConnector.Host
{
    /// <summary>
    /// The connector service's host: creates the connector activity and one
    /// <see cref="ConfigService" /> that controls it, and serves it over net.tcp on localhost.
    /// </summary>
    public sealed class IHCApplicationHost : IDisposable
    {
        private readonly ConnectorActivity activity = new ConnectorActivity();

        private readonly ServiceHost serviceHost;

        public IHCApplicationHost(int port)
        {
            Address = new Uri(string.Format(System.Globalization.CultureInfo.InvariantCulture, "net.tcp://localhost:{0}/ConfigService", port));
            serviceHost = new ServiceHost(new ConfigService(activity));
            serviceHost.AddServiceEndpoint(typeof(IConfigServiceContract), new NetTcpBinding(SecurityMode.None), Address);
        }

        /// <summary>Gets the address the service listens on.</summary>
        public Uri Address { get; private set; }

        public void Open()
        {
            serviceHost.Open();
        }

        /// <summary>Stops the activity and closes the service.</summary>
        public void Dispose()
        {
            activity.StopActivity();
            serviceHost.Close();
        }

        /// <summary>
        /// Serves the configuration service on the port of the settings until Enter is pressed or
        /// the input ends.
        /// </summary>
        public static void Main()
        {
            using (var host = new IHCApplicationHost(Settings.Default.Port))
            {
                host.Open();
                Console.WriteLine("Listening on {0}. Press Enter to stop.", host.Address);
                Console.ReadLine();
            }
        }
    }
}
