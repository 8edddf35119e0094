using System.Collections.Generic;
using System.Linq;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Drawing
{
    /// <summary>
    /// A longitudinal section together with the network model its node and edge names are looked
    /// up in; the path gives the order of the elements.
    /// </summary>
    public class GipsLaengsschnittDOWrapper
    {
        private readonly ExtranSystem _extranSystem;

        public GipsLaengsschnittDOWrapper(GipsLaengsschnittDO laengsschnitt, ExtranSystem extranSystem)
        {
            Inner = laengsschnitt;
            _extranSystem = extranSystem;
        }

        /// <summary>
        /// Der gekapselte Längsschnitt
        /// </summary>
        public GipsLaengsschnittDO Inner { get; }

        public GipsLaengsschnittPfad Pfad => Inner.Pfad;

        /// <summary>
        /// The nodes of the path in path order; names not found in the model are left out.
        /// </summary>
        public List<KnotenDO> KnotenRefs => ElementRefs.OfType<KnotenDO>().ToList();

        /// <summary>
        /// The edges of the path in path order; names not found in the model are left out.
        /// </summary>
        public List<KanteDO> KantenRefs => ElementRefs.OfType<KanteDO>().ToList();

        /// <summary>
        /// Nodes and edges alternating in path order (node, edge, node, ..., node); names not
        /// found in the model are left out.
        /// </summary>
        public List<ElementDO> ElementRefs
        {
            get
            {
                var elements = new List<ElementDO>();
                for (int i = 0; i < Pfad.Knotenliste.Count; i++)
                {
                    AddIfFound(elements, _extranSystem.GetByName<KnotenDO>(Pfad.Knotenliste[i]));
                    if (i < Pfad.Kantenliste.Count)
                    {
                        AddIfFound(elements, _extranSystem.GetByName<KanteDO>(Pfad.Kantenliste[i]));
                    }
                }
                return elements;
            }
        }

        /// <summary>
        /// The section drawn behind this one, or null when none is set (or it refers to itself or
        /// to a section that does not exist).
        /// </summary>
        public GipsLaengsschnittDOWrapper HintergrundLaengsschnitt
        {
            get
            {
                if (Inner.HintergrundLaengsschnittId is not int id || id == Inner.Id)
                {
                    return null;
                }
                GipsLaengsschnittDO hintergrund = _extranSystem.GetById<GipsLaengsschnittDO>(id);
                return hintergrund == null ? null : new GipsLaengsschnittDOWrapper(hintergrund, _extranSystem);
            }
        }

        public double? HintergrundLSOffsetLinks => Inner.HintergrundLSOffsetLinks;

        public double? HintergrundLSOffsetRechts => Inner.HintergrundLSOffsetRechts;

        /// <summary>
        /// Show only the largest value of all calculation runs instead of one value per run.
        /// </summary>
        public bool UseMaximum => Inner.UseMaximum;

        /// <summary>
        /// The calculation runs shown, by run number.
        /// </summary>
        public Dictionary<short, GipsLaengsschnittRechenlauf> Rechenlaeufe => Inner.Rechenlaeufe;

        /// <summary>
        /// Run number and result database of every run, in run order; the database name may be
        /// empty when no result is assigned to the run.
        /// </summary>
        public List<KeyValuePair<int, string>> GetDefinedResultDBs()
        {
            return Rechenlaeufe.OrderBy(rl => rl.Key)
                .Select(rl => new KeyValuePair<int, string>(rl.Key, rl.Value.Ergebnisdatenbank))
                .ToList();
        }

        private static void AddIfFound(List<ElementDO> elements, ElementDO element)
        {
            if (element != null)
            {
                elements.Add(element);
            }
        }
    }
}
