/*
 * Check box that hands its checked state to LayerLoaderZugeordneteFlaechen.SetMitGeometrie on each
 * click, showing and logging any failure.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common.Utils;
using FogProModule.Project;
using FogProModule.Properties;
using Evdania.IO.Logger;
using System;

namespace FogProModule.Visualization2D
{
    internal class SplitButtonZugeordneteFlaechen_CheckboxFlaechenMitGeometrie : CheckBox
    {
        protected async override void OnClick()
        {
            try
            {

                // The comparison with true turns a null (indeterminate) state into false.
                await LayerLoaderZugeordneteFlaechen.Instance.SetMitGeometrie(IsChecked == true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Log.Message(ex);
            }
        }
    }


}
