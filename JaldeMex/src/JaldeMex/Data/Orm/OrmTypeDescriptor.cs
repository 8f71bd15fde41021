using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace JaldeMex.Data.Orm
{
  /// <summary>
  /// Describes how a record class maps to a table: its name and the properties that are not
  /// marked <see cref="IgnoreAttribute" />.
  /// </summary>
  public sealed class OrmTypeDescriptor
  {
    internal OrmTypeDescriptor(Type type)
    {
      Alias = type.GetCustomAttribute<AliasAttribute>()?.Name ?? type.Name;
      Properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                       .Where(p => p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(IgnoreAttribute)))
                       .Select(p => new OrmPropertyDescriptor(p))
                       .ToList();
      DataStoreNames = Properties.SelectMany(p => p.FieldNames).Distinct().ToList();
      KeyNames = Properties.Where(p => p.IsKey).Select(p => p.DataStoreName).ToList();
    }

    /// <summary>
    /// Gets the table name.
    /// </summary>
    public string Alias { get; private set; }

    public IReadOnlyCollection<OrmPropertyDescriptor> Properties { get; private set; }

    public IReadOnlyCollection<string> DataStoreNames { get; private set; }

    public IReadOnlyCollection<string> KeyNames { get; private set; }

    /// <summary>
    /// Returns the field names that a data store of the given version has.
    /// </summary>
    public IReadOnlyCollection<string> GetDataStoreNamesForVersion(Version version)
    {
      return Properties.Where(p => p.MinimumVersion == null || p.MinimumVersion <= version)
                       .SelectMany(p => p.FieldNames)
                       .Distinct()
                       .ToList();
    }
  }
}
