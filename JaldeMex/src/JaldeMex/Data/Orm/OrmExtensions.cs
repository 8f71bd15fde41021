using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
      var properties = typeof(T).GetTypeDescriptor().Properties.Where(p => p.SetterMethod != null).ToList();
      var result = new List<T>();
      while ((top == null || result.Count < top) && reader.Read())
      {
        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < reader.FieldCount; i++)
        {
          row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
        }

        var item = new T();
        foreach (var property in properties)
        {
          var values = property.FieldNames.Select(f => row.TryGetValue(f, out var v) ? v : null).ToList();
          if (values.Any(v => v == null)) { continue; }
          var value = property.TimeConversion != null
            ? property.TimeConversion.Convert(values.Select(v => Convert.ToString(v, culture)).ToList(), culture)
            : ConvertValue(values[0], property.PropertyType, culture);
          property.SetterMethod.Invoke(item, new[] { value });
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
        result.Add(!reader.IsDBNull(0) && ConvertValue(reader.GetValue(0), typeof(T), culture) is T value ? value : default(T));
      }
      return result;
    }

    private static object ConvertValue(object value, Type type, IFormatProvider culture)
    {
      type = Nullable.GetUnderlyingType(type) ?? type;
      var text = Convert.ToString(value, culture);
      // Blank text reads as no value for any type but string, e.g. an empty ENG_ZERO field.
      if (type != typeof(string) && string.IsNullOrWhiteSpace(text)) { return null; }
      if (type.IsInstanceOfType(value)) { return value; }
      if (type.IsEnum) { return Enum.Parse(type, text, true); }
      if (typeof(IConvertible).IsAssignableFrom(type)) { return Convert.ChangeType(value, type, culture); }
      // Other types, such as AlarmQueryValue, read themselves from text.
      return type.GetMethod("Parse", new[] { typeof(string) }).Invoke(null, new object[] { text });
    }
  }
}
