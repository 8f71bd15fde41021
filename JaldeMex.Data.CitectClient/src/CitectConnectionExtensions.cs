namespace JaldeMex.Data.CitectClient 
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Defines convenience extension methods for the <see cref="ICitectConnection"/> interface. 
    /// </summary>
    public static class CitectConnectionExtensions
    {
        /// <summary>
        /// Executes the specified Cicode command expecting it to 
        /// return a value of type <typeparamref name="T" />.
        /// </summary>
        /// 
        /// <typeparam name="T">The expected return type.</typeparam>
        /// 
        /// <param name="connection">The Citect connection to execute the command on.</param>
        /// <param name="command">Encapsulates the function to execute.</param>
        /// 
        /// <returns>
        /// If execution is successful this method returns the return value of the function otherwise 
        /// it returns the default value for type <typeparamref name="T" />.
        /// </returns>
        public static T ExecuteCicode<T>(this ICitectConnection connection, CicodeCommandDefinition command)
        {
            ThrowHelper.ThrowIfArgumentNull(connection, "connection");
            ThrowHelper.ThrowIfArgumentNull(command, "command");

            // The Cicode result is parsed with the connection's culture rather than the invariant
            // one, so decimal and thousands separators follow the server's locale.
            return ConvertCicodeValue<T>(connection.ExecuteCicode(command), connection.Culture);
        }

        /// <summary>
        /// Attempts to execute the specified Cicode command expecting it to 
        /// return a value of type <typeparamref name="T" />.
        /// </summary>
        /// 
        /// <typeparam name="T">The expected return type.</typeparam>
        /// 
        /// <param name="connection">The Citect connection to execute the command on.</param>
        /// <param name="command">Encapsulates the function to execute.</param>
        /// <param name="result">When this method returns, contains the return value of the function.</param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <paramref name="connection"/> is null.  
        /// -- OR --
        /// <paramref name="command"/> is null.  
        /// </exception>
        /// 
        /// <returns>
        /// True if execution is successful false otherwise.
        /// </returns>
        public static bool TryExecuteCicode<T>(this ICitectConnection connection, CicodeCommandDefinition command, out T result)
        {
            return TryExecuteCicode(connection, command, out result, null);
        }

        /// <summary>
        /// Attempts to execute the specified Cicode command and converts the result using the specified converter function.
        /// </summary>
        /// 
        /// <typeparam name="T">The type to convert the result to.</typeparam>
        /// 
        /// <param name="connection">The Citect connection to execute the command on.</param>
        /// <param name="command">Encapsulates the function to execute.</param>
        /// <param name="converter">A function that defines the conversion.</param>
        /// <param name="result">When this method returns, contains the return value of the function.</param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <paramref name="connection"/> is null.  
        /// -- OR --
        /// <paramref name="command"/> is null.  
        /// </exception>
        /// 
        /// <returns>
        /// True if execution is successful false otherwise.
        /// </returns>
        public static bool TryExecuteCicode<T>(this ICitectConnection connection, CicodeCommandDefinition command, out T result, Func<string, T> converter)
        {
            ThrowHelper.ThrowIfArgumentNull(connection, "connection");
            ThrowHelper.ThrowIfArgumentNull(command, "command");

            var success = false;

            try
            {
                var returnValue = connection.ExecuteCicode(command);
                // A supplied converter replaces the built-in conversion entirely, so the culture
                // and the "0"/"1" handling below are not applied to its input.
                result = converter != null
                    ? converter.Invoke(returnValue)
                    : ConvertCicodeValue<T>(returnValue, connection.Culture);
                success = true;
            }
            catch (Exception ex)
            {
                // Only failures from the server call or a parse failure are turned into a false
                // result; any other exception, including one thrown by a caller-supplied
                // converter, propagates to the caller.
                if (ex is Win32Exception || ex is CitectException || ex is FormatException)
                {
                    // The out parameter must be assigned on every non-throwing path, so a failed
                    // attempt leaves it at the default of T.
                    result = default(T);
                }
                else
                {
                    throw;
                }
            }

            return success;
        }

        private static T ConvertCicodeValue<T>(this string value, IFormatProvider culture)
        {
            // A null or empty result maps to default(T) for every type except string, so an int
            // request yields 0 rather than a FormatException; a string request passes the value
            // through unchanged.
            if (typeof(T) != typeof(string) && string.IsNullOrEmpty(value))
            {
                return default(T);
            }

            // Convert.ChangeType only accepts "True" or "False" for bool, so the numeric forms "0"
            // and "1" are rewritten first; any other text still reaches ChangeType and may throw
            // FormatException.
            if (typeof(T) == typeof(bool))
            {
                switch (value)
                {
                    case "0":
                        value = "false";
                        break;

                    case "1":
                        value = "true";
                        break;
                }
            }

            // Conversion to a type that does not implement IConvertible throws
            // InvalidCastException, which the Try method does not catch.
            return (T)Convert.ChangeType(value, typeof(T), culture);
        }
    }
}
