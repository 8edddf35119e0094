namespace Evdania.HE_Editor.Core.Properties
{
    /// <summary>A network view that shows the surface runoff (ULF) settings.</summary>
    public interface INetzansichtULF
    {
    }
}
