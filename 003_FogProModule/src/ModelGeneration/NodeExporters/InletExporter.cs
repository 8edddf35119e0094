/*
 * Defines the XML Inlet node for StrassenablaufDO entities: fixed elevations, the surface,
 * Schluckvermoegen divided by 1000 and, if set, the connected shaft's name. An entity counts only
 * when the base check passes and its connected shaft has Kopplung2D set.
 */
namespace FogProModule.ModelGeneration.NodeExporters;

internal class InletExporter : NodeExporter<StrassenablaufDO>
{
    public InletExporter(ExtranSystem extranSystem,
                         XmlNode parent)
        : base(extranSystem, parent)
    {
    }

    protected override string NodeName => "Inlet";

    protected override void AddAttributes(XmlNode node,
                                          StrassenablaufDO entity)
    {
        // Both elevations are written as the same constant, regardless of the entity.
        XmlTools.AddAttributeToNode(node, "elevinvert", ConversionTools.FormatDouble(-9999.99));
        XmlTools.AddAttributeToNode(node, "elevsurface", ConversionTools.FormatDouble(-9999.99));

        // A missing Oberflaeche is written as 1.
        XmlTools.AddAttributeToNode(node, "size", ConversionTools.FormatDouble(entity.Oberflaeche ?? 1));
        // A missing Schluckvermoegen counts as 0; e.g. 250 gives 0.25, which is formatted with 3
        // as the digits argument.
        var discharge = (entity.Schluckvermoegen ?? 0) / 1000.0;
        XmlTools.AddAttributeToNode(node, "qmaxtosewer", ConversionTools.FormatDouble(discharge, 3));

        if (!string.IsNullOrEmpty(entity.Anschlussschacht))
        {
            XmlTools.AddAttributeToNode(node, "nearestmanhole", entity.Anschlussschacht);
        }
    }

    protected override bool MustConsiderEntity(StrassenablaufDO entity)
    {
        if (!base.MustConsiderEntity(entity))
        {
            return false;
        }

        // A missing shaft reference gives null, which is not true, so the entity is skipped.
        return entity.AnschlussschachtRef?.Kopplung2D == true;
    }
}
