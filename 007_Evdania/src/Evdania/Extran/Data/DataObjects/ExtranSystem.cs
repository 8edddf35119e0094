using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DotSpatial.Projections;
using Evdania.Basestructures;
using Evdania.Business.Framework;
using Evdania.Extran.Database;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>
    /// The object model of one HYSTEM-EXTRAN project: the network, the areas, the parameter sets and
    /// the project variables.
    /// </summary>
    public class ExtranSystem : EvdaniaSystem
    {
        public ExtranSystem()
        {
            ModelDatabase = new ModelDatabase();
        }

        /// <summary>The coordinate reference system of the model.</summary>
        public ProjectionInfo Koordinatenbezugssystem { get; set; }

        public string Projektbezeichnung { get; set; }

        /// <summary>True for a FogPro model (changes which checks apply).</summary>
        public bool IsFogPro { get; set; }

        /// <summary>Version of the program that last wrote the project.</summary>
        public Version OldProgramVersion { get; set; }

        public string ModelDatabaseName { get; set; }

        public ModelDatabase ModelDatabase { get; }

        /// <summary>Computes the full-flow values of a pipe after a change of its cross-section.</summary>
        public IRohrFullCalculator RohrFullCalculator { get; set; }

        public Validator Validator { get; } = new Validator();

        public Version GetProgramVersion()
        {
            return typeof(ExtranSystem).Assembly.GetName().Version;
        }

        /// <summary>
        /// Creates an entity of the type with the next free Id and a new unique name, and adds it.
        /// </summary>
        public T CreateEntity<T>() where T : BusinessEntity, new()
        {
            T entity = new T { Id = GetNextId(), EvdaniaSystem = this };
            entity.Name = NewNameFor(entity);
            Add(entity);
            return entity;
        }

        /// <summary>Adds an entity (e.g. a clone) as a new object: it gets the next free Id.</summary>
        public void AddNew(BusinessEntity entity)
        {
            entity.Id = GetNextId();
            Add(entity);
        }

        /// <summary>
        /// Returns count names, derived from baseName, that no entity of the type has yet:
        /// baseName_1, baseName_2, ...
        /// </summary>
        public List<string> GetNewNames<T>(string baseName, int count) where T : BusinessEntity
        {
            HashSet<string> used = new HashSet<string>(GetList<T>().Select(e => e.Name).Where(n => n != null));
            List<string> result = new List<string>();
            int index = 1;
            while (result.Count < count)
            {
                string candidate = $"{baseName}_{index++}";
                if (used.Add(candidate))
                {
                    result.Add(candidate);
                }
            }
            return result;
        }

        /// <summary>
        /// A name that no entity of the same kind has (nodes share one name space, edges another).
        /// </summary>
        internal string NewNameFor(BusinessEntity entity)
        {
            Type family = entity is KnotenDO ? typeof(KnotenDO) : entity is KanteDO ? typeof(KanteDO) : entity.GetType();
            string prefix = DefaultNamePrefix(entity.GetType());
            int index = 1;
            while (GetByName(family, $"{prefix}_{index}") != null)
            {
                index++;
            }
            return $"{prefix}_{index}";
        }

        internal static string DefaultNamePrefix(Type type)
        {
            string name = type.Name;
            return name.EndsWith("DO", StringComparison.Ordinal) ? name.Substring(0, name.Length - 2) : name;
        }

        /// <summary>
        /// Adds the entity; a pipe gets its full-flow values computed now and again whenever its
        /// cross-section, levels, length or roughness change.
        /// </summary>
        public override void Add(BusinessEntity entity)
        {
            base.Add(entity);
            if (entity is RohrDO rohr)
            {
                rohr.PropertyChanged -= OnRohrChanged;
                rohr.PropertyChanged += OnRohrChanged;
                if (!FillingFromDatabase)
                {
                    RohrFullCalculator?.CalcFull(rohr);
                }
            }
        }

        public override void Delete(BusinessEntity entity)
        {
            if (entity is RohrDO rohr)
            {
                rohr.PropertyChanged -= OnRohrChanged;
            }
            base.Delete(entity);
        }

        private static readonly HashSet<string> RohrHydraulikProperties = new HashSet<string>
        {
            nameof(RohrDO.Geometrie1), nameof(RohrDO.Geometrie2), nameof(RohrDO.Profiltyp), nameof(RohrDO.Rauhigkeit),
            nameof(RohrDO.Laenge), nameof(RohrDO.SohlhoeheObenNullable), nameof(RohrDO.SohlhoeheUntenNullable), nameof(RohrDO.Geometry)
        };

        private void OnRohrChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!FillingFromDatabase && RohrFullCalculator != null && RohrHydraulikProperties.Contains(e.PropertyName))
            {
                RohrFullCalculator.CalcFull((RohrDO)sender);
            }
        }

        #region variables

        public string GetVariable(string name)
        {
            return GetByName<VariablenDO>(name)?.Inhalt;
        }

        public void SetVariable(string name, string value)
        {
            VariablenDO variable = GetByName<VariablenDO>(name);
            if (variable == null)
            {
                variable = new VariablenDO { Name = name };
                Add(variable);
            }
            variable.Inhalt = value;
        }

        public void DeleteVariable(string name)
        {
            VariablenDO variable = GetByName<VariablenDO>(name);
            if (variable != null)
            {
                Delete(variable);
            }
        }

        #endregion

        /// <summary>
        /// Runs all checks of all entities; the results are in Validator.ResultList.
        /// </summary>
        public void ValidateAll()
        {
            List<ValidateResult> results = new List<ValidateResult>();
            foreach (BusinessEntity entity in GetList<BusinessEntity>())
            {
                entity.Validate(results);
            }
            // Names of network elements must be unique among nodes and among edges.
            foreach (Type family in new[] { typeof(KnotenDO), typeof(KanteDO), typeof(FlaecheDO) })
            {
                IEnumerable<IGrouping<string, BusinessEntity>> duplicates = GetList<BusinessEntity>(e => family.IsInstanceOfType(e) && e.Name != null)
                    .GroupBy(e => e.Name)
                    .Where(g => g.Count() > 1);
                foreach (IGrouping<string, BusinessEntity> group in duplicates)
                {
                    results.Add(new ValidateResult
                    {
                        Typ = Enums.ValidationType.Error,
                        Message = $"Name {group.Key} ist mehrfach vergeben",
                        Objekttyp = group.First().TypeDisplayName,
                        Objektname = group.Key
                    });
                }
            }
            Validator.ResultList = results;
        }

        /// <summary>
        /// Brings the derived values up to date before the model is written to a model database:
        /// pipe lengths and slopes from the geometry and node heights, area sizes.
        /// </summary>
        public void SyncBeforeDoModelDatabase()
        {
            foreach (KanteDO kante in GetList<KanteDO>())
            {
                kante.UpdateGeometry();
            }
            foreach (FlaecheDO flaeche in GetList<FlaecheDO>(f => f.Geometry != null))
            {
                flaeche.Groesse = flaeche.Geometry.Area / 10000.0;
            }
        }

        /// <summary>
        /// Converts a model that was written with an older model database version: values that the
        /// old versions left empty get their derived defaults.
        /// </summary>
        public void Convert(int oldDbVersion)
        {
            if (oldDbVersion >= InfoModellDBVersion)
            {
                return;
            }
            foreach (KnotenDO knoten in GetList<KnotenDO>())
            {
                if (knoten.Gelaendehoehe0 == null && knoten is SchachtDO schacht && schacht.Deckelhoehe0 != null)
                {
                    knoten.Gelaendehoehe = schacht.Deckelhoehe0.Value;
                }
            }
            SyncBeforeDoModelDatabase();
        }

        /// <summary>
        /// Takes over the entities of another system. With tmOnlyNew an entity whose name already
        /// exists for its type is skipped; with Overwrite the existing one is replaced. The taken
        /// entities get new Ids; their references are resolved by name in this system.
        /// </summary>
        public void Merge(ExtranSystem other, EMergeOption option)
        {
            bool setReferences = SetReferences;
            SetReferences = false;
            try
            {
                foreach (BusinessEntity source in other.GetList<BusinessEntity>())
                {
                    BusinessEntity existing = GetByName(source.GetType(), source.Name);
                    if (existing != null && existing.GetType() == source.GetType())
                    {
                        if (option == EMergeOption.tmOnlyNew)
                        {
                            continue;
                        }
                        Delete(existing);
                    }
                    BusinessEntity copy = EntityCloner.Clone(source, this);
                    AddNew(copy);
                }
                if (Koordinatenbezugssystem == null)
                {
                    Koordinatenbezugssystem = other.Koordinatenbezugssystem;
                }
            }
            finally
            {
                SetReferences = setReferences;
            }
        }
    }

    /// <summary>
    /// The model database a system was read from or is written to.
    /// </summary>
    public class ModelDatabase
    {
        public string DatabaseName { get; set; }
    }

    /// <summary>The results of the last ExtranSystem.ValidateAll.</summary>
    public class Validator
    {
        public List<ValidateResult> ResultList { get; set; } = new List<ValidateResult>();
    }

    /// <summary>
    /// Calculates full-flow discharge and velocity of a pipe.
    /// </summary>
    public interface IRohrFullCalculator
    {
        void CalcFull(RohrDO rohr);
    }
}
