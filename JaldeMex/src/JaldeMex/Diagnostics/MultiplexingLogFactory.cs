using System;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.Collections.Generic;
using JaldeMex.Properties;

namespace JaldeMex.Diagnostics
{
    /// <summary>
    /// Accepts a list of <see cref="ILogFactory" /> and uses them to generate instances of the <see cref="ILogger" /> interface.
    /// </summary>
    public class MultiplexingLogFactory : ILogFactory
    {
        private IDictionary<string, ILogFactory> factories;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiplexingLogFactory"/> class.
        /// </summary>
        /// <param name="factories">The log factories.</param>
        public MultiplexingLogFactory(IDictionary<string, ILogFactory> factories)
        {
            // An empty dictionary is rejected because MultiplexingLogger refuses an empty set of
            // loggers.
            ThrowHelper.ThrowIfArgumentNullOrEmpty(factories, "factories");
            // Keys are checked for blank names, then values for null, then for duplicates; the
            // first failing check decides which message the ArgumentException carries.
            ThrowHelper.ThrowArgumentException(factories.Keys.Any(string.IsNullOrWhiteSpace), "factories", Resource.Exception_MultiplexingFactory_FactoryNameBlank);
            ThrowHelper.ThrowArgumentException(factories.Values.Any(f => f == null), "factories", Resource.Exception_MultiplexingFactory_FactoryNull);
            // Dictionary keys are already unique under the dictionary's comparer; this check
            // applies its own rule for duplicates, which may differ from that comparer.
            ThrowHelper.ThrowArgumentException(factories.Keys.AreAnyDuplicates(), "factories", Resource.Exception_MultiplexingFactory_FactoryNameNotUnique);

            // The dictionary is kept by reference, so later changes the caller makes to it affect
            // loggers built afterwards and can also break the checks above.
            this.factories = factories;
        }

        /// <summary>
        /// Returns an <see cref="ILogger" /> using the fully qualified type name of the given type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The logger.</returns>
        public ILogger GetLogger(Type type)
        {
            // A new set of child loggers, and a new wrapper, is built on every call, one per named
            // factory, keeping the factory names as keys.
            var loggers = factories.ToDictionary(f => f.Key, f => f.Value.GetLogger(type));
            return new MultiplexingLogger(loggers);
        }

        /// <summary>
        /// Gets the logger using the specified name.
        /// </summary>
        /// <param name="name">The name of the logger.</param>
        /// <returns>The <see cref="ILogger" />.</returns>
        public ILogger GetLogger(string name)
        {
            var loggers = factories.ToDictionary(f => f.Key, f => f.Value.GetLogger(name));
            return new MultiplexingLogger(loggers);
        }
    }
}
