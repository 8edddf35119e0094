namespace Thiessen.Utilities;

/// <summary>
/// Infinite line through two points, for side-of-line tests.
/// </summary>
public class GeometryLine
{
    private double m_x1;
    private double m_y1;
    private double m_dx;
    private double m_dy;

    public GeometryLine()
    {
    }

    public GeometryLine(double x1, double y1, double x2, double y2)
    {
        Initialize(x1, y1, x2, y2);
    }

    public void Initialize(double x1, double y1, double x2, double y2)
    {
        m_x1 = x1;
        m_y1 = y1;
        m_dx = x2 - x1;
        m_dy = y2 - y1;
    }

    /// <summary>
    /// True only when the two points lie strictly on opposite sides; a point on the line separates
    /// nothing.
    /// </summary>
    public bool SeparatesTwoPoints(double x1, double y1, double x2, double y2)
    {
        double first = Side(x1, y1);
        double second = Side(x2, y2);
        return (first > 0 && second < 0) || (first < 0 && second > 0);
    }

    private double Side(double x, double y)
    {
        return m_dx * (y - m_y1) - m_dy * (x - m_x1);
    }
}
