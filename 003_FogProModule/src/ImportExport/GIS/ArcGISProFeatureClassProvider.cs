/*
 * Lets the user pick one file-geodatabase feature class or shapefile in the ArcGIS Pro open-item
 * dialog and returns it opened as a FeatureClass. The three Allow flags decide which geometry
 * kinds the dialog offers, so set them before calling GetFeatureClassFromUser. The browse filter
 * is rebuilt from the flags on every call. The dataset is opened on the QueuedTask thread, and its
 * file path is stored for FeatureClassPath.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Evdania.Business.Framework;
using Evdania.HE_Editor.Core.Datenuebernahme;
using NetTopologySuite.Geometries;
using Geometry = ArcGIS.Core.Geometry.Geometry;

namespace FogProModule.ImportExport.GIS;

internal class ArcGISProFeatureClassProvider(SpatialReference spatialReference) : IFeatureClassProvider
{
	private readonly SpatialReference _projectSpatialReference = spatialReference;

	/// <summary>
	/// Written only when a dataset is actually opened, as a Windows-style path.
	/// </summary>
	private string _featureClassPath;

	public string FeatureClassPath => _featureClassPath;

	public bool AllowPolygonal { get; set; } = true;
	public bool AllowLinear { get; set; } = true;
	public bool AllowPuntual { get; set; } = true;

	private BrowseProjectFilter GetFilter()
	{
		BrowseProjectFilter filter = new();

		filter.AddFilter(GetFeatureClassFilter());

		return filter;
	}

	/// <summary>
	/// Each enabled flag adds the file-geodatabase and shapefile type ids for its geometry kind.
	/// With all three flags false no type id is added, which GetFeatureClassFromUser rejects up
	/// front.
	/// </summary>
	private BrowseProjectFilter GetFeatureClassFilter()
	{
		var featureClassFilter = new BrowseProjectFilter
		{
			Name = "Feature Class",
		};

		if (AllowPolygonal)
		{
			featureClassFilter.AddCanBeTypeId("fgdb_fc_polygon");
			featureClassFilter.AddCanBeTypeId("shapefile_polygon");
		}

		if (AllowLinear)
		{
			featureClassFilter.AddCanBeTypeId("fgdb_fc_line");
			featureClassFilter.AddCanBeTypeId("shapefile_line");
		}

		if (AllowPuntual)
		{
			featureClassFilter.AddCanBeTypeId("fgdb_fc_point");
			featureClassFilter.AddCanBeTypeId("shapefile_point");
		}

		// Lets the dialog descend into file geodatabases and shapefile folders, shows folder
		// connections and geodatabases, and hides online places.
		featureClassFilter.AddDoBrowseIntoTypeId("database_fgdb");
		featureClassFilter.AddDoBrowseIntoTypeId("shapefile_general");
		featureClassFilter.Includes.Add("FolderConnection");
		featureClassFilter.Includes.Add("GDB");
		featureClassFilter.Excludes.Add("esri_browsePlaces_Online");

		return featureClassFilter;
	}

	public async Task<FeatureClass> GetFeatureClassFromUser()
	{
		// Precondition: at least one flag must be set, otherwise the filter would match nothing.
		if (!AllowPolygonal && !AllowLinear && !AllowPuntual)
		{
			throw new ArgumentException("At least one geometry type must be allowed.");
		}

		var filter = GetFilter();

		OpenItemDialog openDlg = new()
		{
			Title = Properties.Resources.WaehlenSieFeatureClassOderShapefile,
			MultiSelect = false,
			BrowseFilter = filter
		};

		// Returns null when the dialog is not confirmed or nothing was picked.
		if (openDlg.ShowDialog() != true || openDlg.Items.Count() == 0)
		{
			return null;
		}

		FeatureClass featureClass = null;

		// ItemFactory dataset access must run on the QueuedTask thread, so the result is passed
		// out through the captured local.
		await QueuedTask.Run(() =>
		{
			var firstItem = openDlg.Items.First();
			if (ItemFactory.Instance.CanGetDataset(firstItem))
			{
				// The explicit cast throws if the item yields a dataset other than a feature
				// class; the filter only offers feature-class type ids.
				featureClass = (FeatureClass) ItemFactory.Instance.GetDataset(firstItem);

				_featureClassPath = featureClass.GetPath().ToString().Replace("file:///", string.Empty).Replace("/",
					"\\");
			}
		});

		// Still null when the picked item cannot produce a dataset.
		return featureClass;
	}
}
