using System.Collections.Generic;
using System.Data;
using System.Linq;
using JaldeMex.Collections.Generic;
using JaldeMex.Data.Orm;

namespace JaldeMex.Data
{
    /// <summary>
    /// Builds the SET clause of an UPDATE from every column that is not a key, taking the values
    /// from the item.
    /// </summary>
    internal class SetClauseBuilder<T> : DbCommandClauseBuilder<T> where T : new()
    {
        private readonly T Item;
        private IReadOnlyCollection<string> KeyNames;

        internal SetClauseBuilder(IDbCommand command, T item, IReadOnlyCollection<string> keyNames)
            : base(command, "@sp")
        {
            Item = item;
            KeyNames = keyNames;
        }

        public override void GenerateDbCommandClause()
        {
            GenerateDbCommandClause(" SET ", string.Empty, ", ", Item);
        }

        protected override bool Selector(OrmPropertyDescriptor prop)
        {
            if (prop == null) { return false; }
            if (KeyNames != null && !KeyNames.IsEmpty())
            {
                return !KeyNames.Contains(prop.DataStoreName);
            }
            return !prop.IsKey;
        }
    }
}
