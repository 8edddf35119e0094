using FogProModule.ProxyInterfaces;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Project.Mapping
{
    /// <summary>
    ///  Wenn z.B. ein Mapping zuerst eine Liste der noch nicht gekannten Oids eines Extran-Objekts enthält,
    ///  dann muss wegen der dauerhaften nichtmodalen Objektdialogs nachträglich das Mapping erfolgen.
    ///  O. ist es, wenn z.B. das Einschreiben von BusinessEntities in die Karte asynchron arbeitet und
    ///  daher, der Nutzer bereits den Objektdialog geöffnet hat, obwohl noch gar nicht alles fertig ist. Dann
    ///  müssen vorhandene Temporäre Mappings mit den echten Objekten verknüft werden.
    /// </summary>
    internal class OidBusinessEntityMapping
    {
        /// <summary>
        /// Mapping einer Oid hin zu einem Extranobjekt im relevanten Karteninhalt
        /// </summary>
        private Dictionary<string, Dictionary<long, BusinessEntity>> _entityByOid = new Dictionary<string, Dictionary<long, BusinessEntity>>();

        /// <summary>
        /// Mapping die das Extranobjekt hin zu einer ID oder einer anderen technischen Information geht, die sowohl in der BusinessEntity
        /// als auch im Karteninhalt ablegbar ist er. Der Karteninhalt archiviert entweder eine Oid oder die ID des Eintrags, das ist für
        /// den Nutzer nicht unterscheidbar.
        /// </summary>
        private Dictionary<string, Dictionary<IObjectID, BusinessEntity>> _temporaryDictionary = new Dictionary<string, Dictionary<IObjectID, BusinessEntity>>();

        /// <summary>
        /// Adding the same table and oid again replaces the earlier entity.
        /// </summary>
        public void Add(string tableName, long oid, BusinessEntity entity)
        {
            if (!_entityByOid.ContainsKey(tableName))
            {
                _entityByOid[tableName] = new Dictionary<long, BusinessEntity>();
            }

            _entityByOid[tableName][oid] = entity;
        }

        /// <summary>
        /// Holds entities whose object ID may not be known yet. They are moved over by
        /// UpdateFromTemporaryDictionary.
        /// </summary>
        public void Add(string tableName, IObjectID oid, BusinessEntity entity)
        {
            if (!_temporaryDictionary.ContainsKey(tableName))
            {
                _temporaryDictionary[tableName] = new Dictionary<IObjectID, BusinessEntity>();
            }

            _temporaryDictionary[tableName][oid] = entity;
        }

        /// <summary>
        /// Missing tables or oids are ignored, so removing twice does nothing.
        /// </summary>
        public void Remove(string tableName, long oid)
        {
            if (!_entityByOid.ContainsKey(tableName))
            {
                return;
            }

            if (!_entityByOid[tableName].ContainsKey(oid))
            {
                return;
            }

            _entityByOid[tableName].Remove(oid);
        }

        /// <summary>
        /// Returns false, with entity set to null, when either the table or the oid is unknown.
        /// </summary>
        public bool TryGetEntity(string tableName, long oid, out BusinessEntity entity)
        {
            entity = null;

            if (!_entityByOid.ContainsKey(tableName))
            {
                return false;
            }

            if (!_entityByOid[tableName].ContainsKey(oid))
            {
                return false;
            }

            entity = _entityByOid[tableName][oid];
            return true;
        }

        /// <summary>
        ///  Normalerweise ist das _temporaryDictionary leer, sobald die asynchrone Ausführung fertig ist und das Mapping vollständig ist.
        ///  Wird z.B. durch den Nutzer bereits während des Mappings ein Objektdialog geöffnet, dann können hier einzelne
        ///  Instanzen der BusinessEntity gemappt werden.
        /// </summary>
        public void UpdateFromTemporaryDictionary()
        {
            foreach (var tableKvp in _temporaryDictionary)
            {
                foreach (var oidEntityKvp in tableKvp.Value)
                {
                    // Entries without an ObjectID stay in the temporary map until a later call.
                    if (!oidEntityKvp.Key.ObjectID.HasValue)
                    {
                        continue;
                    }

                    if (!_entityByOid.ContainsKey(tableKvp.Key))
                    {
                        _entityByOid[tableKvp.Key] = new();
                    }

                    // An entry moved from the temporary map replaces any existing entity under the
                    // same oid.
                    _entityByOid[tableKvp.Key][oidEntityKvp.Key.ObjectID.Value] = oidEntityKvp.Value;

                    tableKvp.Value.Remove(oidEntityKvp.Key);
                }

                // A table entry is dropped once it is empty, so the temporary map stays empty when
                // all mappings are resolved.
                if (!tableKvp.Value.Any())
                {
                    _temporaryDictionary.Remove(tableKvp.Key);
                }
            }
        }
    }
}
