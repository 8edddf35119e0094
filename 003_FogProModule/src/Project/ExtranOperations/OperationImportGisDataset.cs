using Evdania.HE_Editor.Core;
using Evdania.HE_Editor.Core.Datenuebernahme;
using FogProModule.ImportExport.GIS;

namespace FogProModule.Project.ExtranOperations
{
    /// <summary>
    /// Shows the editor's data takeover, which reads a GIS data set into the object model. The data
    /// set is picked in ArcGIS Pro: the editor gets the provider that asks for it and checks its
    /// coordinate system against the project.
    /// </summary>
    internal class OperationImportGisDataset : BaseOperation
    {
        /// <summary>
        /// The form is created by the editor from its full type name.
        /// </summary>
        private const string DialogTypeName = "Evdania.HE_Editor.Core.Datenuebernahme.FrmDatenuebernahme";

        public OperationImportGisDataset(FogProProject project) : base(project)
        {
        }

        protected override bool ShowProgressBar => true;

        protected override void ExecuteInnerOperation()
        {
            EditorManager.Manager.AddAdditionalViewModelContext(typeof(IFeatureSetProvider),
                new ArcGISProFeatureSetProvider(_project.SpatialReference));
            ShowDialog(DialogTypeName);
        }

        protected override string GetOperationName()
        {
            return Properties.Resources.ImportGisDatensatz;
        }
    }
}
