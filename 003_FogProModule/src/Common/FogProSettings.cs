using System.IO;
using System.Xml.Serialization;

namespace FogProModule.Common;

/// <summary>
/// The settings of a project of this add-in, kept as FogProSettings.xml beside the project file.
/// The file also marks the folder as such a project.
/// </summary>
public class FogProSettings
{
    private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(FogProSettings));

    /// <summary>
    /// Well-known id of the project's spatial reference.
    /// </summary>
    public int SpatialReferenceEpsgCode { get; set; }

    public static FogProSettings LoadFromFile(string fileName)
    {
        using var stream = File.OpenRead(fileName);
        return (FogProSettings)Serializer.Deserialize(stream);
    }

    /// <summary>
    /// Overwrites an existing file.
    /// </summary>
    public void SaveToFile(string fileName)
    {
        using var stream = File.Create(fileName);
        Serializer.Serialize(stream, this);
    }
}
