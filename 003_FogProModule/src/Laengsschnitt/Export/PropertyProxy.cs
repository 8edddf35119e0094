/*
 * Wraps one reflected property of an object as a bindable Value. Reads return the property's
 * value. Each write runs the current project's before-operation hook, then sets the property, then
 * runs the after-operation hook.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using FogProModule.Common.ProgressBars;
using FogProModule.Project;

namespace FogProModule.Laengsschnitt.Export
{
    public class PropertyProxy : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly object _entity;
        private readonly PropertyInfo _prop;
        private readonly Func<string, Task> _beforeSet;
        private readonly Func<string, Task> _afterSet;

        public PropertyProxy(object entity, PropertyInfo prop)
        {
            _entity = entity;
            _prop = prop;

            // The project is looked up from ProjectRepository.Instance each time a hook runs, not
            // when the proxy is created. The after-hook label has the form "DeclaringType -
            // PropertyName".
            _beforeSet = async (_) => await ProjectRepository.Instance.CurrentProject.BeforeExtranOperation();
            _afterSet = async (_) => await ProjectRepository.Instance.CurrentProject.AfterExtranOperation(prop.DeclaringType.Name + " - " + prop.Name, new DummyProgressor());
        }

        public object Value
        {
            get => _prop.GetValue(_entity);
            set
            {
                // The write is not awaited, so a read straight after setting may still return the
                // old value.
                _ = SetValueInOrderAsync(value);
            }

        }

        private async Task SetValueInOrderAsync(object value)
        {
            // The before-hook is awaited before the property is changed.
            if (_beforeSet != null) await _beforeSet(_prop.Name);
            _prop.SetValue(_entity, value);
            if (_afterSet != null) await _afterSet(_prop.Name);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
    }
}
