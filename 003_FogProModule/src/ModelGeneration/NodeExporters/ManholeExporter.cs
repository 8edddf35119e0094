/*
 * Defines the XML Manhole node for any KnotenDO type: invert and surface elevation, a size, and
 * Schluckvermoegen divided by 1000. Entities are exported only if the base check passes,
 * Kopplung2D is set and their Planungsstatus is Planung, KopiePlanung or Vorhanden.
 */
using System.Collections.Generic;

namespace FogProModule.ModelGeneration.NodeExporters;

internal class ManholeExporter<T> : NodeExporter<T> where T : KnotenDO
{
    public ManholeExporter(ExtranSystem extranSystem,
                           XmlNode parent)
        : base(extranSystem, parent)
    {
    }

    protected override string NodeName => "Manhole";

    protected override void AddAttributes(XmlNode node,
                                          T entity)
    {
        XmlTools.AddAttributeToNode(node, "elevinvert", ConversionTools.FormatDouble(entity.Sohlhoehe));
        XmlTools.AddAttributeToNode(node, "elevsurface", ConversionTools.FormatDouble(entity.Gelaendehoehe));

        // Size defaults to 1; only a SchachtDO with a set Oberflaeche overrides it, so every other
        // node type gets 1.
        var size = 1d;
        if (entity is SchachtDO schacht)
        {
            if (schacht.Oberflaeche.HasValue)
            {
                size = schacht.Oberflaeche.Value;
            }
        }
        XmlTools.AddAttributeToNode(node, "size", ConversionTools.FormatDouble(size));

        // No null fallback is applied here; e.g. 80 gives 0.08, which is formatted with 3 as the
        // digits argument.
        var discharge = entity.Schluckvermoegen / 1000.0;
        XmlTools.AddAttributeToNode(node, "qmaxtosewer", ConversionTools.FormatDouble(discharge, 3));
    }

    protected override bool MustConsiderEntity(T entity)
    {
        if (!base.MustConsiderEntity(entity))
        {
            return false;
        }

        if (!entity.Kopplung2D)
        {
            return false;
        }

        // The allowed set is rebuilt on every call; any other status excludes the entity.
        var allowedStatus = new HashSet<EPlanungsstatus>
        {
            EPlanungsstatus.Planung,
            EPlanungsstatus.KopiePlanung,
            EPlanungsstatus.Vorhanden,
        };

        if (!allowedStatus.Contains(entity.Planungsstatus))
        {
            return false;
        }

        return true;
    }
}
