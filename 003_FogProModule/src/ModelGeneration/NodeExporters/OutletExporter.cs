/*
 * Defines the XML Outlet node for AuslassDO entities, describing the first connected pipe by its
 * width, its length and a unit direction vector starting at the outlet's end of the pipe. Outlets
 * are exported only when the base check passes, Kopplung2D is set and the Planungsstatus is
 * Planung, KopiePlanung or Vorhanden. GetPipeParametersAtNode derives these values and falls back
 * to defaults when no pipe or line geometry is found.
 */
namespace FogProModule.ModelGeneration.NodeExporters;

internal class OutletExporter : NodeExporter<AuslassDO>
{
    public OutletExporter(ExtranSystem extranSystem,
                          XmlNode parent)
        : base(extranSystem, parent)
    {
    }

    protected override string NodeName => "Outlet";

    protected override void AddAttributes(XmlNode node,
                                          AuslassDO entity)
    {
        GetPipeParametersAtNode(entity, out var width, out var length, out var pipeNormalVectorX, out var pipeNormalVectorY);

        XmlTools.AddAttributeToNode(node, "pipe_width", ConversionTools.FormatDouble(width));
        XmlTools.AddAttributeToNode(node, "pipe_length", ConversionTools.FormatDouble(length));
        // The vector components are formatted with 5 as the digits argument; width and length use
        // the default.
        XmlTools.AddAttributeToNode(node, "pipe_normal_vector_x", ConversionTools.FormatDouble(pipeNormalVectorX, 5));
        XmlTools.AddAttributeToNode(node, "pipe_normal_vector_y", ConversionTools.FormatDouble(pipeNormalVectorY, 5));
    }

    protected override bool MustConsiderEntity(AuslassDO entity)
    {
        if (!base.MustConsiderEntity(entity))
        {
            return false;
        }

        if (!entity.Kopplung2D)
        {
            return false;
        }

        // Any status outside this set excludes the outlet.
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

    private void GetPipeParametersAtNode(AuslassDO auslass,
                                         out double width,
                                         out double length,
                                         out double pipeNormalVectorX,
                                         out double pipeNormalVectorY)
    {
        // Without a referenced RohrDO the outlet is written with width 1, length 0 and a zero
        // vector.
        width = 1;
        length = 0;
        pipeNormalVectorX = 0;
        pipeNormalVectorY = 0;
        // Only the first RohrDO in ListRefs is used; any further pipes are ignored.
        if (auslass.ListRefs.FirstOrDefault(e => e is RohrDO) is RohrDO rohr)
        {
            // If GetProfilBreite yields null, the width stays 1.
            if (rohr.GetProfilBreite() is { } profileWidth)
            {
                width = profileWidth;
            }

            length = rohr.Laenge;
            // Reference equality with SchachtObenRef puts the outlet at the line's start point;
            // otherwise it is taken to be at the end point.
            var isStart = auslass == rohr.SchachtObenRef;

            // A geometry that is not a LineString leaves the vector at zero while the width and
            // length already set are kept.
            if (rohr.GetGeometry() is LineString ls)
            {
                var start = isStart ? ls.StartPoint : ls.EndPoint;
                var end = isStart ? ls.EndPoint : ls.StartPoint;
                pipeNormalVectorX = end.X - start.X;
                pipeNormalVectorY = end.Y - start.Y;
                // E.g. a pipe from (0,0) to (3,4), seen from its start, gives the vector (3,4)
                // with length 5, which normalizes to (0.6, 0.8).
                var vectorLength = Math.Sqrt(pipeNormalVectorX * pipeNormalVectorX + pipeNormalVectorY * pipeNormalVectorY);
                // When both ends lie at the same point, the division would be by zero, so the
                // vector is reset to zero instead.
                if (vectorLength < double.Epsilon)
                {
                    pipeNormalVectorY = pipeNormalVectorX = 0;
                    return;
                }

                pipeNormalVectorX /= vectorLength;
                pipeNormalVectorY /= vectorLength;
            }
        }
    }
}
