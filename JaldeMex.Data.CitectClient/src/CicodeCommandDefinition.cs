using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Text;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Represents a Cicode command definition used to generate a Cicode function call.
    /// </summary>
    public class CicodeCommandDefinition
    {
        /// <summary>
        /// Null when no arguments were given; BuildCommand then emits an empty argument list.
        /// </summary>
        private readonly IConvertible[] parameters;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CicodeCommandDefinition"/> class.
        /// </summary>
        /// <param name="commandName">Name of the command.</param>
        /// <param name="args">The arguments to supply to the command.</param>
        public CicodeCommandDefinition(string commandName, IEnumerable<IConvertible> args)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(commandName, "CommandName");
            Contract.EndContractBlock();

            CommandName = commandName;
            parameters = (args != null) ? args.ToArray() : null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CicodeCommandDefinition"/> class.
        /// </summary>
        /// <param name="commandName">Name of the command.</param>
        public CicodeCommandDefinition(string commandName) : this(commandName, null)
        {
        }

        /// <summary>
        /// Gets the cicode command name.
        /// </summary>
        /// <value>
        /// The cicode command name.
        /// </value>
        public string CommandName { get; private set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public IReadOnlyCollection<IConvertible> Parameters { get { return parameters; } }

        /// <summary>
        /// Builds the full cicode command string.
        /// </summary>     
        /// <returns>Command string</returns>
        public virtual string BuildCommand()
        {
            var paramStr = new StringBuilder();

            if (parameters == null)
            {
                return CommandName + "(" + paramStr + ")";
            }

            for (int i = 0; i < parameters.Count(); i++)
            {
                if (i > 0)
                {
                    paramStr.Append(",");
                }

                if (parameters[i] != null)
                {
                    if (parameters[i].GetTypeCode() == TypeCode.String)
                    {
                        // Carets are doubled before quotes are escaped; reversing the order would
                        // double the caret just added before each quote. Example: a"b^ becomes
                        // "a^"b^^".
                        var escaped = parameters[i].ToString(CultureInfo.InvariantCulture).Replace("^", "^^").Replace("\"", "^\"");
                        paramStr.Append(string.Format(CultureInfo.InvariantCulture, "\"{0}\"", escaped));
                    }
                    else
                    {
                        paramStr.Append(parameters[i].ToString(CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    // A null argument leaves an empty slot, e.g. Foo(1,,"x"), keeping later
                    // arguments in position.
                    paramStr.Append(string.Empty);
                }
            }
            return CommandName + "(" + paramStr + ")";
        }
    }
}
