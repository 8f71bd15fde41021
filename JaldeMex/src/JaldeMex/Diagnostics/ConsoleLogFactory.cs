using System;

namespace JaldeMex.Diagnostics
{
    /// <summary>
    /// Creates instances of the <see cref="ConsoleLogger" /> class.
    /// </summary>
    public class ConsoleLogFactory : ILogFactory
    {
        /// <summary>
        /// Returns a console logger named after the fully qualified type name of the given type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The logger.</returns>
        public ILogger GetLogger(Type type)
        {
            return new ConsoleLogger(type.FullName);
        }

        /// <summary>
        /// Gets a console logger using the specified name.
        /// </summary>
        /// <param name="name">The name of the logger.</param>
        /// <returns>The logger.</returns>
        public ILogger GetLogger(string name)
        {
            return new ConsoleLogger(name);
        }
    }
}
