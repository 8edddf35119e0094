/*
 * Runs the base split-areas click with UseModellgrenze set to false first.
 */
namespace FogProModule.MenuItems
{
    internal class ButtonSplitAreasAlongEinzugsflaechen : ButtonSplitAreasAlongBoundary
    {
        protected override async void OnClick()
        {
            UseModellgrenze = false;

            base.OnClick();
        }
    }
}
