// Stands in for WPF's keyboard key enum (System.Windows.Input.Key) on Linux.
namespace System.Windows.Input
{
    /// <summary>
    /// The keys' numbers come from the callers, compiled against the real enum.
    /// </summary>
    public enum Key
    {
        None = 0,
        Space = 18,
        C = 46,
        LeftShift = 116,
        RightShift = 117
    }
}
