using System.Collections.Generic;
using System.Linq;
using FogProModule.Common;
using FogProModule.ProxyInterfaces;
using FogProModule.Proxies;

namespace FogProModule.Synchronization
{
    /// <summary>
    /// This table operator allows no rollback of operations (neither Undo(), nor OperationManager().Undo() will work).
    /// On the other hand all operations are immediately visible through FlaechenObjekte.GetFeatures(null), so GetFeatures() is called only once.
    /// Use this operator only on unversioned tables. These tables may also be located in non-versioned databases.
    /// No query filters are allowed, so this can only be applied to small tables, where there is no concurrent editing expected.
    /// </summary>
    internal class DirectTableOperator : ITableOperator
    {
        private readonly IFogProEditContext _editContext;
        protected IRowBuffer? _buffer;

        public DirectTableOperator(IFogProEditContext editContext)
        {
            _editContext = editContext;
        }

        public void Delete(ITable table, IEnumerable<long> oids)
        {
            // The ids are listed once so the input is enumerated a single time. An empty list
            // returns early, before any where clause is built.
            var oidsList = oids.ToList();
            if (!oidsList.Any())
            {
                return;
            }
            var filter = new ArcGIS.Core.Data.QueryFilter
            {
                WhereClause = QueryHelper.CreateOidInListQuery(table, oidsList)
            };
            table.Delete(filter);
        }

        public virtual void PreparteCreate(ITable table)
        {
            // Calls must run Prepare, then Create any number of times, then Finalize. A second
            // Prepare without Finalize throws.
            if (_buffer != null)
            {
                throw new System.InvalidOperationException($"Buffer and Cursor expected to be null during PrepareCreate");
            }
            _buffer = table.CreateRowBuffer();
        }

        public virtual IObjectID Create(ITable table, Dictionary<string, object?> values)
        {
            foreach (var value in values)
            {
                _buffer![value.Key] = value.Value;
            }
            // Each row is written immediately. The buffer is reused, so a field not named in this
            // call keeps the value from the previous Create.
            using (var row = table.CreateRow(_buffer))
            {
                _editContext?.Invalidate(row);
                return new SimpleObjectIDProvider(row.GetObjectID());
            }
        }

        public virtual void FinalizeCreate()
        {
            _buffer!.Dispose();
            _buffer = null;
        }

        public void Modify(IRow row, Dictionary<string, object?> values)
        {
            // The edit context is invalidated both before the values change and after Store.
            _editContext?.Invalidate(row);
            foreach (var value in values)
            {
                row[value.Key] = value.Value;
            }

            row.Store();

            _editContext?.Invalidate(row);
        }

        /// <summary>
        /// Returns false here; EditOperationOperator returns true.
        /// </summary>
        public bool UseRecyclingDuringUpdate => false;
    }
}
