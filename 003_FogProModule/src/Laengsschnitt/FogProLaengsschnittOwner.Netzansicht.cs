using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt;

internal partial class FogProLaengsschnittOwner
{
    /// <summary>
    /// A conduit of the model as the longitudinal section path search sees it: its name and the
    /// names of its upper and lower node.
    /// </summary>
    private sealed class NetzansichtLSLink : IEvdaniaNetzansichtLSLink
    {
        private readonly KanteDO _kante;

        public NetzansichtLSLink(KanteDO kante)
        {
            _kante = kante;
        }

        public string Name => _kante.Name;

        public string NameOben => _kante.SchachtOben;

        public string NameUnten => _kante.SchachtUnten;
    }

    /// <summary>
    /// A node of the model as the longitudinal section path search sees it: its name and the
    /// conduits that start or end at it.
    /// </summary>
    private sealed class NetzansichtLSNode : IEvdaniaNetzansichtLSNode
    {
        private readonly KnotenDO _knoten;

        public NetzansichtLSNode(KnotenDO knoten)
        {
            _knoten = knoten;
        }

        public string Name => _knoten.Name;

        public List<IEvdaniaNetzansichtLSLink> ListIthwLinks =>
            _knoten.ListRefs.OfType<KanteDO>()
                .Where(kante => kante.SchachtObenRef == _knoten || kante.SchachtUntenRef == _knoten)
                .Select(kante => (IEvdaniaNetzansichtLSLink)new NetzansichtLSLink(kante))
                .ToList();
    }
}
