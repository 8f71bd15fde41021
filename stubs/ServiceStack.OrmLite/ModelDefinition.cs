// Small replacement for the ServiceStack OrmLite/DataAnnotations members this project calls, over
// Mono.Data.Sqlite; written from the callers (JaldeMex.HistorianConnector and its Citect part). Not the real ServiceStack.
namespace ServiceStack.OrmLite
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    using ServiceStack.DataAnnotations;

    /// <summary>
    /// How a record class maps to a table: the table name, its columns and its primary key.
    /// </summary>
    internal sealed class ModelDefinition
    {
        private static readonly ConcurrentDictionary<Type, ModelDefinition> Definitions = new ConcurrentDictionary<Type, ModelDefinition>();

        private readonly ConstructorInfo constructor;

        private ModelDefinition(Type type)
        {
            var alias = type.GetCustomAttribute<AliasAttribute>();
            this.TableName = alias != null ? alias.Name : type.Name;
            this.Fields = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<IgnoreAttribute>() == null)
                .Select(p => new FieldDefinition(p))
                .ToList();

            this.PrimaryKey = this.Fields.FirstOrDefault(f => f.Property.GetCustomAttribute<PrimaryKeyAttribute>() != null);

            // A class without a parameterless constructor (JaldeMex.HistorianConnector's BasicConfig) is made uninitialized.
            this.constructor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            this.Type = type;
        }

        public Type Type { get; private set; }

        public string TableName { get; private set; }

        public IReadOnlyList<FieldDefinition> Fields { get; private set; }

        /// <summary>
        /// Gets the key column, or <c>null</c> when the class has none.
        /// </summary>
        public FieldDefinition PrimaryKey { get; private set; }

        public static ModelDefinition For(Type type)
        {
            return Definitions.GetOrAdd(type, t => new ModelDefinition(t));
        }

        /// <summary>
        /// Finds the field for a column name, ignoring case; <c>null</c> when there is none.
        /// </summary>
        public FieldDefinition FindField(string columnName)
        {
            return this.Fields.FirstOrDefault(f => string.Equals(f.Name, columnName, StringComparison.OrdinalIgnoreCase));
        }

        public FieldDefinition FindFieldByProperty(string propertyName)
        {
            return this.Fields.FirstOrDefault(f => f.Property.Name == propertyName);
        }

        public object CreateInstance()
        {
            return this.constructor != null ? this.constructor.Invoke(null) : FormatterServices.GetUninitializedObject(this.Type);
        }
    }

    /// <summary>
    /// One column: its property, name, declared type and the conversion of its values.
    /// </summary>
    internal sealed class FieldDefinition
    {
        public FieldDefinition(PropertyInfo property)
        {
            this.Property = property;
            var alias = property.GetCustomAttribute<AliasAttribute>();
            this.Name = alias != null ? alias.Name : property.Name;
            this.IsAutoIncrement = property.GetCustomAttribute<AutoIncrementAttribute>() != null;
            this.IsIndexed = property.GetCustomAttribute<IndexAttribute>() != null;

            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == typeof(string))
            {
                var length = property.GetCustomAttribute<StringLengthAttribute>();
                this.ColumnType = length != null ? string.Format(CultureInfo.InvariantCulture, "VARCHAR({0})", length.MaximumLength) : "TEXT";
            }
            else if (type == typeof(int) || type == typeof(long) || type == typeof(bool))
            {
                this.ColumnType = "INTEGER";
            }
            else if (type == typeof(double))
            {
                // Mono.Data.Sqlite reads a column declared REAL as float; DOUBLE reads as double.
                this.ColumnType = "DOUBLE";
            }
            else if (type == typeof(DateTimeOffset))
            {
                this.ColumnType = "TEXT";
            }
            else
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "{0}.{1}: type {2} is not supported.", property.DeclaringType.Name, property.Name, property.PropertyType));
            }
        }

        public PropertyInfo Property { get; private set; }

        public string Name { get; private set; }

        public string ColumnType { get; private set; }

        public bool IsAutoIncrement { get; private set; }

        public bool IsIndexed { get; private set; }

        /// <summary>
        /// Converts a value to what is bound as a parameter: DateTimeOffset as round-trip text
        /// ("o", to the tick, offset kept), bool as 0/1, null as DBNull.
        /// </summary>
        public static object ToDbValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }

            if (value is DateTimeOffset)
            {
                return ((DateTimeOffset)value).ToString("o", CultureInfo.InvariantCulture);
            }

            if (value is bool)
            {
                return (bool)value ? 1L : 0L;
            }

            return value;
        }

        /// <summary>
        /// Converts a value read from SQLite to <paramref name="type" />; NULL gives the default.
        /// </summary>
        public static object FromDbValue(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(DateTimeOffset))
            {
                return DateTimeOffset.ParseExact(Convert.ToString(value, CultureInfo.InvariantCulture), "o", CultureInfo.InvariantCulture, DateTimeStyles.None);
            }

            if (target == typeof(bool))
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }

            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public object GetDbValue(object record)
        {
            return ToDbValue(this.Property.GetValue(record));
        }

        public void SetFromDbValue(object record, object value)
        {
            this.Property.SetValue(record, FromDbValue(value, this.Property.PropertyType));
        }
    }
}
