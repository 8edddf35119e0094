/*
 * Lets the user pick a feature class or shapefile and converts it into a DotSpatial FeatureSet,
 * wrapped in a FeatureSetResult. Conversion builds one DataTable column per supported field, then
 * adds one feature with a NetTopologySuite geometry and its attribute values for each row. Before
 * converting, the dataset's spatial reference is checked against the project's. A geographic or
 * differing reference throws; that exception is caught and its message is returned in the result.
 * An unknown reference only sets _spatialReferenceUnknown, which CheckSpatialReference and
 * GetFeatureSetFromUser share and which triggers a message box once the queued task has finished.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using DotSpatial.Data;
using Evdania.HE_Editor.Core.Datenuebernahme;
using NetTopologySuite.Geometries;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Evdania.Gis.Interfaces;
using Geometry = ArcGIS.Core.Geometry.Geometry;

namespace FogProModule.ImportExport.GIS
{
	internal class ArcGISProFeatureSetProvider(SpatialReference spatialReference) : IFeatureSetProvider
	{
		private readonly SpatialReference _projectSpatialReference = spatialReference;

		/// <summary>
		/// Set by CheckSpatialReference and read after the QueuedTask completes. It is reset at the
		/// start of each call, so a previous dataset's state does not leak into the next.
		/// </summary>
		private bool _spatialReferenceUnknown = false;

		public async Task<IFeatureSetProviderResult> GetFeatureSetFromUser()
		{
			_spatialReferenceUnknown = false;

			BrowseProjectFilter filter = new();

			filter.AddFilter(BrowseProjectFilter.GetFilter(ItemFilters.FeatureClasses_All));
			filter.AddFilter(BrowseProjectFilter.GetFilter(ItemFilters.Shapefiles));

			OpenItemDialog openDlg = new()
			{
				Title = Properties.Resources.WaehlenSieFeatureClassOderShapefile,
				MultiSelect = false,
				BrowseFilter = filter
			};

			// A cancelled or empty selection gives an unsuccessful result carrying the "nothing
			// selected" message and no path.
			if (openDlg.ShowDialog() != true || openDlg.Items.Count() == 0)
			{
				return new FeatureSetResult(success: false,
					message: Properties.Resources.EsWurdeNichtsAusgewaehlt,
					filePath: null,
					featureSet: null);
			}

			string filePath = null;
			IFeatureSet result = null;
			string exceptionMessage = null;

			// Dataset access runs on the QueuedTask thread, and the dataset is disposed when the
			// lambda ends, after conversion.
			await QueuedTask.Run(() =>
			{
				var firstItem = openDlg.Items.First();

				if (ItemFactory.Instance.CanGetDataset(firstItem))
				{
					using var dataset = ItemFactory.Instance.GetDataset(firstItem);

					var datasetUri = dataset.GetPath();
					// Kept in URI form, unlike ArcGISProFeatureClassProvider, which converts it to
					// a Windows path.
					filePath = datasetUri.ToString();

					// Conversion and validation failures are logged and their message kept. result
					// stays null, so the returned result reports no success.
					try
					{
						result = GetFeatureSet(dataset);
					}
					catch (Exception exception)
					{
						exceptionMessage = exception.Message;
						Evdania.IO.Logger.Log.Message(exception);
					}
				}
			});

			// The warning is shown on the calling thread after the task. The feature set is still
			// returned, because an unknown reference does not stop conversion.
			if (_spatialReferenceUnknown)
			{
				MessageBox.Show(Properties.Resources.DatensatzHatKeinKoordinatensystem);
				Evdania.IO.Logger.Log.Message(Properties.Resources.DatensatzHatKeinKoordinatensystem);
			}

			// Success depends only on whether a feature set was produced. If the item could not
			// give a dataset, success is false and the message is null.
			return new FeatureSetResult(success: result != null,
				message: exceptionMessage,
				filePath: filePath,
				featureSet: result);
		}

		private IFeatureSet GetFeatureSet(Dataset dataset)
		{
			if (dataset is not FeatureClass featureClass)
			{
				throw new Exception("Dataset is not a feature class");
			}

			CheckSpatialReference(featureClass);

			var featureType = GetFeatureType(featureClass);

			var featureSet = new FeatureSet(featureType);

			AddColumns(featureClass, featureSet);
			AddRows(featureClass, featureSet);

			return featureSet;
		}

		/// <summary>
		/// Nothing is checked when the project has no known reference. If the dataset's reference
		/// is unknown, only the flag is set. A projected reference must match the project's by WKID
		/// alone, and a mismatch throws with both WKIDs in the message.
		/// </summary>
		private void CheckSpatialReference(FeatureClass featureClass)
		{
			if (_projectSpatialReference == null || _projectSpatialReference.IsUnknown)
			{
				return;
			}

			using var definition = featureClass.GetDefinition();

			var spatialReference = definition.GetSpatialReference();

			if (spatialReference == null || spatialReference.IsUnknown)
			{
				_spatialReferenceUnknown = true;
				return;
			}

			if (spatialReference.IsGeographic)
			{
				throw new Exception(Properties.Resources.GeographischeKoordinatensystemeWerdenNichtUnterstützt);
			}

			if (spatialReference.Wkid != _projectSpatialReference.Wkid)
			{
				throw new Exception(string.Format(Properties.Resources.KoordinatensystemStimmtNichtMitDemProjektUeberein, spatialReference.Wkid, _projectSpatialReference.Wkid));
			}
		}

		/// <summary>
		/// Only polygon, polyline and point shapes are supported; any other shape type, such as
		/// multipoint, throws.
		/// </summary>
		private FeatureType GetFeatureType(FeatureClass featureClass)
		{
			using var definition = featureClass.GetDefinition();

			var geometryType = definition.GetShapeType();

			return geometryType switch
			{
				GeometryType.Polygon => FeatureType.Polygon,
				GeometryType.Polyline => FeatureType.Line,
				GeometryType.Point => FeatureType.Point,
				_ => throw new Exception("Unsupported shape type")
			};
		}

		/// <summary>
		/// Maps each Esri field type to a .NET column type. Types without a mapping, for example
		/// geometry, give null and get no column, so those fields are not carried into the feature
		/// set.
		/// </summary>
		private void AddColumns(FeatureClass featureClass, IFeatureSet featureSet)
		{
			using (var definition = featureClass.GetDefinition())
			{
				var esriFields = definition.GetFields();

				foreach (var esriField in esriFields)
				{
					Type fieldNetType = esriField.FieldType switch
					{
						FieldType.Blob => typeof(byte[]),
						FieldType.Date => typeof(DateTime),
						FieldType.Double => typeof(double),
						FieldType.Integer => typeof(int),
						FieldType.OID => typeof(long),
						FieldType.Single => typeof(float),
						FieldType.SmallInteger => typeof(short),
						FieldType.String => typeof(string),
						FieldType.BigInteger => typeof(long),
						_ => null,
					};

					if (fieldNetType != null)
					{
						featureSet.DataTable.Columns.Add(new DataColumn(esriField.Name, fieldNetType));
					}
				}
			}
		}

		/// <summary>
		/// Search(null) walks every row. For each row a feature is added first, and then every
		/// DataTable column except the shape field is copied from the row's field of the same name.
		/// </summary>
		private void AddRows(FeatureClass featureClass, IFeatureSet featureSet)
		{
			using var definition = featureClass.GetDefinition();

			var shapeFieldName = definition.GetShapeField();

			using var cursor = featureClass.Search(null);

			while (cursor.MoveNext())
			{
				using var row = cursor.Current;
				
				// null for rows that are not Features, so the feature is added without geometry.
				var esriGeometry = GetGeometry(row);

				var feature = featureSet.AddFeature(esriGeometry);

				foreach (DataColumn column in featureSet.DataTable.Columns)
				{
					var columnName = column.ColumnName;

					if (columnName == shapeFieldName) continue;

					// DataRow does not accept null, so missing values are stored as DBNull.
					feature.DataRow[columnName] = row[columnName] ?? DBNull.Value;
				}
			}
		}

		/// <summary>
		/// Immutable outcome handed to callers; every value is fixed at construction.
		/// </summary>
		private class FeatureSetResult(bool success, string message, string filePath, IFeatureSet featureSet)
			: IFeatureSetProviderResult
		{
			public bool Success { get; } = success;
			public string Message { get; } = message;
			public string FilePath { get; } = filePath;
			public IFeatureSet FeatureSet { get; } = featureSet;
		}

		/// <summary>
		/// Converts the row's Esri shape to NetTopologySuite with a fresh converter per row.
		/// </summary>
		private NetTopologySuite.Geometries.Geometry GetGeometry(Row row)
		{
			if (row is not ArcGIS.Core.Data.Feature feature)
			{
				return null;
			}

			Geometry geometry = feature.GetShape();

			var converter = new Common.GeometryUtils.NetTopoGeometryConverter2();
			return converter.GetNetTopologyGeometryFromEsriGeometry(geometry);
		}
	}
}
