namespace FogProModule.Tools
{
    /// <summary>
    /// Für Werte wir Deckelhöhe, Gelaendehoehe, etc. 
    /// Enumn-Werte stehen auch fest für eine WertNummer, die dann in den ResultViewModels abgefragt wird.
    /// </summary>
    internal enum EAssignValueSourceTypes
    {
        /// <summary>
        /// The numeric values also serve as value numbers in result view models, so the order must
        /// not change.
        /// </summary>
        None,
        Deckelhoehe,
        Gelaendehoehe,
        Sohlhoehe,
        Haltungssohle,
        Dgm
    }
}
