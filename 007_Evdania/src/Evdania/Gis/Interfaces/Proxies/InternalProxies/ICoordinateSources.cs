namespace Evdania.Gis.Interfaces.Proxies.InternalProxies
{
    /// <summary>A view that can deliver the coordinates of a mouse click.</summary>
    public interface IGetClickCoords
    {
    }

    /// <summary>A view that can take coordinates from a CAD drawing.</summary>
    public interface IAcad_GetCoords
    {
    }

    /// <summary>A view that can take coordinates from a dialog.</summary>
    public interface IGoDia_GetCoords
    {
    }
}
