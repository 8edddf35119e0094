/*
 * Immutable record of an edge: the feature class name, an integer id and a length, all set once
 * through the constructor.
 */
namespace FogProModule.Topology;

public class EdgeInfo
{
        public EdgeInfo(string featureClassName, int id, double length)
        {
            FeatureClassName = featureClassName;
            Id = id;
            Length = length;
        }

        public string FeatureClassName { get; }
        public int Id { get; }
        public double Length { get; }
}
