/*
 * Reuses the fill-with-areas button for Einzugsflaeche. The click sets _areaTypeToFill to
 * Einzugsflaeche and then runs the base click, which passes that value into the dialog's view
 * model.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.UI;
using FogProModule.Tools;
using FogProModule.Tools.UI.Views;
using Evdania.Extran.Data.DataObjects;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Properties;
using FogProModule.Project;
using FogProModule.Tools.UI.ViewModels;
using Evdania.IO;

namespace FogProModule.MenuItems
{
    internal class ButtonFillEinzugsflaechenWithAreas : ButtonFillBoundariesWithAreas
    {
        protected override async void OnClick()
        {
            _areaTypeToFill = EAreaTypeToFill.Einzugsflaeche;
            
            base.OnClick();
        }
    }
}
