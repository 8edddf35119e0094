/*
 * Holds the title and description strings for the TrueDBGrid Excel extension, kept out of designer
 * and editor listings.
 */
using System.ComponentModel;

namespace C1.Util.Licensing
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    internal static class AssemblyNames
    {
        public const string Title = "C1.Win.TrueDBGrid.Excel";
        public const string Desc = "C1.Win.TrueDBGrid.Excel extension.";
    }
}
