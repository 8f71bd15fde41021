using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace JaldeMex.Data.Orm
{
  /// <summary>
  /// Maps record classes to and from data readers by way of their type descriptors.
  /// </summary>
  public static class OrmExtensions
  {
    private static readonly ConcurrentDictionary<Type, OrmTypeDescriptor> descriptors = new ConcurrentDictionary<Type, OrmTypeDescriptor>();

    /// <summary>
    /// Returns true for a type that is read from a single field, such as a string, date, time or number.
    /// </summary>
    public static bool IsScalar<T>()
    {
      var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
      return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
             || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
    }

    public static OrmTypeDescriptor GetTypeDescriptor(this Type type)
    {
      return descriptors.GetOrAdd(type, t => new OrmTypeDescriptor(t));
    }

    /// <summary>
    /// Creates one record for each row, setting the properties whose field names match the reader's columns.
    /// </summary>
    public static IReadOnlyCollection<T> ConvertToList<T>(this IDataReader reader, IFormatProvider culture, int? top = null) where T : new()
    {
      var properties = typeof(T).GetTypeDescriptor().Properties.Where(p => p.SetterMethod != null)
                                .ToDictionary(p => p.DataStoreName, StringComparer.OrdinalIgnoreCase);
      var result = new List<T>();
      while ((top == null || result.Count < top) && reader.Read())
      {
        var item = new T();
        for (var i = 0; i < reader.FieldCount; i++)
        {
          if (properties.TryGetValue(reader.GetName(i), out var property) && !reader.IsDBNull(i))
          {
            property.SetterMethod.Invoke(item, new[] { ConvertValue(reader.GetValue(i), property.PropertyType, culture) });
          }
        }
        result.Add(item);
      }
      return result;
    }

    /// <summary>
    /// Reads the first column of every row.
    /// </summary>
    public static IReadOnlyCollection<T> Column<T>(this IDataReader reader, IFormatProvider culture)
    {
      var result = new List<T>();
      while (reader.Read())
      {
        result.Add(reader.IsDBNull(0) ? default(T) : (T)ConvertValue(reader.GetValue(0), typeof(T), culture));
      }
      return result;
    }

    private static object ConvertValue(object value, Type type, IFormatProvider culture)
    {
      type = Nullable.GetUnderlyingType(type) ?? type;
      if (type.IsInstanceOfType(value)) { return value; }
      var text = value as string;
      if (text != null)
      {
        if (type.IsEnum) { return Enum.Parse(type, text, true); }
        if (type == typeof(bool) && int.TryParse(text, out var number)) { return number != 0; }
        if (type == typeof(DateTimeOffset)) { return DateTimeOffset.Parse(text, culture); }
        if (type == typeof(TimeSpan)) { return TimeSpan.Parse(text, culture); }
        if (type == typeof(Guid)) { return Guid.Parse(text); }
      }
      return Convert.ChangeType(value, type, culture);
    }
  }
}
