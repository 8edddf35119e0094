/*
 * Declares the protobuf enum of protocol versions, with OriginalName keeping each wire name,
 * including the mixed-case activeVersion.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Evdania.ViewerSrv.Proto {

  #region Enums
  public enum HeViewerSrvProto_Versions {
    /// <summary>
    /// V1 takes zero, so an unset version field reads as V1.
    /// </summary>
    [pbr::OriginalName("V1")] V1 = 0,
    [pbr::OriginalName("activeVersion")] ActiveVersion = 1,
  }

  #endregion

}

#endregion Designer generated code
