// Stands in for ArcGIS.Desktop.Framework.Threading.Tasks.Progressor, ProgressorSource and ProgressDialog: progress goes to the console.
using System;

namespace ArcGIS.Desktop.Framework.Threading.Tasks
{
    public class Progressor
    {
        private uint _value;

        internal Progressor(string message, uint max)
        {
            Message = message;
            Max = max;
        }

        public string Message { get; }

        public uint Max { get; }

        /// <summary>Each change of the value is written as "message: value/max".</summary>
        public uint Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    Console.WriteLine($"{Message}: {value}/{Max}");
                }
            }
        }
    }

    public class ProgressorSource : IDisposable
    {
        public ProgressorSource(string message, bool delayedShow = false)
        {
            Progressor = new Progressor(message, 100);
        }

        /// <summary>Reports to the dialog's progressor.</summary>
        public ProgressorSource(ProgressDialog progressDialog)
        {
            Progressor = progressDialog.Progressor;
        }

        public Progressor Progressor { get; }

        public void Dispose()
        {
        }
    }

    public class ProgressDialog : IDisposable
    {
        /// <summary>
        /// Unlike ArcGIS Pro, whose dialog opens a window with a cancel button unless
        /// hideCancelButton is set, this stub ignores that argument and Show only prints the
        /// message.
        /// </summary>
        public ProgressDialog(string message, uint maxValue = 100, bool hideCancelButton = false)
        {
            Progressor = new Progressor(message, maxValue);
        }

        internal Progressor Progressor { get; }

        public void Show()
        {
            Console.WriteLine(Progressor.Message);
        }

        public void Dispose()
        {
        }
    }
}
