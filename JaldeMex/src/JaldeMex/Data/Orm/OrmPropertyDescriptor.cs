using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace JaldeMex.Data.Orm
{
  /// <summary>
  /// Describes how one property of a record class maps to a field of the data store.
  /// </summary>
  public sealed class OrmPropertyDescriptor
  {
    internal OrmPropertyDescriptor(PropertyInfo property)
    {
      Name = property.Name;
      Alias = property.GetCustomAttribute<AliasAttribute>()?.Name;
      IsKey = property.IsDefined(typeof(KeyAttribute));
      MinimumVersion = property.GetCustomAttribute<MinimumVersionAttribute>()?.Version;
      TimeConversion = property.GetCustomAttribute<TimeConversionAttribute>();
      PropertyType = property.PropertyType;
      GetterMethod = property.GetGetMethod();
      SetterMethod = property.GetSetMethod();
    }

    public string Name { get; private set; }

    public string Alias { get; private set; }

    /// <summary>
    /// Gets the field name: the alias when one is set, otherwise the property name.
    /// </summary>
    public string DataStoreName
    {
      get { return string.IsNullOrEmpty(Alias) ? Name : Alias; }
    }

    public bool IsKey { get; private set; }

    /// <summary>
    /// Gets the first data store version that has the field, or null when every version has it.
    /// </summary>
    public Version MinimumVersion { get; private set; }

    /// <summary>
    /// Gets the conversion of a time read from several fields, or null.
    /// </summary>
    public TimeConversionAttribute TimeConversion { get; private set; }

    /// <summary>
    /// Gets the fields that the value is read from: those of <see cref="TimeConversion" />, or
    /// <see cref="DataStoreName" />.
    /// </summary>
    public IReadOnlyList<string> FieldNames
    {
      get { return TimeConversion?.FieldNames ?? new[] { DataStoreName }; }
    }

    public Type PropertyType { get; private set; }

    public MethodInfo GetterMethod { get; private set; }

    public MethodInfo SetterMethod { get; private set; }
  }
}
