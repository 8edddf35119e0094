using System;
using Evdania.IO.Logger;

namespace Evdania.Business.Framework
{
    /// <summary>Takes messages of the libraries (licence, checks) for the user.</summary>
    public interface IMessageReceiver
    {
        void ShowMessage(string message, string caption);
    }

    /// <summary>
    /// The message receiver of the ArcGIS Pro add-in: every message is logged and handed to
    /// MessageShown, which the add-in connects to its message box.
    /// </summary>
    public class ArcGisProMessageReceiver : IMessageReceiver
    {
        public static event Action<string, string> MessageShown;

        public void ShowMessage(string message, string caption)
        {
            Log.Message($"{caption}: {message}");
            MessageShown?.Invoke(message, caption);
        }
    }
}
