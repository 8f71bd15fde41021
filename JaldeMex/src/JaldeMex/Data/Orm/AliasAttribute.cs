/*
 * Defines an attribute that attaches a single name string to a class or property.
 */
using System;

namespace JaldeMex.Data.Orm
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
  public sealed class AliasAttribute : Attribute
  {
    public string Name { get; private set; }
    
    /// <summary>
    /// The name is stored unchecked, so null or empty values are kept as given.
    /// </summary>
    public AliasAttribute(string name)
    {
      Name = name;
    }
  }
}
