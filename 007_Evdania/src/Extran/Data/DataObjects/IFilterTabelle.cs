namespace Extran.Data.DataObjects
{
    /// <summary>A view whose selection can filter the object tables.</summary>
    public interface IFilterTabelle
    {
    }
}
