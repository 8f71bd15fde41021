// Small replacement for the ServiceStack OrmLite/DataAnnotations members this project calls, over
// Mono.Data.Sqlite; written from the callers (JaldeMex.HistorianConnector and its Citect part). Not the real ServiceStack.
namespace ServiceStack.DataAnnotations
{
    using System;

    /// <summary>
    /// Names the table of a class or the column of a property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class AliasAttribute : Attribute
    {
        public AliasAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Marks the primary key column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks an integer key that SQLite assigns on insert; the column is left out of INSERT.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AutoIncrementAttribute : Attribute
    {
    }

    /// <summary>
    /// Asks for an index on the column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IndexAttribute : Attribute
    {
    }

    /// <summary>
    /// Gives the declared length of a text column (cosmetic: SQLite does not enforce it).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StringLengthAttribute : Attribute
    {
        public StringLengthAttribute(int maximumLength)
        {
            this.MaximumLength = maximumLength;
        }

        public int MaximumLength { get; private set; }
    }

    /// <summary>
    /// Names the table a column refers to. Cosmetic: no FOREIGN KEY clause is written, so rows
    /// that refer to a deleted row are kept.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReferencesAttribute : Attribute
    {
        public ReferencesAttribute(Type type)
        {
            this.Type = type;
        }

        public Type Type { get; private set; }
    }

    /// <summary>
    /// Leaves a property out of the table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreAttribute : Attribute
    {
    }
}
