namespace Evdania.Business.Framework
{
    /// <summary>
    /// How ExtranSystem.Merge treats an incoming element whose name already exists in the target.
    /// </summary>
    public enum EMergeOption
    {
        /// <summary>Only elements whose name is new are added; existing ones stay as they are.</summary>
        tmOnlyNew,
        /// <summary>Existing elements of the same type and name are replaced by the incoming ones.</summary>
        Overwrite
    }
}
