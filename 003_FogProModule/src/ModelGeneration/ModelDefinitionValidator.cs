/*
 * Decides whether the model definition may be exported by checking for fatal errors, first on the
 * parameter set and then on the entity types. Five checks always run; the other entity types are
 * checked only when the parameter flag that exports them is set. The first fatal error found makes
 * Validate return false, and the exporter then throws a ValidationException.
 */
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration
{
    internal class ModelDefinitionValidator
    {
        private readonly ExtranSystem _extranSystem;
        private readonly ModellgeneratorparametersatzDO _parametersatz;

        public ModelDefinitionValidator(ExtranSystem extranSystem, ModellgeneratorparametersatzDO parametersatz)
        {
            _extranSystem = extranSystem;
            _parametersatz = parametersatz;
        }

        public bool Validate()
        {
            // A broken parameter set stops validation before any entities are examined.
            if (_parametersatz.HasFatalErrors)
            {
                return false;
            }


            if (!ValidateAll<SegmentklasseDO>())
            {
                return false;
            }

            if (!ValidateAll<Bodenklasse2DDO>())
            {
                return false;
            }

            if (!ValidateAll<Modellgrenze2DDO>())
            {
                return false;
            }

            if (!ValidateAll<FlaecheDO>())
            {
                return false;
            }

            // Optional types are checked only when their flag is set, so errors in data that will
            // not be exported do not block generation.
            if (_parametersatz.Bruchkanten && !ValidateAll<BruchkanteDO>())
            {
                return false;
            }

            if (_parametersatz.Detailgebiete && !ValidateAll<DetailgebietDO>())
            {
                return false;
            }

            if (_parametersatz.Gebaeude && !ValidateAll<Abflusshindernis2DDO>())
            {
                return false;
            }

            if (_parametersatz.Kontrollquerschnitte && !ValidateAll<KontrollquerschnittDO>())
            {
                return false;
            }

            if (_parametersatz.Strasseneinlaeufe && !ValidateAll<StrassenablaufDO>())
            {
                return false;
            }

            if (_parametersatz.Massnahmen && !ValidateAll<GelaendeaenderungDO>())
            {
                return false;
            }

            if (_parametersatz.Randbedingungen && !ValidateAll<RandbedingungDO>())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false at the first entity with fatal errors; an empty list counts as valid.
        /// </summary>
        private bool ValidateAll<T>()
            where T : BusinessEntity
        {
            foreach (var entity in _extranSystem.GetList<T>())
            {
                if (entity.HasFatalErrors)
                    return false;
            }

            return true;
        }
    }
}
