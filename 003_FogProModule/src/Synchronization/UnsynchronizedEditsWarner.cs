using ArcGIS.Core.Data;
using ArcGIS.Core.Events;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using System;
using System.Threading.Tasks;
using FogProModule.Common;
using FogProModule.Properties;

namespace FogProModule.Synchronization;

/// <summary>
/// Warns once per detected save of FogPro data that happened outside an edit operation, by counting
/// Save completions between EditCompleting events.
/// </summary>
class UnsynchronizedEditsWarner : IDisposable
{
  private readonly Geodatabase _fogProGeodatabase;
  private bool _hasFiredEditCompleting;
  private int _editCompletedCount;
  private bool _isFieldCalculationWithEditOperation;
  private DateTime? _lastMessageTime;
  private readonly SubscriptionToken _editCompletingToken;
  private readonly SubscriptionToken _editCompletedToken;

  public UnsynchronizedEditsWarner(Geodatabase fogProGeodatabase)
  {
    _fogProGeodatabase = fogProGeodatabase;
    _editCompletingToken = EditCompletingEvent.Subscribe(OnEditCompleting);
    _editCompletedToken = EditCompletedEvent.Subscribe(OnEditCompleted);
  }

  private async Task OnEditCompleted(EditCompletedEventArgs arg)
  {
    if (arg.CompletedType != EditCompletedType.Save)
      return;

    // Counts Save completions since the last EditCompleting; only the pattern of two in a row
    // without EditCompleting triggers the warning.
    _editCompletedCount++;
    if (_isFieldCalculationWithEditOperation)
    {
      // When performing a field calculation during an active edit session, two EditCompleted events are raised.
      // The second one signals that the field calculation is done.

      const int expectedCountForFieldCalculation = 2;
      if (_editCompletedCount == expectedCountForFieldCalculation)
      {
        _editCompletedCount = 0;
        _isFieldCalculationWithEditOperation = false;
      }
    }
    else if(_hasFiredEditCompleting)
    {
      // Means: There was an edit operation

      _editCompletedCount = 0;
    }
    else
    {
      // There is no edit operation in progress.

      const int expectedCountForSaveOutsideEditOperation = 2;
      // Two Save completions with no EditCompleting in between are taken as a save outside edit
      // operations.
      if (_editCompletedCount == expectedCountForSaveOutsideEditOperation)
      {
        // We have detected a save of changed data outside of edit operations and potentially in a FogPro GDB.

        // We check whether there are any FogPro tables in the EditCompletedEventArgs.
        // If not, we don't need to display a message because the FogPro gdb was not modified.
        bool fogProTableInvolved = false;
        // Stops at the first member whose table has rows and belongs to the FogPro geodatabase;
        // each check runs on the queued thread.
        foreach (var member in arg.Members)
        {
          if (await IsFogProTableWithRows(member))
          {
            fogProTableInvolved = true;
            break;
          }
        }

        if (fogProTableInvolved)
        {
          // Suppresses repeated messages within five seconds, so several saves in quick succession
          // show only one dialog.
          if (_lastMessageTime is null || (DateTime.Now - _lastMessageTime.Value).TotalSeconds > 5)
          {
            MessageBox.Show(Resources.AenduerungAusserhalbEditOperation + Environment.NewLine + Environment.NewLine + Resources.AenduerungAusserhalbEditOperationAnweisung);
            _lastMessageTime = DateTime.Now;
          }
        }

        // Reset so the next pair of saves is counted from zero.
        _editCompletedCount = 0;   
      }
    }

    // Cleared after every Save so the next completion is judged on its own.
    _hasFiredEditCompleting = false;
  }
  
  private void OnEditCompleting(EditCompletingEventArgs args)
  {
     var editOperationType = args.Operation.EditOperationType;
     var editOperationName = args.Operation.Name;

     // An operation with neither name nor type is treated as a field calculation, which raises two
     // Save completions instead of one.
     _isFieldCalculationWithEditOperation = editOperationName is null && editOperationType is null;
     // Starts a fresh count for the operation now completing.
     _editCompletedCount = 0;
     _hasFiredEditCompleting = true;
  }

  /// <summary>
  /// Unsubscribes both handlers; without this the events keep the instance alive and it keeps
  /// warning.
  /// </summary>
  public void Dispose()
  {
    EditCompletingEvent.Unsubscribe(_editCompletingToken);
    EditCompletedEvent.Unsubscribe(_editCompletedToken);
  }

  /// <summary>
  /// Must run on the queued thread because table counts and datastores are read there; empty tables
  /// never count as involved.
  /// </summary>
  private async Task<bool> IsFogProTableWithRows(MapMember mapMember)
  {
    bool isFogProTableWithRows = false;
    await QueuedTask.Run(() =>
    {
      Geodatabase geodatabase = null;
      if (mapMember is StandaloneTable table)
      {
        var tableCore = table.GetTable();
        if (tableCore.GetCount() > 0)
        {
          geodatabase = tableCore.GetDatastore() as Geodatabase;
        }
      }
      else if (mapMember is FeatureLayer featureLayer)
      {
        var featureClass = featureLayer.GetOriginFeatureClass();
        if (featureClass.GetCount() > 0)
        {
          try
          {
            // For a joined layer the origin table decides which geodatabase the edit belongs to.
            if (featureClass.IsJoinedTable())
              geodatabase = featureClass.GetJoin().GetOriginTable().GetDatastore() as Geodatabase;
            else
              geodatabase = featureClass.GetDatastore() as Geodatabase;
          }
          catch (InvalidOperationException)
          {
            // If the feature class doesn't have a geodatabase, for example when is a shapefile.
          }
        }
      }

      // Geodatabases are compared by handle, since different instances may refer to the same
      // database.
      isFogProTableWithRows = geodatabase is not null && geodatabase.Handle == _fogProGeodatabase.Handle;
    });

    return isFogProTableWithRows;
  }
}
