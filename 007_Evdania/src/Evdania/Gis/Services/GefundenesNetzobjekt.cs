namespace Evdania.Gis.Services
{
    /// <summary>An object found by the search in the network view.</summary>
    public class GefundenesNetzobjekt
    {
        public GefundenesNetzobjekt(string name, string layerName)
        {
            Name = name;
            LayerName = layerName;
        }

        public string Name { get; }

        public string LayerName { get; }

        public int Id { get; set; }

        public string className { get; set; }

        /// <summary>True unless the search found the object without a shape.</summary>
        public bool hasGeometry { get; set; } = true;

        public override string ToString() => $"{LayerName}: {Name}";
    }
}
