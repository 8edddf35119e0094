/*
 * Map tool that shows a result curve for an object picked on the map. It handles click or
 * rectangle input in the same way as MapToolSelectionBase. It searches only the layers the map
 * provides for result curves and lets the user choose when several objects are hit. It then asks
 * the result manager to show the curve for the chosen entity's type name and name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Evdania.Business.Framework;
using Evdania.IO.Logger;
using FogProModule.ObjectDialog.ViewModels;
using FogProModule.ObjectDialog.Views;
using FogProModule.Project;
using FogProModule.ResultManager;

namespace FogProModule.MenuItems;

internal class MapToolShowCurve : MapTool
{
    #region Fields

    /// <summary>
    /// Position of the last left mouse release, cleared after each sketch completion.
    /// </summary>
    private MapPoint _mouseUpPoint;

    #endregion

    #region Constructors

    public MapToolShowCurve()
    {
        IsSketchTool = true;
        SketchType = SketchGeometryType.Rectangle;
        SketchOutputMode = SketchOutputMode.Map;
        // Completing the sketch on release makes a plain click end in OnSketchCompleteAsync with
        // an empty geometry.
        CompleteSketchOnMouseUp = true;
    }

    #endregion

    #region Methods

    protected override Task OnToolActivateAsync(bool active)
    {
        CompleteSketchOnMouseUp = true;
        return base.OnToolActivateAsync(active);
    }

    protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
        // A click without a drag gives an empty sketch, which is replaced here by the stored
        // point.
        if (geometry.IsEmpty && (_mouseUpPoint != null))
        {
            geometry = _mouseUpPoint;
        }

        try
        {
            if (ProjectRepository.Instance.ActionAllowed())
            {
                await ShowObjektdialogForGeometry(geometry);
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message);
            Log.Message(exception);
        }

        _mouseUpPoint = null;
        return await base.OnSketchCompleteAsync(geometry);
    }

    protected override void OnToolMouseUp(MapViewMouseButtonEventArgs args)
    {
        if (args.ChangedButton == System.Windows.Input.MouseButton.Left)
        {
            // Handling the left release routes it to HandleMouseUpAsync, which stores the click
            // point.
            args.Handled = true;
        }
    }

    protected override async Task HandleMouseUpAsync(MapViewMouseButtonEventArgs e)
    {
        // apparently, during a mouse up event while not sketching new geometry, the current mouse position is
        // not passed in OnSketchCompleteAsync, so we have to store the position separately and use that
        await QueuedTask.Run(() => { _mouseUpPoint = MapView.Active.ClientToMap(e.ClientPoint); });
    }

    #endregion
    
    /// <summary>
    /// Shows Objektdialog for objects that show a curve in the result.
    /// </summary>
    /// <param name="geometry"></param>
    public async Task ShowObjektdialogForGeometry(Geometry geometry)
    {
        BusinessEntity? businessEntity = null;
        System.Collections.Generic.List<BusinessEntity>? selectedEntities = null;
        // The layer search runs inside QueuedTask.Run. The resulting list is used afterwards on
        // the calling thread, where the choice dialog can open.
        await QueuedTask.Run(() =>
        {
            FogProModule.Project.ObjectSelectionStrategy objectSelectionStrategy = new FogProModule.Project.ObjectSelectionStrategy(ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayersForResultCurve(),ProjectRepository.Instance.CurrentProject.ExtranSystem);
            selectedEntities = objectSelectionStrategy.GetBusinessEntities(geometry);
        });

        // No hit ends without a message and one hit is used directly. Several hits, for example
        // two overlapping conduits, open a choice dialog.
        switch (selectedEntities.Count)
        {
            case 0:
                return;
            case 1:
                businessEntity = selectedEntities.First();
                break;
            default:
                businessEntity = GetSingleEntityFromUserChoice(selectedEntities);
                break;
        }

        // Null when the user cancelled the choice dialog.
        if (businessEntity == null)
        {
            return;
        }
        
        // The result manager receives the entity's runtime class name together with its Name.
        await ResultManager.ResultManager.Manager.ShowCurve(businessEntity.GetType().Name, businessEntity.Name);
    }
    
    
    /// <summary>
    /// Hilfsmethode: Öffnet einen Dialog, wenn mehr als 1 Objekt innerhalb der sketch gefunden wird
    /// </summary>
    /// <param name="entities"></param>
    /// <returns></returns>
    private BusinessEntity? GetSingleEntityFromUserChoice(System.Collections.Generic.List<BusinessEntity> entities)
    {
        var viewModel = new ObjectListChoiceViewModel(ProjectRepository.Instance.CurrentProject.FogProMap, entities);
        // Owned by the main window and shown modally. SelectedItem is returned only when the
        // dialog is confirmed.
        var view = new ObjectListChoiceView(viewModel) { Owner = System.Windows.Application.Current.MainWindow };
        view.ShowDialog();
        if (viewModel.DialogResult != true)
        {
            return null;
        }

        return viewModel.SelectedItem;
    }
}
