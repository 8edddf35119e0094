/*
 * Forwards table edits to an IEditOperation instead of writing to the table itself: Delete, Create
 * and Modify pass straight through. PreparteCreate and FinalizeCreate are empty because no row
 * buffer or cursor is held between calls, and recycling during update is reported as enabled.
 */
using System.Collections.Generic;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Synchronization
{
    internal class EditOperationOperator : ITableOperator
    {
        private readonly IEditOperation _editOperation;

        public EditOperationOperator(IEditOperation editOperation)
        {
            _editOperation = editOperation;
        }

        public void Delete(ITable table, IEnumerable<long> oids)
        {
            _editOperation.Delete(table, oids);
        }

        public void PreparteCreate(ITable table)
        { }

        public IObjectID Create(ITable table, Dictionary<string, object?> values)
        {
            return _editOperation.Create(table, values);
        }

        public void FinalizeCreate()
        { }

        public void Modify(IRow row, Dictionary<string, object?> values)
        {
            _editOperation.Modify(row, values);
        }

        public bool UseRecyclingDuringUpdate => true;
    }
}
