/*
 * Builds the text of a SQL clause and, alongside it, the matching parameters on an IDbCommand.
 * Callers append literal text, operator symbols or column and parameter pairs in order. The text
 * accumulates in one StringBuilder, and parameters are numbered by a per-instance counter read
 * through NextParameterName. Subclasses override GenerateDbCommandClause and Selector. The
 * protected helper walks the ORM properties of T that Selector accepts and writes one
 * [column]=parameter pair per property, placed between a head and a tail.
 */
using System.Data;
using System.Text;
using System.Globalization;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using JaldeMex.Data.Orm;
using JaldeMex.Collections.Generic;

namespace JaldeMex.Data
{

    /// <summary>
    /// Provides functionality to build IN or OUT string representation on an entity
    /// </summary>
    /// <typeparam name="T">Entity type to be built</typeparam>
    internal class DbCommandClauseBuilder<T> : IDbCommandClauseBuilder
        where T: new()
    {
        private const string equal = " = ";
        private const string notequal = " <> ";

        private StringBuilder commandTextBuilder;
        private string parameterPrefix;

        /// <summary>
        /// Counts the parameter names issued so far and only grows. GenerateDbCommandClause also
        /// reads it to decide whether a delimiter is needed.
        /// </summary>
        protected int parameterIndex;

        internal DbCommandClauseBuilder(IDbCommand command, string prefix)
        {
            Command = command;

            commandTextBuilder = new StringBuilder();
            parameterPrefix = prefix;
        }

        public IDbCommand Command { get; private set; }

        public string CommandText
        {
            get { return commandTextBuilder.ToString(); }
        }

        public void Append(string txt)
        {
            commandTextBuilder.Append(txt);
        }

        public void Append(ExpressionType expressionType)
        {
            // Expression types not listed append nothing. Bitwise And and Or map to the same AND
            // and OR as the short-circuit forms.
            switch (expressionType)
            {
                case ExpressionType.Add:
                    Append(" + ");
                    break;

                case ExpressionType.Divide:
                    Append(" / ");
                    break;

                case ExpressionType.AndAlso:
                    Append(" AND ");
                    break;
                case ExpressionType.OrElse:
                    Append(" OR ");
                    break;

                case ExpressionType.And:
                    Append(" AND ");
                    break;
                case ExpressionType.Or:
                    Append(" OR ");
                    break;

                case ExpressionType.Equal:
                    // Equal and NotEqual use the spaced constants so that AppendNull can later
                    // find them at the end of the text.
                    Append(equal); 
                    break;

                case ExpressionType.NotEqual:
                    Append(notequal); 
                    break;

                case ExpressionType.LessThan:
                    Append(" < "); 
                    break;

                case ExpressionType.LessThanOrEqual:
                    Append(" <= "); 
                    break;

                case ExpressionType.GreaterThan:
                    Append(" > "); 
                    break;

                case ExpressionType.GreaterThanOrEqual:
                    Append(" >= "); 
                    break;
            }
        }

        public IDbDataParameter Append(string parameterName, object value)
        {
            IDbDataParameter parameter = null;
            // With no command, or when the provider returns no parameter, no name is added to the
            // text and null is returned, so the text and the parameter list stay in step.
            if (Command != null)
            {
                parameter = Command.CreateParameter();
                if (parameter != null)
                {
                    parameter.ParameterName = parameterName;
                    parameter.Value = value;
                    Command.Parameters.Add(parameter);

                    // The parameter name itself goes into the text, so it must carry whatever
                    // marker the provider expects.
                    Append(parameterName);
                }
            }

            return parameter;
        }

        public void Append(string column, string parameterName, object value)
        {
            // Writes "=" without surrounding spaces, which AppendNull does not match.
            Append(string.Format(CultureInfo.InvariantCulture, "[{0}]=", column));
            Append(parameterName, value);
        }

        public void AppendNull()
        {
            // Both ranges are measured back from the current end, so only a trailing " = " or " <>
            // " is replaced: "[Age] = " becomes "[Age] IS NULL". startIndex is taken before either
            // replacement, so after the first, the second range falls inside " IS NULL" and
            // matches nothing. The text must be at least four characters long, or the second range
            // starts before zero.
            int range = equal.Length;
            int notRange = notequal.Length;
            int startIndex = commandTextBuilder.Length;
            commandTextBuilder.Replace(equal, " IS NULL", startIndex - range, range);
            commandTextBuilder.Replace(notequal, " IS NOT NULL", startIndex - notRange, notRange);
        }

        public string NextParameterName
        {
            get
            {
                // Each read consumes an index: with prefix p, successive reads give p0, p1, p2.
                return string.Format(CultureInfo.InvariantCulture, "{0}{1}",
                    parameterPrefix,
                    parameterIndex++);
            }
        }

        /// <summary>
        /// Does nothing here; derived builders supply the clause.
        /// </summary>
        public virtual void GenerateDbCommandClause() 
        { 
        }

        protected void GenerateDbCommandClause(string clauseHead, string clauseTail, string delimeter, T item)
        {
            OrmTypeDescriptor ormTypeDescriptor =
                OrmExtensions.GetTypeDescriptor(typeof(T));

            Append(clauseHead);
            foreach (OrmPropertyDescriptor ormPropertyDescriptor in
                ormTypeDescriptor.Properties.Where(Selector))
            {
                object value = null;
                try
                {
                    // The getter is invoked by reflection, so an exception thrown inside it
                    // arrives wrapped in TargetInvocationException. Only a wrapped
                    // NullReferenceException is absorbed, leaving the value null.
                    value = ormPropertyDescriptor.GetterMethod.Invoke(item, null);
                }
                catch (TargetInvocationException ex) when (ex.InnerException is NullReferenceException)
                {
                    // A null reference exception is sometimes thrown when using get
                    // data from the database. If this is the case then just leave
                    // the value as null.
                }
                // The shared counter serves as a not-first flag, so a delimiter is also written
                // before the first pair if any parameter name was already issued on this builder.
                if (parameterIndex > 0)
                {
                    Append(delimeter);
                }

                // Every value is sent as an invariant-culture string, and a null value as DBNull.
                Append(ormPropertyDescriptor.DataStoreName, NextParameterName,
                    value == null ? DBNull.Value : (object)Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            Append(clauseTail);
        }

        /// <summary>
        /// The base accepts no property, so the helper then writes only the head and tail.
        /// </summary>
        protected virtual bool Selector(OrmPropertyDescriptor prop)
        {
            return false;
        }
    }
}
