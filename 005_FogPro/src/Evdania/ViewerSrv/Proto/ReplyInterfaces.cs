using System.Collections.Generic;
using System.Linq;
using FogPro.Grpc;

namespace Evdania.ViewerSrv.Proto
{
    // The generated replies are handed out by FogPro.Grpc.Client as its interfaces. Repeated
    // fields and message-typed fields are adapted here; the string fields match by name.

    public partial class TreeViewStructureReply : ITreeViewStructure
    {
        ITreeNode ITreeViewStructure.MainNode => MainNode;
    }

    public partial class TreeNode : ITreeNode
    {
        IList<ITreeNode> ITreeNode.Nodes => Nodes.Cast<ITreeNode>().ToList();
    }

    public partial class OpenDatabasesInfoReply : IOpenDatabasesInfo
    {
        IList<IOpenDatabaseInfo> IOpenDatabasesInfo.DatabaseInfos => DatabaseInfos.Cast<IOpenDatabaseInfo>().ToList();
    }

    public partial class OpenDatabaseInfo : IOpenDatabaseInfo
    {
        IList<string> IOpenDatabaseInfo.ResultTypes => ResultTypes;
    }
}
