// Stands in for ArcGIS.Desktop.Framework.IPlugInWrapper, the host's command wrapper around a DAML control.
using System;
using System.Windows.Input;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Utilities;

namespace ArcGIS.Desktop.Framework
{
    public interface IPlugInWrapper
    {
        string ID { get; }

        string Caption { get; }

        object LargeImage { get; }

        /// <summary>Whether the control's DAML condition is met.</summary>
        bool IsRelevant { get; }

        /// <summary>Relevant and not switched off by the plug-in itself.</summary>
        bool Enabled { get; }
    }

    /// <summary>
    /// The wrapper is the control's command: Execute clicks the plug-in (creating it first), on the host's
    /// UI thread stand-in, and returns when the click and all it awaits are done.
    /// </summary>
    internal sealed class PlugInWrapper : IPlugInWrapper, ICommand
    {
        private readonly DamlComponent _entry;
        private object _plugIn;

        internal PlugInWrapper(DamlComponent entry)
        {
            _entry = entry;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public string ID => _entry.Id;

        public string Caption => (_plugIn as PlugIn)?.Caption ?? _entry.Caption;

        public object LargeImage => (_plugIn as PlugIn)?.LargeImage ?? _entry.LargeImage;

        public bool IsRelevant => FrameworkApplication.IsConditionMet(_entry.Condition);

        public bool Enabled => IsRelevant && ((_plugIn as PlugIn)?.Enabled ?? true);

        internal object GetPlugIn()
        {
            lock (_entry)
            {
                if (_plugIn == null)
                {
                    object plugIn = FrameworkApplication.CreatePlugIn(_entry);
                    if (plugIn is PlugIn p)
                    {
                        p.ID = _entry.Id;
                        p.Caption ??= _entry.Caption;
                        p.LargeImage ??= _entry.LargeImage;
                    }

                    _plugIn = plugIn;
                }

                return _plugIn;
            }
        }

        public bool CanExecute(object parameter) => Enabled;

        public void Execute(object parameter)
        {
            if (!Enabled)
            {
                Console.WriteLine($"{ID} is disabled (condition {_entry.Condition ?? "-"} not met).");
                return;
            }

            object plugIn = GetPlugIn();
            if (plugIn is not PlugIn p)
            {
                throw new InvalidOperationException($"{ID}: {plugIn.GetType().FullName} is no plug-in the host can click.");
            }

            UiThread.Run(() => p.Click(parameter));
        }
    }
}
