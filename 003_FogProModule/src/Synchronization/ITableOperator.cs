/*
 * Delete, Create and Modify match the signatures of the same IEditOperation methods, and the
 * interface adds PreparteCreate and FinalizeCreate steps plus a flag for a recycling cursor during
 * updates.
 */
using System.Collections.Generic;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Synchronization
{
    internal interface ITableOperator
    {
        void Delete(ITable table, IEnumerable<long> oids);

        void PreparteCreate(ITable table);

        IObjectID Create(ITable table, Dictionary<string, object> values);

        void FinalizeCreate();

        void Modify(IRow row, Dictionary<string, object> values);

        bool UseRecyclingDuringUpdate { get; }
    }
}
