namespace Evdania.UiState
{
    /// <summary>A network view that takes the editor settings (shown state of the view).</summary>
    public interface INetzansichtOwnerEditorEinstellungen
    {
    }
}
