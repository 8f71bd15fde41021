/*
 * Extension methods that let an IDbConnection read, insert, update and delete objects of type T.
 * Each public method checks its arguments, creates one command, has private builders fill in its
 * SQL text and parameters, and then executes it. Table and column names come from T's type
 * descriptor (Alias, DataStoreNames, Properties, KeyNames), and identifiers are wrapped in
 * brackets. WHERE clauses come either from key columns or from a predicate lambda. Reads map the
 * reader back to objects, writes return the ExecuteNonQuery count, and InsertAll runs all of its
 * inserts inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using JaldeMex.Collections.Generic;
using JaldeMex.Data.Orm;
using JaldeMex.Properties;

namespace JaldeMex.Data
{
    public static class DbConnectionExtensions
    {
        public static IReadOnlyCollection<T> Read<T>(this IDbConnection connection, CultureInfo culture) where T : new()
        {
            // A null filter means no WHERE clause is added.
            return Read<T>(connection, null, null, culture);
        }

        public static IReadOnlyCollection<T> Read<T>(this IDbConnection connection, Expression<Func<T, bool>> where, CultureInfo culture) where T : new()
        {
            return Read<T>(connection, where, null, culture);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Reviewed and OK")]
        public static IReadOnlyCollection<T> Read<T>(this IDbConnection connection, Expression<Func<T, bool>> where,
            string orderBy, CultureInfo culture) where T : new()
        {
            // Every Read overload ends here; a null top is passed through to ConvertToList
            // unchanged.
            return Read(connection, where, orderBy, culture, null);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Reviewed and OK")]
        public static IReadOnlyCollection<T> Read<T>(this IDbConnection connection, Expression<Func<T, bool>> where,
            string orderBy, CultureInfo culture, int? top) where T : new()
        {
            ThrowHelper.ThrowIfArgumentNull(connection, "connection");
            // A scalar T such as int throws ArgumentException before any command is created;
            // single columns of scalars go through ReadColumn instead.
            ThrowHelper.ThrowArgumentException(OrmExtensions.IsScalar<T>(), "<T>", string.Format(CultureInfo.InvariantCulture, Resource.Exception_TypeMustNotBeScalar, typeof(T)));

            // Every descriptor column is selected in descriptor order, and the same names later
            // form the allowed ORDER BY set.
            var fieldNames = typeof(T).GetTypeDescriptor().DataStoreNames;

            using (var command = connection.CreateCommand())
            {
                command.BuildSelectCommand(fieldNames, where, orderBy);
                // The reader and the command are both disposed as soon as ConvertToList returns,
                // so the result has to be built before then.
                using (var reader = command.ExecuteReader())
                {
                    return reader.ConvertToList<T>(culture, top);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "Reviewed and OK")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Reviewed and OK")]
        public static IReadOnlyCollection<TCol> ReadColumn<T, TCol>(this IDbConnection connection, string fieldName, Expression<Func<T, bool>> where,
            string orderBy, CultureInfo culture) where T : new()
        {
            ThrowHelper.ThrowIfArgumentNull(connection, "connection");
            // The column type must be scalar; the table and filter come from T's descriptor.
            ThrowHelper.ThrowArgumentException(!(OrmExtensions.IsScalar<TCol>()), "fieldName", string.Format(CultureInfo.InvariantCulture, Resource.Exception_TypeMustBeScalar, typeof(TCol)));

            using (var command = connection.CreateCommand())
            {
                // fieldName is quoted as given and is not checked against T's columns, while ORDER
                // BY terms may name it or any of T's columns.
                command.BuildSelectCommand(new[] { fieldName }, where, orderBy);

                using (var reader = command.ExecuteReader())
                {
                    return reader.Column<TCol>(culture);
                }
            }
        }

        public static long Insert<T>(this IDbConnection connection, T item) where T : new()
        {
            ThrowHelper.ThrowIfArgumentNull(connection, "connection");
            ThrowHelper.ThrowArgumentException(OrmExtensions.IsScalar<T>(), "<T>", string.Format(CultureInfo.InvariantCulture, Resource.Exception_TypeMustNotBeScalar, typeof(T)));

            using (var command = connection.CreateCommand())
            {
                // The SQL and the parameters are both named from DataStoreName with spaces
                // removed, so the @FirstName in VALUES lines up with the parameter added for the
                // column "First Name".
                command.BuildInsertCommand<T>(typeof(T).GetTypeDescriptor().Alias);
                command.SetParameters(item);
                // The affected-row count from ExecuteNonQuery is widened to long.
                return command.ExecuteNonQuery();
            }
        }

        public static void InsertAll<T>(this IDbConnection connection, IEnumerable<T> items) where T : new()
        {
            ThrowHelper.ThrowIfArgumentNull(connection, "connection");
            ThrowHelper.ThrowArgumentException(OrmExtensions.IsScalar<T>(), "<T>", string.Format(CultureInfo.InvariantCulture, Resource.Exception_TypeMustNotBeScalar, typeof(T)));
            // A null or empty items sequence is rejected before any transaction is opened.
            ThrowHelper.ThrowIfArgumentNullOrEmpty(items, "items");

            // Declared outside the try so that finally can dispose it when an insert throws.
            IDbTransaction transaction = null;
            try
            {
                using (var command = connection.CreateCommand())
                {
                    // The transaction is started and attached before the first insert, so every
                    // row runs inside it.
                    command.Transaction = transaction = connection.BeginTransaction();
                    command.BuildInsertCommand<T>(typeof(T).GetTypeDescriptor().Alias);
                    // The SQL text is built once and reused; SetParameters clears and re-adds the
                    // parameters for each item, so no row keeps the previous item's values.
                    foreach (var item in items)
                    {
                        command.SetParameters(item);
                        command.ExecuteNonQuery();
                    }
                    // Commit is reached only after every insert has succeeded; if one throws,
                    // finally disposes the transaction without committing it.
                    if (transaction != null) { transaction.Commit(); }
                }
            }
            finally
            {
                if (transaction != null) { transaction.Dispose(); }
            }
        }

        public static long Update<T>(this IDbConnection connection, T item) where T : new()
        {
            // When KeyNames is null or empty, KeyedWhereClauseBuilder falls back to the properties
            // flagged IsKey.
            var keyNames = typeof(T).GetTypeDescriptor().KeyNames;
            return Update(connection, item, keyNames);
        }

        public static long Update<T>(this IDbConnection connection, T item, IReadOnlyCollection<string> keyNames) where T : new()
        {
            ThrowHelper.ThrowIfArgumentNull(connection, "connection");
            var result = 0L;
            using (var command = connection.CreateCommand())
            {
                IDbCommandClauseBuilder setClauseBuilder = new SetClauseBuilder<T>(command, item, keyNames);
                IDbCommandClauseBuilder whereClauseBuilder = new KeyedWhereClauseBuilder<T>(command, item, keyNames);
                // Both builders are bound to this command and built from the same item and key
                // names; BuildUpdateCommand clears the parameters and then runs SET before WHERE.
                command.BuildUpdateCommand<T>(setClauseBuilder, whereClauseBuilder);
                result = command.ExecuteNonQuery();
            }
            return result;
        }

        public static long Update<T>(this IDbConnection connection, T item, Expression<Func<T, bool>> where) where T : new()
        {
            ThrowHelper.ThrowIfArgumentNull(connection, "connection");
            var result = 0L;
            using (var command = connection.CreateCommand())
            {
                // No key names are given to the SET builder here, and the filter comes from the
                // lambda, whose parameters use the @wp prefix.
                IDbCommandClauseBuilder setClauseBuilder = new SetClauseBuilder<T>(command, item, null);
                IDbCommandClauseBuilder whereClauseBuilder = new LambdaWhereClauseBuilder<T>(new DbCommandClauseBuilder<T>(command, "@wp"), where);
                command.BuildUpdateCommand<T>(setClauseBuilder, whereClauseBuilder);
                result = command.ExecuteNonQuery();
            }
            return result;
        }

        public static long Delete<T>(this IDbConnection connection, T item) where T : new()
        {
            return Delete(connection, item, typeof (T).GetTypeDescriptor().KeyNames);
        }

        public static long Delete<T>(this IDbConnection connection, T item, IReadOnlyCollection<string> keyNames) where T : new()
        {
            ThrowHelper.ThrowIfArgumentNull(connection, "connection");
            var result = 0L;
            using (var command = connection.CreateCommand())
            {
                // Rows are matched on key columns only: the given keyNames if non-empty, otherwise
                // the properties marked IsKey.
                IDbCommandClauseBuilder whereClauseBuilder = new KeyedWhereClauseBuilder<T>(command, item, keyNames);
                command.BuildDeleteCommand<T>(whereClauseBuilder);
                result = command.ExecuteNonQuery();
            }
            return result;
        }

        public static long Delete<T>(this IDbConnection connection, Expression<Func<T, bool>> where) where T : new()
        {
            ThrowHelper.ThrowIfArgumentNull(connection, "connection");
            var result = 0L;
            using (var command = connection.CreateCommand())
            {
                IDbCommandClauseBuilder whereClauseBuilder = new LambdaWhereClauseBuilder<T>(new DbCommandClauseBuilder<T>(command, "@wp"), where);
                command.BuildDeleteCommand<T>(whereClauseBuilder);
                result = command.ExecuteNonQuery();
            }
            return result;
        }

        private static void SetParameters<T>(this IDbCommand command, T item) where T : new()
        {
            var typeDescriptor = typeof (T).GetTypeDescriptor();
            // Clearing first is what lets InsertAll reuse one command across items.
            command.Parameters.Clear();
            foreach (var prop in typeDescriptor.Properties)
            {
                var param = command.CreateParameter();
                param.ParameterName = GetParameterName(prop.DataStoreName);
                // Every value is bound as a string; SetValue turns it into invariant-culture text.
                param.DbType = DbType.String;
                param.SetValue(prop, item);
                command.Parameters.Add(param);
            }
        }

        private static void SetValue(this IDbDataParameter parameter, OrmPropertyDescriptor propertyDescriptor, object item)
        {
            // A missing descriptor or getter returns early and leaves the parameter's Value unset.
            if (propertyDescriptor == null || propertyDescriptor.GetterMethod == null) { return; }
            Object value = null;
            try
            {
                // A NullReferenceException from the getter leaves value null, which is sent as
                // DBNull.
                value = propertyDescriptor.GetterMethod.Invoke(item, null);
            }
            catch (TargetInvocationException ex) when (ex.InnerException is NullReferenceException)
            {
                // Ignore
            }
            // A null value becomes DBNull.Value; any other value becomes invariant text, so 1.5 is
            // sent as "1.5" even under a culture that writes "1,5".
            parameter.Value = value == null ? DBNull.Value : (object)Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Reviewed and OK")]
        private static void BuildSelectCommand<T>(this IDbCommand command, IEnumerable<string> fieldNames, Expression<Func<T, bool>> where,
            string orderBy) where T : new()
        {
            var tableName = typeof(T).GetTypeDescriptor().Alias;
            // An empty or whitespace alias throws before any SQL is written.
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tableName, "tableName");

            var sbSql = new System.Text.StringBuilder();
            sbSql.Append("SELECT ");
            var i = 0;
            // Writes the comma-separated column list, e.g. SELECT [Id],[Name] FROM [Person].
            foreach (var fieldName in fieldNames)
            {
                if (i > 0) sbSql.Append(",");
                sbSql.Append(GetQuotedName(fieldName));
                i++;
            }
            sbSql.AppendFormat(" FROM {0}", GetQuotedName(tableName));

            if (where != null)
            {
                // The lambda builder is bound to this command with @wp-prefixed parameters, and
                // its text starts with " WHERE ", so it is appended right after FROM.
                var whereClauseBuilder = new LambdaWhereClauseBuilder<T>(new DbCommandClauseBuilder<T>(command, "@wp"), where);
                whereClauseBuilder.GenerateDbCommandClause();
                var sqlWhere = whereClauseBuilder.CommandText;
                // A null or bodiless expression produces no WHERE text, and then nothing is
                // appended.
                if (!string.IsNullOrWhiteSpace(sqlWhere)) { sbSql.Append(sqlWhere); }
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                // Sort terms are matched case-insensitively against T's columns plus the selected
                // fields, so ReadColumn may sort by its own fieldName.
                var columnNames = new HashSet<string>(typeof(T).GetTypeDescriptor().DataStoreNames, StringComparer.OrdinalIgnoreCase);
                columnNames.UnionWith(fieldNames);
                sbSql.AppendFormat(" ORDER BY {0}", GetOrderByClause(orderBy, columnNames));
            }
            
            command.CommandText = sbSql.ToString();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Reviewed and OK")]
        private static void BuildInsertCommand<T>(this IDbCommand command, string tableName) where T : new()
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tableName, "tableName");
            var typeDescriptor = typeof(T).GetTypeDescriptor();

            var sbColumns = new System.Text.StringBuilder();
            var sbParams = new System.Text.StringBuilder();

            // For properties named Id and First Name this builds INSERT INTO [T] ([Id],[First
            // Name]) VALUES (@Id,@FirstName).
            foreach (var prop in typeDescriptor.Properties)
            {
                // Both builders skip the comma before their first entry, so they put separators
                // only between items.
                if (sbColumns.Length > 0) { sbColumns.Append(","); }
                if (sbParams.Length > 0) { sbParams.Append(","); }

                sbColumns.Append(GetQuotedName(prop.DataStoreName));
                sbParams.Append("@" + GetParameterName(prop.DataStoreName));
            }
            command.CommandText = string.Format(CultureInfo.InvariantCulture, "INSERT INTO {0} ({1}) VALUES ({2})",
                                                GetQuotedName(tableName), sbColumns, sbParams);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Reviewed and OK")]
        private static void BuildUpdateCommand<T>(this IDbCommand command, IDbCommandClauseBuilder setClauseBuilder,
            IDbCommandClauseBuilder whereClauseBuilder) where T : new()
        {
            var tableName = typeof(T).GetTypeDescriptor().Alias;
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tableName, "tableName");

            // Clearing first drops whatever the command held before, so only the SET and WHERE
            // parameters remain.
            command.Parameters.Clear();
            // SET is generated before WHERE so that its text and parameters come first.
            setClauseBuilder.GenerateDbCommandClause();
            whereClauseBuilder.GenerateDbCommandClause();

            command.CommandText = string.Format(CultureInfo.InvariantCulture, "UPDATE [{0}] {1} {2}", tableName, setClauseBuilder.CommandText,
                whereClauseBuilder.CommandText);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Reviewed and OK")]
        private static void BuildDeleteCommand<T>(this IDbCommand command, IDbCommandClauseBuilder whereClauseBuilder) where T : new()
        {
            var tableName = typeof (T).GetTypeDescriptor().Alias;
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tableName, "tableName");

            // Same clearing as in BuildUpdateCommand, so the WHERE builder's parameters are the
            // only ones left on the command.
            command.Parameters.Clear();
            whereClauseBuilder.GenerateDbCommandClause();

            command.CommandText = string.Format(CultureInfo.InvariantCulture, "DELETE FROM [{0}] {1}", tableName,
                whereClauseBuilder.CommandText);
        }

        private static string GetQuotedName(string name)
        {
            // Doubles every ] inside the name, so a]b becomes [a]]b], and null gives [].
            return string.Format(CultureInfo.InvariantCulture, "[{0}]", (name ?? string.Empty).Replace("]", "]]"));
        }

        private static string GetParameterName(string name)
        {
            // Removes spaces only, so "First Name" gives "FirstName", and null gives an empty
            // name.
            return (name ?? string.Empty).Replace(" ", string.Empty);
        }

        /// <summary>
        /// Rebuilds a sort list from allowed names only. Each comma-separated term loses an
        /// optional trailing ASC or DESC in any case and one pair of enclosing brackets, must then
        /// be in columnNames, and is quoted again. For example, "name desc, [Id]" yields [name]
        /// DESC,[Id] when both names are allowed.
        /// </summary>
        private static string GetOrderByClause(string orderBy, ISet<string> columnNames)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var part in orderBy.Split(','))
            {
                var term = part.Trim();
                var direction = string.Empty;
                if (term.EndsWith(" DESC", StringComparison.OrdinalIgnoreCase))
                {
                    direction = " DESC";
                    // Length - 5 drops " DESC", and Length - 4 below drops " ASC"; the direction
                    // is always written in uppercase.
                    term = term.Substring(0, term.Length - 5).TrimEnd();
                }
                else if (term.EndsWith(" ASC", StringComparison.OrdinalIgnoreCase))
                {
                    direction = " ASC";
                    term = term.Substring(0, term.Length - 4).TrimEnd();
                }
                // Requiring Length > 1 leaves a lone "[" alone; an inner ]] collapses back to ] so
                // the name is compared in its stored form.
                if (term.Length > 1 && term.StartsWith("[", StringComparison.Ordinal) && term.EndsWith("]", StringComparison.Ordinal))
                {
                    term = term.Substring(1, term.Length - 2).Replace("]]", "]");
                }
                // Any term not in the set throws ArgumentException naming that term.
                ThrowHelper.ThrowArgumentException(!columnNames.Contains(term), "orderBy",
                    string.Format(CultureInfo.InvariantCulture, "Unknown sort column '{0}'.", term));
                if (sb.Length > 0) { sb.Append(","); }
                sb.Append(GetQuotedName(term)).Append(direction);
            }
            return sb.ToString();
        }

    }
}
