using System.Collections.Generic;
using FogProModule.Common;
using FogProModule.Project;
using FogProModule.Proxies;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Synchronization
{
    /// <summary>
    /// This table operator allows no rollback of operations (neither Undo(), nor OperationManager().Undo() will work).
    /// On the other hand all operations are immediately visible through FlaechenObjekte.GetFeatures(null), so GetFeatures() is called only once.
    /// Deletions can not be used in conjunction with the Create() method
    /// Use this operator only on unversioned tables. These tables may also be located in non-versioned databases.
    /// No query filters are allowed, so this can only be applied to small tables, where there is no concurrent editing expected.
    /// </summary>
    internal class DirectTableOperatorWithInsertCursor : DirectTableOperator
    {
        /// <summary>
        /// Unlike the base, Create goes through an insert cursor and does not invalidate the edit
        /// context.
        /// </summary>
        private IInsertCursor? _insertCursor;

        public DirectTableOperatorWithInsertCursor(IFogProEditContext editContext) : base(editContext)
        { }

        public override void PreparteCreate(ITable table)
        {
            // The base creates the buffer first and already throws if one exists. This check only
            // catches a cursor left over from an unfinished run.
            base.PreparteCreate(table);

            if (_insertCursor != null)
            {
                throw new System.InvalidOperationException($"Buffer and Cursor expected to be null during PrepareCreate");
            }
            _insertCursor = table.CreateInsertCursor();
        }

        public override IObjectID Create(ITable table, Dictionary<string, object?> values)
        {
            foreach (var value in values)
            {
                _buffer![value.Key] = value.Value;
            }

            // The buffer is shared across inserts, so fields not named here keep the values from
            // the previous row.
            return new SimpleObjectIDProvider(_insertCursor!.Insert(_buffer));
        }

        public override void FinalizeCreate()
        {
            base.FinalizeCreate();
            // The buffer is disposed before the cursor. Both are reset so Prepare can run again.
            _insertCursor!.Dispose();
            _insertCursor = null;
        }
    }
}
