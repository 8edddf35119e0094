/*
 * Specializes the series-of-conduits drawing tool for culverts. It reports itself as a culvert
 * tool and presets the shared view model so new conduits start as transport conduits of kind
 * Stueber.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;

using Evdania.Business.Framework;
using Evdania.IO.Logger;
using Evdania.Extran.Data.DataObjects;

using FogProModule.DrawingTools.UI.ViewModels;
using FogProModule.MenuItems;
using FogProModule.Project;

namespace FogProModule.DrawingTools
{
  internal class MapToolDrawCulvert : MapToolDrawSeriesOfConduits
  {
    protected override bool IsCulvertTool => true;

    protected override void AdaptViewModel(SeriesOfConduitsViewModel viewModel)
    {
      viewModel.IsTransportConduit = true;
      viewModel.SelectedConduitType = EKanalart.Stueber;
    }
  }
}
