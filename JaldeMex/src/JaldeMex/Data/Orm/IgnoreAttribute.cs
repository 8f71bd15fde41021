using System;

namespace JaldeMex.Data.Orm
{
  /// <summary>
  /// Marks a property that is not read from or written to the data store.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
  public sealed class IgnoreAttribute : Attribute
  {
  }
}
