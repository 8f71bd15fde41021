/*
 * Helpers over IDataErrorInfo that turn its possibly null error strings into a boolean or a string
 * that is never null.
 */
using System;
using System.ComponentModel;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    public static class DataErrorInfoExtensions
    {
        public static bool HasErrors(
            this IDataErrorInfo instance)
        {
            ThrowHelper.ThrowIfArgumentNull(
                instance,
                "instance");

            // True when Error holds any text; null and empty both count as no errors.
            return !String.IsNullOrEmpty(instance.Error);
        }

        /// <summary>
        /// A null result from the implementation becomes String.Empty, so callers never receive
        /// null.
        /// </summary>
        public static string Validate(
            this IDataErrorInfo instance)
        {
            ThrowHelper.ThrowIfArgumentNull(
                instance,
                "instance");

            return instance.Error ?? String.Empty;
        }

        public static string Validate(
            this IDataErrorInfo instance,
            string memberName)
        {
            ThrowHelper.ThrowIfArgumentNull(
                instance,
                "instance");

            return instance[memberName] ?? String.Empty;
        }
    }
}
