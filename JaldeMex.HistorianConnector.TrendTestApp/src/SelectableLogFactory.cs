/*
 * Hands out loggers whose target can be switched at run time among several named ILogFactory
 * instances. The factory keeps a case-insensitive copy of the name-to-factory map and shares that
 * copy with each SelectableLogger it creates. SelectLogger changes the factory used for new
 * loggers and raises Changed, to which each logger created here subscribed, so existing loggers
 * switch as well. AddFactory writes into the shared map, which lets loggers reach a factory
 * registered after they were built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.Diagnostics;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    public class SelectableLogFactory : ILogFactory
    {
        private readonly IDictionary<string, ILogFactory> factories;

        private readonly List<SelectableLogger> loggers =
            new List<SelectableLogger>();

        private ILogFactory currentFactory;

        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Globalization",
            "CA1303:Do not pass literals as localized parameters",
            MessageId = "JaldeMex.ThrowHelper.ThrowArgumentException(System.Boolean,System.String,System.String)",
            Justification = "Should be invariant")]
        public SelectableLogFactory(
            IDictionary<string, ILogFactory> factories,
            string defaultFactoryName)
        {
            ThrowHelper.ThrowIfArgumentNullOrEmpty(
                factories,
                "factories");

            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(
                defaultFactoryName,
                "defaultFactoryName");

            ThrowHelper.ThrowArgumentException(
                factories.Count < 1,
                "factories",
                "You must provide at least one factory");

            // Copies the map with case-insensitive keys. Two input keys that differ only in case
            // make ToDictionary throw ArgumentException.
            this.factories = factories.ToDictionary(
                k => k.Key,
                v => v.Value,
                StringComparer.OrdinalIgnoreCase);

            // An unknown default name is not an error. The first entry the dictionary enumerates
            // becomes current instead.
            if (!this.factories.TryGetValue(
                defaultFactoryName,
                out this.currentFactory))
            {
                this.currentFactory = this.factories.First().Value;
            }
        }

        /// <summary>
        /// A delegate property, not an event. Each SelectableLogger adds its handler with += in its
        /// constructor.
        /// </summary>
        internal EventHandler<SelectableLoggerEventArgs> Changed { get; set; }

        public ILogger GetLogger(Type type)
        {
            ThrowHelper.ThrowIfArgumentNull(
                type,
                "type");

            return this.GetLogger(type.Name);
        }

        public ILogger GetLogger(string name)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(
                name,
                "name");

            // The new logger starts on whichever factory is current at this moment.
            ILogger initialLogger = this.currentFactory.GetLogger(name);

            SelectableLogger logger =
                new SelectableLogger(
                    this,
                    this.factories,
                    initialLogger,
                    name);

            this.loggers.Add(logger);

            return logger;
        }

        /// <summary>
        /// Registers a named factory; loggers already handed out switch to it on the next
        /// SelectLogger naming it.
        /// </summary>
        public void AddFactory(string factoryName, ILogFactory factory)
        {
            // Replacing an existing name does not refresh loggers that already cached a logger
            // from the old factory under that name.
            this.factories[factoryName] = factory;
        }

        public void SelectLogger(string factoryName)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(
                factoryName,
                "factoryName");

            ILogFactory factory;

            // An unknown name is ignored: the current factory stays in place and Changed is not
            // raised.
            if (this.factories.TryGetValue(factoryName, out factory))
            {
                this.currentFactory = factory;

                if (this.Changed != null)
                {
                    this.Changed(
                        this,
                        new SelectableLoggerEventArgs(factoryName));
                }
            }
        }
    }
}
