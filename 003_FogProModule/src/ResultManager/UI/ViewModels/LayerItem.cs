/*
 * Holds one result layer for the result manager list, with a fixed type and name and a tick state
 * that raises PropertyChanged only when its value changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FogProModule.ResultManager.UI.ViewModels
{
    /// <summary>
    /// One result layer the user can tick in the result manager; only ticked ones are loaded.
    /// </summary>
    public class LayerItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public LayerItem(ResultLayerType type, string name)
        {
            Type = type;
            Name = name;
        }

        public ResultLayerType Type { get; }

        public string Name { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (value == _isChecked)
                    return;
                _isChecked = value;
                // CallerMemberName supplies "IsChecked" here, so bound views update that property.
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscriber the event is null, and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
