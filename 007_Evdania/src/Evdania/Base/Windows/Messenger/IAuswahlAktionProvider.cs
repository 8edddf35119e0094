namespace Evdania.Base.Windows.Messenger
{
    /// <summary>Offers the actions for a selection in a table.</summary>
    public interface IAuswahlAktionProvider
    {
    }
}
