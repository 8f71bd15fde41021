using System;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Conversions of the client's enumerations.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>Returns the name of an enumeration value.</summary>
        public static string GetName<T>(this T value) where T : struct
        {
            return Enum.GetName(typeof(T), value);
        }

        /// <summary>Returns the runtime component that serves the server type.</summary>
        public static CitectRuntimeComponent ToCitectServerComponent(this CitectServerType serverType)
        {
            switch (serverType)
            {
                case CitectServerType.Alarm:
                    return CitectRuntimeComponent.Alarm;
                case CitectServerType.Trend:
                    return CitectRuntimeComponent.Trend;
                default:
                    return CitectRuntimeComponent.Report;
            }
        }
    }
}
