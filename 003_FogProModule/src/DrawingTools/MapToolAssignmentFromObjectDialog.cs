using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using Evdania.IO.Logger;
using Evdania.Extran.Data.DataObjects;

using FogProModule.Project;
using ArcGIS.Desktop.Core;
using Evdania.Business.Framework;
using FogProModule.Project.ObjectDialog;
using Evdania.Business.Framework.CommonValidation;

namespace FogProModule.DrawingTools
{
  /// <summary>
  /// Zuordnungstool, um Schalter, Leitungen etc bequem selbst in die Karte zu zeichnen
  /// </summary>
  /// <remarks>
  /// Ähnlich dem DrawingTool
  /// </remarks>
  internal class MapToolAssignmentFromObjectDialog : MapTool
  {
    /// <summary>
    /// Speichert, welchem Tool aktiv war, bevor dieses Tool aktiviert wurde
    /// </summary>
    public static string ToolBefore { get; set; } = null;
    /// <summary>
    /// This is static like ToolBefore: it is set before the tool is activated and shared by every
    /// instance. It reaches the operation unchanged.
    /// </summary>
    public static Type TypeToAssign { get; set; } = null;
    public static Action<BusinessEntity> AssignmentAction { get; set; } = null;

    /// <summary>
    /// Set by the mouse-up handler and used as the fallback when the sketch comes back empty.
    /// </summary>
    private MapPoint _clickPoint = null;

    #region Konstruktor
    public MapToolAssignmentFromObjectDialog()
    {
      IsSketchTool = true;
      //Select the type of construction tool you wish to implement. 
      //Make sure that the tool is correctly registered with the correct component category type in the daml
      SketchType = SketchGeometryType.Point;

      SketchOutputMode = SketchOutputMode.Map;

      // Completing on mouse up makes a single click finish the point sketch.
      CompleteSketchOnMouseUp = true;

    }
    #endregion Konstruktor

    #region Overrides

    protected override Task OnToolActivateAsync(bool active)
    {
      // Set again on every activation, so one-click completion holds even if it was changed while
      // the tool was inactive.
      CompleteSketchOnMouseUp = true;

      return base.OnToolActivateAsync(active);
    }
    protected async override Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
      // An empty sketch falls back to the clicked point, so a plain click still supplies a
      // location.
      if (geometry.IsEmpty && _clickPoint != null)
        geometry = _clickPoint;

      try
      {
        // Nothing is assigned without permission or without an assignment action. The sketch still
        // completes and the previous tool is still restored.
        if (ProjectRepository.Instance.ActionAllowed() && AssignmentAction != null)
        {
          var operation = new OperationAssignFromObjectDialog(ProjectRepository.Instance.CurrentProject, TypeToAssign, geometry, AssignmentAction);
          await operation.Execute();
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
      finally
      {
        // Cleared on every path, so an old click can never stand in for the next sketch.
        _clickPoint = null;
      }

      bool ret = await base.OnSketchCompleteAsync(geometry);

      if (ToolBefore != null)
      {
        // Switching back is not awaited. Only a recorded previous tool is restored.
        _ = FrameworkApplication.SetCurrentToolAsync(ToolBefore);
      }

      return ret;
    }

    #endregion Overrides

    protected override void OnToolMouseUp(MapViewMouseButtonEventArgs args)
    {
      if (args.ChangedButton == MouseButton.Left)
      {
        // Marking the left-button release as handled is what makes HandleMouseUpAsync run.
        args.Handled = true;
      }
    }

    protected override async Task HandleMouseUpAsync(MapViewMouseButtonEventArgs e)
    {
      // The client point is turned into a map point on the queued worker thread.
      await QueuedTask.Run(() =>
      {
        // Punkt im clicken, um die Zeichnung abzuschließen
        _clickPoint = MapView.Active.ClientToMap(e.ClientPoint);
      });
    }
  }
}
