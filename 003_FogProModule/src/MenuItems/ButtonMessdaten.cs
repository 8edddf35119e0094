/*
 * A ParameterWpfButton for MessdatenDO, with all behaviour inherited.
 */
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.MenuItems
{
    internal class ButtonMessdaten : ParameterWpfButton<MessdatenDO>
    {
    }
}
