using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using Evdania.Extran.Data.DataObjects;
using Evdania.HE_Editor.Core;
using Evdania.IO.Logger;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using Evdania.Business.Framework;
using ArcGIS.Core.Data;


namespace FogProModule.MenuItems
{}
