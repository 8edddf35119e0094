/*
 * Creates one SchachtDO in the project's ExtranSystem at the X and Y of a MapPoint and exposes it
 * through Entity, running as a BaseOperation without a progress bar and named by the
 * NeuenSchachtAnlegen resource.
 */
using ArcGIS.Core.Geometry;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Project.ExtranOperations;
using FogProModule.Project;
using FogProModule.Properties;
using Evdania.Business.Framework;
using Evdania.IO.EvdaniaPaths;
using Evdania.Extran.Simulation;
using Evdania.IO.Files;

namespace FogProModule.DrawingTools
{
    internal class AddManholeOperation : BaseOperation
    {
        private readonly Geometry _geometry;
        public BusinessEntity Entity { get; private set; }

        public AddManholeOperation(FogProProject project, Geometry geometry) : base(project)
        {
            _geometry = geometry;
        }

        protected override bool ShowProgressBar => false;

        protected override void ExecuteInnerOperation()
        {
            // Any geometry other than a MapPoint, including null, ends the operation without
            // creating anything, so Entity stays null and callers must check it.
            if (_geometry is not MapPoint mapPoint)
            {
                return;
            }

            var manhole = _project.ExtranSystem.CreateEntity<SchachtDO>();
            manhole.XKoordinate = mapPoint.X;
            manhole.YKoordinate = mapPoint.Y;
            manhole.NewName();
            // Entity is set only after coordinates and name are assigned, so a non-null Entity is
            // always fully placed.
            Entity = manhole;
        }

        protected override string GetOperationName()
        {
            return Resources.NeuenSchachtAnlegen;
        }
    }
}
