using System;

namespace JaldeMex.Data.Orm
{
  /// <summary>
  /// Marks a property whose field exists only from the given data store version on.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
  public sealed class MinimumVersionAttribute : Attribute
  {
    public Version Version { get; private set; }

    public MinimumVersionAttribute(int major, int minor)
    {
      Version = new Version(major, minor);
    }
  }
}
