namespace FogProInterface
{
    /// <summary>An entity that decides after reading whether it is taken into the model.</summary>
    public interface IImportConstraint
    {
        bool ImportAllowed { get; }
    }
}
