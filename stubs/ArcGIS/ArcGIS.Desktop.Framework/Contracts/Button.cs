// Stands in for ArcGIS.Desktop.Framework.Contracts.Button and CheckBox, the DAML button and check box plug-ins.
namespace ArcGIS.Desktop.Framework.Contracts
{
    public abstract class Button : PlugIn
    {
        protected virtual void OnClick()
        {
        }

        internal override void Click(object parameter) => OnClick();
    }

    public abstract class CheckBox : PlugIn
    {
        private bool? _isChecked = false;

        public bool? IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        protected virtual void OnClick()
        {
        }

        /// <summary>As a check box does, the click first toggles the check mark and then runs OnClick.</summary>
        internal override void Click(object parameter)
        {
            IsChecked = IsChecked != true;
            OnClick();
        }
    }
}
