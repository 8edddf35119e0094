/*
 * ButtonLaengsschnitt is a ParameterWpfButton for GipsLaengsschnittDO. It adds no members, so all
 * click behaviour comes from the generic base.
 */
using ArcGIS.Core.Internal.CIM;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Common;
using FogProModule.Laengsschnitt;
using FogProModule.GALMEVIKTools.UI.Views;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using Evdania.HE_Editor.Core.Windows.ViewModels;
using Evdania.IO;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Base;
using static Evdania.Extran.Data.DataObjects.GipsLaengsschnittDO;

namespace FogProModule.MenuItems
{
    /// <summary>
    /// The type argument is the only thing this class decides.
    /// </summary>
    internal class ButtonLaengsschnitt : ParameterWpfButton<GipsLaengsschnittDO>
    {
    }
}
