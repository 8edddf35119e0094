/*
 * Read-only tree node with a name, display text and tooltip; Nodes holds its children, so trees
 * nest recursively.
 */
using System.Collections.Generic;

namespace FogPro.Grpc
{
    public interface ITreeNode
    {
        string Name { get; }
        string DisplayName { get; }
        string Tooltip { get; }
        IList<ITreeNode> Nodes { get; }
    }
}
