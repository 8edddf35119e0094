using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FogProModule.Common;

namespace FogProModule.Project.ExtranOperations
{
    /// <summary>
    /// Sets the size (ha) of drawn single areas from their geometry: of all areas, of the areas
    /// selected in the map or of the areas of one group.
    /// </summary>
    internal class OperationRefreshAreaSizes : BaseOperation
    {
        private List<FlaecheDO> _flaechen = [];
        private int _anzahlAktualisiert;

        public OperationRefreshAreaSizes(FogProProject project) : base(project)
        {
        }

        protected override bool ShowProgressBar => true;

        /// <summary>
        /// Returns the message that tells how many sizes were changed.
        /// </summary>
        public async Task<string> ExecuteAsync(FogProSelectionType selectionType, GruppeDO gruppe)
        {
            _flaechen = await GetFlaechenAsync(selectionType, gruppe);
            await Execute();

            return $"{Properties.Resources.ErfolgsmeldungRefreshAreaSizes1} {_anzahlAktualisiert} {Properties.Resources.ErfolgsmeldungRefreshAreaSizes2}";
        }

        private async Task<List<FlaecheDO>> GetFlaechenAsync(FogProSelectionType selectionType, GruppeDO gruppe)
        {
            switch (selectionType)
            {
                case FogProSelectionType.Selection:
                    var selection = new SelectionToFlaechenList
                    {
                        Geodatabase = _project.EsriGeodatabase,
                        ExtranSystem = _project.ExtranSystem
                    };
                    return (await selection.GetObjekte()).OfType<FlaecheDO>().ToList();
                case FogProSelectionType.Group:
                    return gruppe == null ? [] : gruppe.GetElementListe().OfType<FlaecheDO>().ToList();
                default:
                    return _project.ExtranSystem.GetList<FlaecheDO>();
            }
        }

        protected override void ExecuteInnerOperation()
        {
            _anzahlAktualisiert = 0;
            foreach (FlaecheDO flaeche in _flaechen)
            {
                // An area without a drawn polygon has a square of its size as geometry, so its
                // size is given, not measured.
                if (!flaeche.Polygonflaeche || flaeche.Geometry == null)
                {
                    continue;
                }

                double groesse = flaeche.Geometry.Area / 10000.0;
                if (flaeche.Groesse != groesse)
                {
                    flaeche.Groesse = groesse;
                    _anzahlAktualisiert++;
                }
            }
        }

        protected override string GetOperationName()
        {
            return Properties.Resources.FlaechengroessenAktualisieren;
        }
    }
}
