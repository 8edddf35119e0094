using System.Collections.Generic;
using Evdania.Basestructures;
using Evdania.Business.Framework;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>A weir between two nodes; Geometrie1 is the opening height above the sill.</summary>
    [DBModel("Wehr")]
    public class WehrDO : KanteProfilDO
    {
        private double _schwellenhoehe;
        private double _schwellenlaenge;

        /// <summary>Sill level in m.</summary>
        [DBModel("double")]
        public double Schwellenhoehe
        {
            get => _schwellenhoehe;
            set => Set(ref _schwellenhoehe, value);
        }

        /// <summary>Sill (crest) length in m.</summary>
        [DBModel("double")]
        public double Schwellenlaenge
        {
            get => _schwellenlaenge;
            set => Set(ref _schwellenlaenge, value);
        }

        /// <summary>
        /// Resolves node names that have no reference yet (before the weir is written).
        /// </summary>
        public void CheckReferences()
        {
            ResolveReferences();
        }
    }

    /// <summary>A pump; Tabelle is the switch-on table, TabelleRunter the switch-off table.</summary>
    [DBModel("Pumpe")]
    public class PumpeDO : KanteDO, ITabelle
    {
        private FullyObservableCollection<EvdaniaKeyValuePair<double, double>> _tabelle = new FullyObservableCollection<EvdaniaKeyValuePair<double, double>>();
        private FullyObservableCollection<EvdaniaKeyValuePair<double, double>> _tabelleRunter = new FullyObservableCollection<EvdaniaKeyValuePair<double, double>>();
        private int _tabelleRunterId = -1;

        public FullyObservableCollection<EvdaniaKeyValuePair<double, double>> Tabelle
        {
            get => _tabelle;
            set => Set(ref _tabelle, value);
        }

        public FullyObservableCollection<EvdaniaKeyValuePair<double, double>> TabelleRunter
        {
            get => _tabelleRunter;
            set => Set(ref _tabelleRunter, value);
        }

        /// <summary>Id under which TabelleRunter is stored; -1 while it has none.</summary>
        [DBModel("int")]
        public int TabelleRunterId
        {
            get => _tabelleRunterId;
            set => Set(ref _tabelleRunterId, value);
        }

        /// <summary>The pump table rows that belong to this pump.</summary>
        public List<PumpeTabelleDO> DBTabelle { get; } = new List<PumpeTabelleDO>();
    }

    /// <summary>A row of the pump table, assigned to a pump by name.</summary>
    [DBModel("PumpeTabelle")]
    public class PumpeTabelleDO : BusinessEntity
    {
        [DBModel("string")]
        public string Pumpe
        {
            get => GetRefName(nameof(PumpeRef));
            set => SetRefName(nameof(PumpeRef), value);
        }

        [DBModel("PumpeDO")]
        public PumpeDO PumpeRef
        {
            get => GetRef<PumpeDO>(nameof(PumpeRef));
            set => SetRef(nameof(PumpeRef), value);
        }
    }

    [DBModel("Schieber")]
    public class SchieberDO : KanteSohleDO
    {
    }

    [DBModel("Drossel")]
    public class DrosselDO : KanteSohleDO
    {
    }

    [DBModel("HRegler")]
    public class HReglerDO : RohrDO
    {
    }

    [DBModel("QRegler")]
    public class QReglerDO : RohrDO
    {
    }

    [DBModel("GrundSeitenauslass")]
    public class GrundSeitenauslassDO : KanteProfilDO
    {
    }

    [DBModel("Abzweig")]
    public class AbzweigDO : KanteDO
    {
    }

    [DBModel("Abwasserbehandlung")]
    public class AbwasserbehandlungDO : KanteDO
    {
    }
}
