// Stand-in assembly attributes for C1.Win.TrueDBGrid: the Excel extension reads grid internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("C1.Win.TrueDBGrid.Excel")]
