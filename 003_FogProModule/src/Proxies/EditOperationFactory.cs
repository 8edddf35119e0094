/*
 * Creates wrapped edit operations and fans the platform's edit-started, edit-completing and
 * edit-completed events out to registered callbacks. Each event has one platform subscription,
 * made when the first callback is added and dropped when its set of callbacks becomes empty; the
 * token field shows whether that subscription is active. Every raised event is wrapped once, and
 * the same proxy is passed to each callback in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Events;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Proxies;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class EditOperationFactory : IEditOperationFactory
{
    /// <summary>
    /// These tokens are null while no platform subscription is held for their event, and the
    /// Subscribe methods test this before subscribing again.
    /// </summary>
    private SubscriptionToken _editStartedToken;
    private SubscriptionToken _editCompletingToken;
    private SubscriptionToken _editCompletedToken;
    /// <summary>
    /// These are sets of delegates, so adding an equal delegate twice keeps one entry: the same
    /// instance method on the same object, subscribed twice, runs once per event.
    /// </summary>
    private readonly HashSet<Action<IEditStartedEventArgs>> _editStartedActions = new HashSet<Action<IEditStartedEventArgs>>();
    private readonly HashSet<Action<IEditCompletingEventArgs>> _editCompletingActions = new HashSet<Action<IEditCompletingEventArgs>>();
    private readonly HashSet<Action<IEditCompletedEventArgs>> _editCompletedActions = new HashSet<Action<IEditCompletedEventArgs>>();
    public IEditOperation GetEditOperation()
    {
        return new EditOperationProxy(new EditOperation());
    }

    public void SubscribeEditStartedEvent(Action<IEditStartedEventArgs> action)
    {
        // Only the first subscriber hooks the platform event; later ones just join the set.
        if (_editStartedToken == null)
        {
            _editStartedToken = EditStartedEvent.Subscribe(OnEditStarted);
        }
        
        _editStartedActions.Add(action);
    }

    private void OnEditStarted(EditStartedEventArgs args)
    {
        var convertedArgs = new EditStartedEventArgsProxy(args);
        foreach (var editStartedAction in _editStartedActions)
        {
            editStartedAction(convertedArgs);
        }
    }

    public void UnsubscribeEditStartedEvent(Action<IEditStartedEventArgs> action)
    {
        if (_editStartedActions.Contains(action))
        {
            _editStartedActions.Remove(action);
        }

        // Once the last callback is gone, the platform subscription is released and the token
        // cleared, so a later Subscribe hooks the event anew.
        if (!_editStartedActions.Any())
        {
            EditStartedEvent.Unsubscribe(_editStartedToken);
            _editStartedToken = null;
        }
    }

    public void SubscribeEditCompletingEvent(Action<IEditCompletingEventArgs> action)
    {
        if (_editCompletingToken == null)
        {
            _editCompletingToken = EditCompletingEvent.Subscribe(OnEditCompleting);
        }
        
        _editCompletingActions.Add(action);
    }

    private void OnEditCompleting(EditCompletingEventArgs args)
    {
        var convertedArgs = new EditCompletingEventArgsProxy(args);
        foreach (var editCompletingAction in _editCompletingActions)
        {
            editCompletingAction(convertedArgs);
        }
    }

    public void UnsubscribeEditCompletingEvent(Action<IEditCompletingEventArgs> action)
    {
        if (_editCompletingActions.Contains(action))
        {
            _editCompletingActions.Remove(action);
        }
        
        if (!_editCompletingActions.Any())
        {
            EditCompletingEvent.Unsubscribe(_editCompletingToken);
            _editCompletingToken = null;
        }
    }

    public void SubscribeEditCompletedEvent(Action<IEditCompletedEventArgs> action)
    {
        if (_editCompletedToken == null)
        {
            _editCompletedToken = EditCompletedEvent.Subscribe(OnEditCompleted);
        }
        
        _editCompletedActions.Add(action);
    }

    private Task OnEditCompleted(EditCompletedEventArgs args)
    {
        EditCompletedEventArgsProxy argsProxy = new EditCompletedEventArgsProxy(args);   
        // The callbacks run on the queued task rather than on the publishing thread, and the
        // returned task lets the event await their completion. The Creates, Deletes and Modifies
        // dictionaries are built there when read.
        return QueuedTask.Run(() =>
        {
            foreach (var editCompletedAction in _editCompletedActions)
            {
                editCompletedAction(argsProxy);
            }
        });
    }

    public void UnsubscribeEditCompletedEvent(Action<IEditCompletedEventArgs> action)
    {
        if (_editCompletedActions.Contains(action))
        {
            _editCompletedActions.Remove(action);
        }
        
        if (!_editCompletedActions.Any())
        {
            EditCompletedEvent.Unsubscribe(_editCompletedToken);
            _editCompletedToken = null;
        }
    }
}
