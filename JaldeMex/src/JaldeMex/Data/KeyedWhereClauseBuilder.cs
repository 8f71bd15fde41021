/*
 * Builds a WHERE clause that pins an Update or Delete to one item: the item and the " WHERE (",
 * ")" and " AND " pieces go to the base class, which uses Selector to pick key columns.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JaldeMex.Collections.Generic;
using JaldeMex.Data.Orm;

namespace JaldeMex.Data
{
    internal class KeyedWhereClauseBuilder<T> : DbCommandClauseBuilder<T> where T : new()
    {
        private readonly T Item;
        private IReadOnlyCollection<string> KeyNames;

        internal KeyedWhereClauseBuilder(IDbCommand command, T item, IReadOnlyCollection<string> keyNames = null)
            : base(command, "@wp")
        {
            Item = item;
            KeyNames = keyNames;
        }

        public override void GenerateDbCommandClause()
        {
            GenerateDbCommandClause(" WHERE (", ")", " AND ", Item);
        }

        protected override bool Selector(OrmPropertyDescriptor prop)
        {
            if (prop == null) { return false; }
            // Non-empty explicit names win and must equal DataStoreName exactly; null or empty
            // falls back to IsKey.
            if (KeyNames != null && !KeyNames.IsEmpty())
            {
                return KeyNames.Contains(prop.DataStoreName);
            }
            return prop.IsKey;
        }
    }
}
