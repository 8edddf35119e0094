/*
 * Link records that each join two model entities, one BusinessEntity subclass per kind of link,
 * followed by the Bauwerk type and the output records of a parameter set. Every reference appears
 * twice: a string property marked DBModel("string") and an object property marked with the target
 * type's DBModel name. Both members of a pair pass one key, the nameof of the object property, to
 * the base-class helpers GetRefName/SetRefName and GetRef/SetRef. The name and the object of a
 * reference are therefore read and written under the same key. No class here declares a field,
 * except AusgabeDO's _istKnoten.
 */
using Evdania.Business.Framework;

namespace Evdania.Extran.Data.DataObjects
{
    // Link records between entities; each link is kept by name in the database and as object.

    [DBModel("BauwerkKante")]
    public class BauwerkKanteDO : BusinessEntity
    {
        /// <summary>
        /// Name side of the structure reference. It is keyed by nameof(BauwerkRef), not by its own
        /// name, so renaming BauwerkRef changes the key for both properties at once.
        /// </summary>
        [DBModel("string")]
        public string Bauwerk
        {
            get => GetRefName(nameof(BauwerkRef));
            set => SetRefName(nameof(BauwerkRef), value);
        }

        /// <summary>
        /// Object side of the same reference: GetRef is asked for a BauwerkDO under the key that
        /// the Bauwerk string also uses.
        /// </summary>
        [DBModel("BauwerkDO")]
        public BauwerkDO BauwerkRef
        {
            get => GetRef<BauwerkDO>(nameof(BauwerkRef));
            set => SetRef(nameof(BauwerkRef), value);
        }

        /// <summary>
        /// Name side of the edge reference, keyed by nameof(KanteRef) just as the structure pair is
        /// keyed by nameof(BauwerkRef).
        /// </summary>
        [DBModel("string")]
        public string Kante
        {
            get => GetRefName(nameof(KanteRef));
            set => SetRefName(nameof(KanteRef), value);
        }

        /// <summary>
        /// Typed access to the edge. Its key differs from the structure's key, so setting one end
        /// leaves the other unchanged.
        /// </summary>
        [DBModel("KanteDO")]
        public KanteDO KanteRef
        {
            get => GetRef<KanteDO>(nameof(KanteRef));
            set => SetRef(nameof(KanteRef), value);
        }

    }

    /// <summary>
    /// Same layout as BauwerkKanteDO, but the second end is a node (KnotenDO) instead of an edge.
    /// </summary>
    [DBModel("BauwerkKnoten")]
    public class BauwerkKnotenDO : BusinessEntity
    {
        [DBModel("string")]
        public string Bauwerk
        {
            get => GetRefName(nameof(BauwerkRef));
            set => SetRefName(nameof(BauwerkRef), value);
        }

        [DBModel("BauwerkDO")]
        public BauwerkDO BauwerkRef
        {
            get => GetRef<BauwerkDO>(nameof(BauwerkRef));
            set => SetRef(nameof(BauwerkRef), value);
        }

        [DBModel("string")]
        public string Knoten
        {
            get => GetRefName(nameof(KnotenRef));
            set => SetRefName(nameof(KnotenRef), value);
        }

        [DBModel("KnotenDO")]
        public KnotenDO KnotenRef
        {
            get => GetRef<KnotenDO>(nameof(KnotenRef));
            set => SetRef(nameof(KnotenRef), value);
        }

    }

    /// <summary>
    /// Both ends are BauwerkDO. They are kept apart only by their two keys, nameof(BauwerkRef) and
    /// nameof(BauwerkVorgaengerNachfolgerRef), so swapping the keys would swap the two structures
    /// of a stored link.
    /// </summary>
    [DBModel("BauwerkVorgaengerNachfolger")]
    public class BauwerkVorgaengerNachfolgerDO : BusinessEntity
    {
        [DBModel("string")]
        public string Bauwerk
        {
            get => GetRefName(nameof(BauwerkRef));
            set => SetRefName(nameof(BauwerkRef), value);
        }

        [DBModel("BauwerkDO")]
        public BauwerkDO BauwerkRef
        {
            get => GetRef<BauwerkDO>(nameof(BauwerkRef));
            set => SetRef(nameof(BauwerkRef), value);
        }

        /// <summary>
        /// Name of the second structure. The property is named like the class minus its DO suffix,
        /// which the compiler allows because the names differ.
        /// </summary>
        [DBModel("string")]
        public string BauwerkVorgaengerNachfolger
        {
            get => GetRefName(nameof(BauwerkVorgaengerNachfolgerRef));
            set => SetRefName(nameof(BauwerkVorgaengerNachfolgerRef), value);
        }

