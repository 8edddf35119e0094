/*
 * Map tool that drives a two-phase manual assignment through a ManualAssigner. In the first phase,
 * rectangle or click selections pick source features. After Space switches phases, a selection
 * picks the target, and the sources are assigned to it. A successful assignment clears the
 * selection and returns to source mode. Every activation creates a fresh assigner for the current
 * project and shows its panel, and deactivation hides it. In the assigner's deletion mode, Space
 * deletes the assignments instead of switching phases.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using FogProModule.ManualAssignment;
using FogProModule.Project;
using Evdania.IO.Logger;

namespace FogProModule.MenuItems;

internal class MapToolManualAssignment : MapToolSelectionBase
{
    #region Fields

    /// <summary>
    /// True while picks add to the source set, false while they choose the target. Set it through
    /// IsSelectingSource so the cursor changes with it.
    /// </summary>
    private bool _isSelectingSource = true;
    private ManualAssigner _assigner;

    #endregion

    #region Properties

    private bool IsSelectingSource
    {
        get => _isSelectingSource;
        set
        {
            _isSelectingSource = value;
            SetCursor();
        }
    }

    #endregion

    #region Constructor

    public MapToolManualAssignment()
    {
        // Created hidden. OnToolActivateAsync replaces this instance, so it only stands in until
        // the first activation.
        _assigner = new ManualAssigner(ProjectRepository.Instance.CurrentProject);
        _assigner.Hide();
    }

    #endregion

    protected override async Task ProcessGeometryAsync(ArcGIS.Core.Geometry.Geometry geometry)
    {
        try
        {
            if (!ProjectRepository.Instance.ActionAllowed())
            {
                return;
            }

            if (IsSelectingSource)
            {
                // With Shift held, a pick toggles features in and out of the source selection
                // (XOR). Without Shift, picks accumulate.
                var combinationMethod = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)
                    ? SelectionCombinationMethod.XOR
                    : SelectionCombinationMethod.Add;

                await _assigner.SelectSourcesAsync(geometry, combinationMethod);
            }
            else
            {
                var success = await _assigner.FindTargetAndAssignAsync(geometry);
                // If the assignment fails, the tool stays in target mode so the user can pick
                // again.
                if (success)
                {
                    await _assigner.ClearSelectionAsync();
                    IsSelectingSource = true;
                }
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message);
            Log.Message(exception);
        }
    }

    protected override Task OnToolActivateAsync(bool hasMapViewChanged)
    {
        IsSelectingSource = true;
        _assigner = new ManualAssigner(ProjectRepository.Instance.CurrentProject);
        _assigner.Show();
        return base.OnToolActivateAsync(hasMapViewChanged);
    }

    protected override Task OnToolDeactivateAsync(bool hasMapView)
    {
        _assigner.Hide();
        return base.OnToolDeactivateAsync(hasMapView);
    }

    protected override void OnToolKeyDown(MapViewKeyEventArgs args)
    {
        // Marking every key as handled makes the framework pass it on to HandleKeyDownAsync.
        args.Handled = true;
    }

    protected override async Task HandleKeyDownAsync(MapViewKeyEventArgs args)
    {
        if (args.Key == Key.Space)
        {
            if (_assigner.IsDeleting)
            {
                // Space deletes the existing assignments immediately while in deletion mode
                await _assigner.DeleteAssignmentsAsync();
                await _assigner.ClearSelectionAsync();
                IsSelectingSource = true;
            }
            else
            {
                // Space toggles between target and source selection
                IsSelectingSource = !IsSelectingSource;
            }
        }
        else if (args.Key == Key.C)
        {
            // C removes the current selection and sets focus to source selection
            await _assigner.ClearSelectionAsync();
            IsSelectingSource = true;
        }
    }

    private void SetCursor()
    {
        // Cross marks source selection and Pen marks target selection. UpdateCursor applies the
        // change at once instead of waiting for the next mouse move.
        if (_isSelectingSource)
        {
            Cursor = Cursors.Cross;
        }
        else
        {
            Cursor = Cursors.Pen;
        }

        this.UpdateCursor();
    }
}
