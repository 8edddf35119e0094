using System;
using System.Linq;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace Evdania.ViewerSrv.Proto {

  /// <summary>
  /// Descriptor of viewer_srv_enums.proto, which heviewersrv.proto imports. Its enums are not
  /// generated again: the descriptor is built from the checked-in DataType and
  /// HeViewerSrvProto_Versions, so that they stay the one compiled copy.
  /// </summary>
  public static partial class ViewerSrvEnumsReflection {

    public static FileDescriptor Descriptor { get; } = BuildDescriptor();

    private static FileDescriptor BuildDescriptor() {
      var file = new FileDescriptorProto {
        Name = "viewer_srv_enums.proto",
        Package = "heviewersrv",
        Syntax = "proto3",
        Options = new Google.Protobuf.Reflection.FileOptions { CsharpNamespace = "Evdania.ViewerSrv.Proto" },
      };
      // Same order as in the .proto.
      file.EnumType.Add(EnumProto(typeof(HeViewerSrvProto_Versions)));
      file.EnumType.Add(EnumProto(typeof(DataType)));
      return FileDescriptor.FromGeneratedCode(file.ToByteArray(),
          new FileDescriptor[] { },
          new GeneratedClrTypeInfo(new[] { typeof(HeViewerSrvProto_Versions), typeof(DataType) }, null, null));
    }

    private static EnumDescriptorProto EnumProto(Type enumType) {
      var proto = new EnumDescriptorProto { Name = enumType.Name };
      foreach (var field in enumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)) {
        var originalName = (OriginalNameAttribute)field.GetCustomAttributes(typeof(OriginalNameAttribute), false).Single();
        proto.Value.Add(new EnumValueDescriptorProto { Name = originalName.Name, Number = (int)field.GetValue(null) });
      }
      return proto;
    }
  }
}
