using System;
using System.Collections.Generic;
using Evdania.Business.Framework;
using Evdania.Business.Framework.CommonValidation;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>A pipe (Haltung) of the sewer network.</summary>
    [DBModel("Rohr")]
    public class RohrDO : KanteProfilDO
    {
        /// <summary>The check of the cross-section (full-flow values) of a pipe.</summary>
        public static readonly ValidationRule ruleRohrQuerschnitt = new ValidationRule("RohrQuerschnitt");

        private readonly Dictionary<int, string> _errors = new Dictionary<int, string>();
        private double _laenge;
        private double _rauhigkeit;
        private bool _transporthaltung;
        private string _strasse;
        private double? _durchflussVollfuellung;
        private double? _geschwindigkeitVollfuellung;

        /// <summary>Length used by the simulation in m.</summary>
        [DBModel("double")]
        public double Laenge
        {
            get => _laenge;
            set => Set(ref _laenge, value);
        }

        /// <summary>The length of the geometry in m; null without a geometry.</summary>
        public double? BerechneteLaenge => Geometry?.Length;

        /// <summary>Slope in percent (fall per length * 100); 0 without a length.</summary>
        public double Gefaelle
        {
            get
            {
                double laenge = Laenge > 0 ? Laenge : BerechneteLaenge ?? 0;
                return laenge > 0 ? (SohlhoeheOben - SohlhoeheUnten) / laenge * 100 : 0;
            }
        }

        /// <summary>Operational roughness kb in mm.</summary>
        [DBModel("double")]
        public double Rauhigkeit
        {
            get => _rauhigkeit;
            set => Set(ref _rauhigkeit, value);
        }

        public double RauhigkeitAnzeigeMM => Rauhigkeit;

        /// <summary>A pipe that only transports and gets no areas.</summary>
        [DBModel("bool")]
        public bool Transporthaltung
        {
            get => _transporthaltung;
            set => Set(ref _transporthaltung, value);
        }

        [DBModel("string")]
        public string Strasse
        {
            get => _strasse;
            set => Set(ref _strasse, value);
        }

        /// <summary>Discharge at full flow in l/s (set by the full-flow calculation; null before).</summary>
        public double? DurchflussVollfuellung
        {
            get => _durchflussVollfuellung;
            set => Set(ref _durchflussVollfuellung, value);
        }

        /// <summary>Velocity at full flow in m/s (set by the full-flow calculation; null before).</summary>
        public double? GeschwindigkeitVollfuellung
        {
            get => _geschwindigkeitVollfuellung;
            set => Set(ref _geschwindigkeitVollfuellung, value);
        }

        /// <summary>Sum of the paved areas (ha) that drain into this pipe.</summary>
        public double BefestigteFlaeche => SumFlaechen(true);

        /// <summary>Sum of the unpaved areas (ha) that drain into this pipe.</summary>
        public double UnbefestigteFlaeche => SumFlaechen(false);

        private double SumFlaechen(bool befestigt)
        {
            double sum = 0;
            foreach (BusinessEntity entity in ListRefs)
            {
                if (entity is FlaecheDO flaeche && ReferenceEquals(flaeche.HaltungRef, this)
                    && (flaeche.Typ == ETypFlaechenArt2.Befestigt) == befestigt)
                {
                    sum += flaeche.Groesse;
                }
            }
            return sum;
        }

        /// <summary>The errors found by rules, by rule hash code.</summary>
        public IReadOnlyDictionary<int, string> Errors => _errors;

        public void SetError(int ruleHashCode, string message)
        {
            _errors[ruleHashCode] = message;
        }

        public void ClearError(int ruleHashCode)
        {
            _errors.Remove(ruleHashCode);
        }

        public override void Validate(List<ValidateResult> results)
        {
            base.Validate(results);
            foreach (string message in _errors.Values)
            {
                results.Add(new ValidateResult
                {
                    Typ = Basestructures.Enums.ValidationType.Error,
                    Message = message,
                    Objekttyp = TypeDisplayName,
                    Objektname = Name
                });
            }
        }
    }
}
