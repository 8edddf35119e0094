#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Evdania.ViewerSrv.Proto {

  #region Enums
  public enum DataType {
    /// <summary>
    /// Zero is the proto3 default, so an unset field of this type reads as Unknown.
    /// </summary>
    [pbr::OriginalName("UNKNOWN")] Unknown = 0,
    [pbr::OriginalName("STRING")] String = 1,
    [pbr::OriginalName("INTEGER")] Integer = 2,
    [pbr::OriginalName("DOUBLE")] Double = 3,
    [pbr::OriginalName("BOOLEAN")] Boolean = 4,
  }

  #endregion

}

#endregion Designer generated code
