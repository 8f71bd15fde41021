/*
 * Implements IDataErrorInfo for any object by running DataAnnotations validation over it, so a
 * view model can forward its Error property and its indexer here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    public sealed class DataErrorInfoSupport : IDataErrorInfo
    {
        private readonly object instance;

        public DataErrorInfoSupport(
            object instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            this.instance = instance;
        }

        public string Error
        {
            get
            {
                // Calls the indexer with an empty name, which selects whole-object validation.
                return this[String.Empty];
            }
        }

        /// <summary>
        /// A null or empty column name validates the whole object, all properties included. Any
        /// other name validates only that property's current value, read through TypeDescriptor.
        /// Failing messages are joined with Environment.NewLine, so two failures give two lines and
        /// none gives an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                List<ValidationResult> results = new List<ValidationResult>();

                if (String.IsNullOrEmpty(columnName))
                {
                    Validator.TryValidateObject(
                        this.instance,
                        new ValidationContext(
                            this.instance, null, null),
                        results,
                        true);
                }
                else
                {
                    var property = TypeDescriptor
                        .GetProperties(this.instance)[columnName];

                    // A name with no matching property throws ArgumentException instead of
                    // returning an empty message.
                    if (property == null)
                    {
                        throw new ArgumentException(
                            String.Format(
                                CultureInfo.CurrentCulture,
                                "The specified member {0} was not found on the instance {1}",
                                columnName,
                                this.instance.GetType()));
                    }

                    // MemberName tells the property-level attributes which member they are
                    // validating.
                    Validator.TryValidateProperty(
                        property.GetValue(this.instance),
                        new ValidationContext(
                            this.instance, null, null)
                            {
                                MemberName = columnName
                            },
                        results);
                }

                return String.Join(
                    Environment.NewLine,
                    results.Select(x => x.ErrorMessage));
            }
        }
    }
}
