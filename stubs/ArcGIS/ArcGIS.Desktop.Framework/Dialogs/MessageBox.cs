// Stands in for ArcGIS.Desktop.Framework.Dialogs.MessageBox: the text goes to the console and the default answer comes back.
using System;
using System.Threading;
using System.Windows;

namespace ArcGIS.Desktop.Framework.Dialogs
{
    public static class MessageBox
    {
        private static readonly AsyncLocal<Func<string, string, MessageBoxButton, MessageBoxResult>> AnswerOfCaller
            = new AsyncLocal<Func<string, string, MessageBoxButton, MessageBoxResult>>();

        /// <summary>
        /// The user's answer (text, caption, buttons) for the message boxes of the calling flow; set by a
        /// test for its own calls. When null, the default answer is returned.
        /// </summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> Answer
        {
            get => AnswerOfCaller.Value;
            set => AnswerOfCaller.Value = value;
        }

        public static MessageBoxResult Show(string messageText, string caption = "", MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            Console.WriteLine(string.IsNullOrEmpty(caption) ? messageText : $"{caption}: {messageText}");
            Func<string, string, MessageBoxButton, MessageBoxResult> answer = Answer;
            if (answer != null)
            {
                return answer(messageText, caption, button);
            }

            // The default answer is the given default result, else the first button (OK or Yes).
            if (defaultResult != MessageBoxResult.None)
            {
                return defaultResult;
            }

            return button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel ? MessageBoxResult.Yes : MessageBoxResult.OK;
        }

        /// <summary>The owner window plays no part here; it is typed object so that this call needs no WPF window type.</summary>
        public static MessageBoxResult Show(object owner, string messageText, string caption = "", MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
            => Show(messageText, caption, button, icon, defaultResult);
    }
}