        [DBModel("BauwerkDO")]
        public BauwerkDO BauwerkVorgaengerNachfolgerRef
        {
            get => GetRef<BauwerkDO>(nameof(BauwerkVorgaengerNachfolgerRef));
            set => SetRef(nameof(BauwerkVorgaengerNachfolgerRef), value);
        }

    }

    /// <summary>
    /// Joins a discharge parameter record to a substance quantity, with one name/object pair per
    /// end.
    /// </summary>
    [DBModel("StoffgroesseParameter")]
    public class StoffgroesseParameterDO : BusinessEntity
    {
        [DBModel("string")]
        public string AbflussParameter
        {
            get => GetRefName(nameof(AbflussParameterRef));
            set => SetRefName(nameof(AbflussParameterRef), value);
        }

        [DBModel("AbflussParameterDO")]
        public AbflussParameterDO AbflussParameterRef
        {
            get => GetRef<AbflussParameterDO>(nameof(AbflussParameterRef));
            set => SetRef(nameof(AbflussParameterRef), value);
        }

        [DBModel("string")]
        public string Stoffgroesse
        {
            get => GetRefName(nameof(StoffgroesseRef));
            set => SetRefName(nameof(StoffgroesseRef), value);
        }

        [DBModel("StoffgroesseDO")]
        public StoffgroesseDO StoffgroesseRef
        {
            get => GetRef<StoffgroesseDO>(nameof(StoffgroesseRef));
            set => SetRef(nameof(StoffgroesseRef), value);
        }

    }

    /// <summary>
    /// The Siedlungstyp pair reads and writes its object as TeileinzugsgebietDO under
    /// nameof(SiedlungstypRef). The Stoff pair is typed StoffgroesseDO.
    /// </summary>
    [DBModel("StoffSiedlungstyp")]
    public class StoffSiedlungstypDO : BusinessEntity
    {
        [DBModel("string")]
        public string Siedlungstyp
        {
            get => GetRefName(nameof(SiedlungstypRef));
            set => SetRefName(nameof(SiedlungstypRef), value);
        }

        [DBModel("TeileinzugsgebietDO")]
        public TeileinzugsgebietDO SiedlungstypRef
        {
            get => GetRef<TeileinzugsgebietDO>(nameof(SiedlungstypRef));
            set => SetRef(nameof(SiedlungstypRef), value);
        }

        [DBModel("string")]
        public string Stoff
        {
            get => GetRefName(nameof(StoffRef));
            set => SetRefName(nameof(StoffRef), value);
        }

        [DBModel("StoffgroesseDO")]
        public StoffgroesseDO StoffRef
        {
            get => GetRef<StoffgroesseDO>(nameof(StoffRef));
            set => SetRef(nameof(StoffRef), value);
        }

    }

    /// <summary>
    /// Joins a single discharger to a substance quantity. The Stoff pair has the same key name and
    /// type as in StoffSiedlungstypDO.
    /// </summary>
    [DBModel("StoffEinzeleinleiter")]
    public class StoffEinzeleinleiterDO : BusinessEntity
    {
        [DBModel("string")]
        public string Einzeleinleiter
        {
            get => GetRefName(nameof(EinzeleinleiterRef));
            set => SetRefName(nameof(EinzeleinleiterRef), value);
        }

        [DBModel("EinzeleinleiterDO")]
        public EinzeleinleiterDO EinzeleinleiterRef
        {
            get => GetRef<EinzeleinleiterDO>(nameof(EinzeleinleiterRef));
            set => SetRef(nameof(EinzeleinleiterRef), value);
        }

        [DBModel("string")]
        public string Stoff
        {
            get => GetRefName(nameof(StoffRef));
            set => SetRefName(nameof(StoffRef), value);
        }

        [DBModel("StoffgroesseDO")]
        public StoffgroesseDO StoffRef
        {
            get => GetRef<StoffgroesseDO>(nameof(StoffRef));
            set => SetRef(nameof(StoffRef), value);
        }

    }

    /// <summary>
    /// Puts one model element into a group. ElementRef is typed as the ModellObjektDO base, so the
    /// element may be any object of that type or of a type derived from it.
    /// </summary>
    [DBModel("Gruppenzuordnung")]
    public class GruppenzuordnungDO : BusinessEntity
    {
        [DBModel("string")]
        public string Element
        {
            get => GetRefName(nameof(ElementRef));
            set => SetRefName(nameof(ElementRef), value);
        }

        [DBModel("ModellObjektDO")]
        public ModellObjektDO ElementRef
        {
            get => GetRef<ModellObjektDO>(nameof(ElementRef));
            set => SetRef(nameof(ElementRef), value);
        }

