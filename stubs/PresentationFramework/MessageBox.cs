// Stands in for WPF's System.Windows.MessageBox on Linux: the message goes to the console, as the host stand-in's message box does.
namespace System.Windows
{
    public static class MessageBox
    {
        /// <summary>Writes the message to the console; the one button there is counts as pressed.</summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.WriteLine(messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
