// Stands in for WPF's cursors, mouse buttons and keyboard state (System.Windows.Input) on Linux.
namespace System.Windows.Input
{
    public sealed class Cursor
    {
        internal Cursor(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public static class Cursors
    {
        public static Cursor Cross { get; } = new Cursor("Cross");
        public static Cursor Pen { get; } = new Cursor("Pen");
    }

    public enum MouseButton
    {
        Left = 0,
        Middle = 1,
        Right = 2
    }

    /// <summary>
    /// There is no keyboard here: no key is ever held down.
    /// </summary>
    public static class Keyboard
    {
        public static bool IsKeyDown(Key key) => false;
    }
}
