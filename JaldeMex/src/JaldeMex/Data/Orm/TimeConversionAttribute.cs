using System;
using System.Collections.Generic;
using System.Globalization;
using JaldeMex.Properties;

namespace JaldeMex.Data.Orm
{
  /// <summary>
  /// Marks a time property that is read from one or two fields of the data store, converted by
  /// the given method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
  public sealed class TimeConversionAttribute : Attribute
  {
    public TimeConversionMethod Method { get; private set; }

    public IReadOnlyList<string> FieldNames { get; private set; }

    public TimeConversionAttribute(TimeConversionMethod method, params string[] fieldNames)
    {
      // The two-field methods need exactly two field names, the others exactly one.
      var twoFields = method == TimeConversionMethod.SecondsAndMillisSinceUnixEpoch || method == TimeConversionMethod.SeparateDateAndTime;
      ThrowHelper.ThrowArgumentException(twoFields && fieldNames.Length != 2, "fieldNames", Resource.Exception_TimeConversionNeedsTwoFields);
      ThrowHelper.ThrowArgumentException(!twoFields && fieldNames.Length != 1, "fieldNames", Resource.Exception_TimeConversionNeedsOneField);
      Method = method;
      FieldNames = fieldNames;
    }

    /// <summary>
    /// Converts the texts of the fields, in the order of <see cref="FieldNames" />, to a time.
    /// </summary>
    public DateTimeOffset Convert(IReadOnlyList<string> values, IFormatProvider culture)
    {
      switch (Method)
      {
        case TimeConversionMethod.SecondsAndMillisSinceUnixEpoch:
          return DateTimeConverter.DateTimeFromSecondsAndMillis(values[0], values[1], culture);
        case TimeConversionMethod.SecondsSinceUnixEpoch:
          return DateTimeConverter.DateTimeFromSecondsAndMillis(values[0], "0", culture);
        case TimeConversionMethod.SeparateDateAndTime:
          return DateTimeOffset.Parse(values[0] + " " + values[1], culture, DateTimeStyles.AssumeUniversal);
        default:
          return new DateTimeOffset(DateTime.FromFileTimeUtc(long.Parse(values[0], NumberStyles.Integer, culture)));
      }
    }
  }
}