        [DBModel("string")]
        public string Gruppe
        {
            get => GetRefName(nameof(GruppeRef));
            set => SetRefName(nameof(GruppeRef), value);
        }

        [DBModel("GruppeDO")]
        public GruppeDO GruppeRef
        {
            get => GetRef<GruppeDO>(nameof(GruppeRef));
            set => SetRef(nameof(GruppeRef), value);
        }

    }

    /// <summary>
    /// Second level of grouping: a group that GruppenzuordnungDO fills is placed here into a
    /// metagroup.
    /// </summary>
    [DBModel("Metagruppenzuordnung")]
    public class MetagruppenzuordnungDO : BusinessEntity
    {
        [DBModel("string")]
        public string Gruppe
        {
            get => GetRefName(nameof(GruppeRef));
            set => SetRefName(nameof(GruppeRef), value);
        }

        [DBModel("GruppeDO")]
        public GruppeDO GruppeRef
        {
            get => GetRef<GruppeDO>(nameof(GruppeRef));
            set => SetRef(nameof(GruppeRef), value);
        }

        [DBModel("string")]
        public string Metagruppe
        {
            get => GetRefName(nameof(MetagruppeRef));
            set => SetRefName(nameof(MetagruppeRef), value);
        }

        [DBModel("MetagruppeDO")]
        public MetagruppeDO MetagruppeRef
        {
            get => GetRef<MetagruppeDO>(nameof(MetagruppeRef));
            set => SetRef(nameof(MetagruppeRef), value);
        }

    }

    /// <summary>
    /// Joins a rain series to a rain gauge.
    /// </summary>
    [DBModel("RegenschreiberZuordnung")]
    public class RegenschreiberZuordnungDO : BusinessEntity
    {
        [DBModel("string")]
        public string Regenreihe
        {
            get => GetRefName(nameof(RegenreiheRef));
            set => SetRefName(nameof(RegenreiheRef), value);
        }

        [DBModel("RegenreiheDO")]
        public RegenreiheDO RegenreiheRef
        {
            get => GetRef<RegenreiheDO>(nameof(RegenreiheRef));
            set => SetRef(nameof(RegenreiheRef), value);
        }

        [DBModel("string")]
        public string Regenschreiber
        {
            get => GetRefName(nameof(RegenschreiberRef));
            set => SetRefName(nameof(RegenschreiberRef), value);
        }

        [DBModel("RegenschreiberDO")]
        public RegenschreiberDO RegenschreiberRef
        {
            get => GetRef<RegenschreiberDO>(nameof(RegenschreiberRef));
            set => SetRef(nameof(RegenschreiberRef), value);
        }

    }

    /// <summary>A structure (Bauwerk) made of nodes and edges.</summary>
    [DBModel("Bauwerk")]
    public class BauwerkDO : FlaechenObjektDO
    {
    }

    /// <summary>
    /// An output of a simulation result for a node (IstKnoten) or an edge, given by name, within
    /// a parameter set.
    /// </summary>
    public abstract class AusgabeDO : BusinessEntity
    {
        /// <summary>
        /// Backing field for IstKnoten. It is written only through the base-class Set(ref, value)
        /// helper.
        /// </summary>
        private bool _istKnoten;

        /// <summary>
        /// Tells whether the output's object is a node (true) or an edge (false).
        /// </summary>
        [DBModel("bool")]
        public bool IstKnoten { get => _istKnoten; set => Set(ref _istKnoten, value); }

        /// <summary>
        /// Name of the parameter set the output belongs to, keyed by nameof(ParametersatzRef).
        /// </summary>
        [DBModel("string")]
        public string Parametersatz
        {
            get => GetRefName(nameof(ParametersatzRef));
            set => SetRefName(nameof(ParametersatzRef), value);
        }

        /// <summary>
        /// Typed access to that parameter set, under the same key as the Parametersatz name.
        /// </summary>
        [DBModel("ExtranParametersatzDO")]
        public ExtranParametersatzDO ParametersatzRef
        {
            get => GetRef<ExtranParametersatzDO>(nameof(ParametersatzRef));
            set => SetRef(nameof(ParametersatzRef), value);
        }
    }

    /// <summary>
    /// Concrete output kind. It adds no members; only its DBModel name sets it apart.
    /// </summary>
    [DBModel("Diagrammausgabe")]
    public class Diagrammausgabe : AusgabeDO
    {
    }

    /// <summary>
    /// Second concrete output kind. Like Diagrammausgabe, it differs only in its DBModel name.
    /// </summary>
    [DBModel("LaufendeAusgabe")]
    public class LaufendeAusgabe : AusgabeDO
    {
    }
}
