/*
 * Pairs a tree's root node with its Datenbank, result type and a message.
 */
namespace FogPro.Grpc
{
    public interface ITreeViewStructure
    {
        string Message { get; }
        string Datenbank { get; }
        string ResultType { get; }
        ITreeNode MainNode { get; }
    }
}
