using System.Linq;
using Evdania.Business.Framework;
using Evdania.Extran.Simulation;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>Base of the objects shown in the network view and the object dialogs.</summary>
    public abstract class EvdaniaObjektDO : BusinessEntity
    {
        private string _kommentar;

        [DBModel("string")]
        public string Kommentar
        {
            get => _kommentar;
            set => Set(ref _kommentar, value);
        }

        /// <summary>Returns the extension record of the type, creating it on first use.</summary>
        protected T GetExtension<T>(bool create) where T : class, new()
        {
            T extension = Extensions.OfType<T>().FirstOrDefault();
            if (extension == null && create)
            {
                extension = new T();
                Extensions.Add(extension);
            }
            return extension;
        }

        /// <summary>A copy of the entity with its values and references (as names), for another system.</summary>
        protected T CloneTo<T>(ExtranSystem system) where T : BusinessEntity
        {
            return (T)EntityCloner.Clone(this, system);
        }

        /// <summary>A copy of the entity in the same system, not yet added: a new object without Id.</summary>
        public T Clone<T>() where T : BusinessEntity
        {
            T copy = (T)EntityCloner.Clone(this, EvdaniaSystem);
            copy.Id = 0;
            return copy;
        }

        /// <summary>Gives the entity a new name that no entity of its kind has yet.</summary>
        public void NewName()
        {
            if (EvdaniaSystem is ExtranSystem system)
            {
                Name = system.NewNameFor(this);
            }
        }
    }

    /// <summary>
    /// Base of all objects of the model (network, areas, 2D objects); each can carry a segment
    /// class of the 2D model.
    /// </summary>
    public abstract class ModellObjektDO : EvdaniaObjektDO, IGeometrieObjekt
    {
        [DBModel("string")]
        public string Segmentklasse
        {
            get => GetRefName(nameof(SegmentklasseRef));
            set => SetRefName(nameof(SegmentklasseRef), value);
        }

        [DBModel("SegmentklasseDO")]
        public SegmentklasseDO SegmentklasseRef
        {
            get => GetRef<SegmentklasseDO>(nameof(SegmentklasseRef));
            set => SetRef(nameof(SegmentklasseRef), value);
        }
    }

    /// <summary>Base of the network elements (nodes and edges).</summary>
    public abstract class ElementDO : ModellObjektDO
    {
        private EPlanungsstatus _planungsstatus;

        [DBModel("EPlanungsstatus")]
        public EPlanungsstatus Planungsstatus
        {
            get => _planungsstatus;
            set => Set(ref _planungsstatus, value);
        }
    }
}
