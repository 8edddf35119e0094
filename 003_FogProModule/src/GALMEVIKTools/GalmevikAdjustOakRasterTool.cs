/*
 * Replaces OAK raster values inside polygons with the values sampled at each polygon's reference
 * point, for every enabled scenario, and records the changed areas in a file geodatabase.
 * ExecuteAsync(model) copies the dialog's choices into fields, prepares an empty output folder and
 * the geodatabase, then hands the work to a queued task. There ExecuteInner opens both feature
 * classes into shared fields, validates the polygons' references and maps raster cells to
 * reference points once. Each scenario then samples the reference points' series from its timestep
 * rasters and writes them into copies of those rasters, the optional sum raster and a new polygon
 * feature class. Later steps read fields set by earlier ones, so the methods only work in this
 * order.
 */
namespace FogProModule.GALMEVIKTools;

using System.Linq;
using System.Text;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using Common;
using Common.ProgressBars;
using Common.RasterProcessing;
using Exceptions;
using Proxies;
using UI.ViewModels;
using UI.Views;

/// <summary>
/// GALMEVIK Tools für Anpassung des OAK-Rasters auf die Bereiche,
/// in denen die Niederschlagsmaxima angegeben sind.
/// </summary>
internal class GalmevikAdjustOakRasterTool(Project.FogProProject project)
{
	private readonly Project.FogProProject _project = project;

	/// <summary>
	/// Folder the source rasters are read from; the output folder is the chosen parent plus the
	/// chosen folder name and receives the raster copies and the geodatabase.
	/// </summary>
	private string _oakInputDirectory;
	private string _oakOutputDirectory;

	/// <summary>
	/// Only the scenarios enabled in the dialog; each gets its own progress child, output rasters
	/// and feature class.
	/// </summary>
	private List<EOakScenario> _scenarios;

	/// <summary>
	/// Attribute on the polygon layer naming a reference point; its values must match the attribute
	/// named by the next field.
	/// </summary>
	private string _polygonLayerReferencePointField;
	private string _referencePointLayerIdField;

	private FeatureLayer _polygonLayer;
	private FeatureLayer _referencePointLayer;

	/// <summary>
	/// Set only while ExecuteInner runs, from the layers' origin feature classes; the helper
	/// methods read them through these fields.
	/// </summary>
	private FeatureClass _polygonFeatureClass;
	private FeatureClass _referencePointFeatureClass;

	/// <summary>
	/// Row-major cell index to the reference point of the polygon covering that cell's center;
	/// built once on the grid of the first scenario's first timestep raster and applied unchanged
	/// to every raster written.
	/// </summary>
	private Dictionary<int, string> _referencePointNameByRasterCellId;
	/// <summary>
	/// IDs present in the reference point layer, without null and empty ones; used by validation.
	/// </summary>
	private HashSet<string> _referencePointNames;

	private const string GeodatabaseName = "GeaenderteBereiche.gdb";
	private const string SumFieldName = "OAK_WERT_1h_SUM";
	private const string ReferencePointNameFieldName = "Referenzpunkt";

	/// <summary>
	/// Passt OAK-Raster an
	/// </summary>
	public async Task ExecuteAsync()
	{
		var model = new AdjustOAKRasterViewModel(_project);
		var view = new AdjustOAKRasterView(model);
		// ShowDialog blocks until the dialog closes; the view model then carries its result and
		// the user's choices.
		view.ShowDialog();
		await ExecuteAsync(model);
	}

	/// <summary>
	/// Runs the tool with what the closed dialog left in its view model.
	/// </summary>
	internal async Task ExecuteAsync(AdjustOAKRasterViewModel model)
	{
		// A cancelled or unset dialog result ends the tool before anything is created.
		if (model.DialogResult != true) return;

		_oakInputDirectory = model.InputDirectory;
		_oakOutputDirectory = Path.Combine(model.OutputDirectory, model.OutputDirectoryName);

		// An existing target folder is only reused after deleting it with all contents; declining
		// or a failed delete stops the tool.
		if (Directory.Exists(_oakOutputDirectory))
		{
			var result =
				MessageBox.Show(
					"Das Zielverzeichnis besteht bereits, soll es überschrieben werden?",
					"Frage",
					System.Windows.MessageBoxButton.YesNo);

			if (result == System.Windows.MessageBoxResult.Yes)
			{
				try
				{
					Directory.Delete(_oakOutputDirectory, true);
				}
				catch (Exception exception)
				{
					MessageBox.Show($"Das Zielverzeichnis konnte nicht gelöscht werden: {exception.Message}");
					return;
				}
			}
			else
			{
				return;
			}
		}

		// The folder starts empty because File.Copy in WriteRasterToOutput does not overwrite
		// existing files.
		Directory.CreateDirectory(_oakOutputDirectory);

		_polygonLayer = model.SelectedPolygonLayer;
		_referencePointLayer = model.SelectedReferenceLayer;
		_polygonLayerReferencePointField = model.SelectedReferenceIDColumn;
		_referencePointLayerIdField = model.SelectedIDColumn;

		_scenarios = model.Scenarios
			.Where(s => s.IsEnabled)
			.Select(s => s.ScenarioType)
			.ToList();

		// The geodatabase must exist before the worker starts, since CreateFeatureClass opens it
		// by path for each scenario.
		await CreateNewGeodatabase(_oakOutputDirectory, GeodatabaseName);

		await ExecuteInWorkerThreadAsync();
	}

	private async Task ExecuteInWorkerThreadAsync()
	{
		using var mainProgressor = new RootProgressor("OAK Raster anpassen", false);

		await QueuedTaskProxy.Run(() =>
		{
			ExecuteInner(mainProgressor);
		}, mainProgressor);
	}

	private void ExecuteInner(IFogProProgressor p)
	{
		// One progress share per scenario; each scenario takes the next child below.
		p.PrepareSimpleTaskSharing(_scenarios.Count);

		using FeatureClass polygonFeatureClass = _polygonLayer.GetOriginFeatureClass();
		// The using variable owns the feature class and disposes it when this method returns; the
		// field only lends it to the helpers, so they must be called from inside this method.
		_polygonFeatureClass = polygonFeatureClass;

		using FeatureClass referencePointFeatureClass = _referencePointLayer.GetOriginFeatureClass();
		_referencePointFeatureClass = referencePointFeatureClass;

		// Names are collected first because validation checks each polygon's reference against
		// them.
		_referencePointNames = GetReferencePointNames();

		// All problems are gathered into one message, so every bad polygon is reported at once
		// before any raster is written.
		string validationErrorMessage = ValidateReferencePoints();
		if (!string.IsNullOrEmpty(validationErrorMessage))
		{
			throw new ValidationException(validationErrorMessage);
		}

		// Needs at least one enabled scenario, since the first scenario's first timestep raster
		// defines the grid.
		_referencePointNameByRasterCellId = GetReferencePointIdByRasterCellId();

		foreach (var scenario in _scenarios)
		{
			ExecuteForScenario(scenario, p.GetNextChild());
		}

		// Cleared because the using declarations dispose these objects when the method returns.
		_polygonFeatureClass = null;
		_referencePointFeatureClass = null;
	}

	private void ExecuteForScenario(EOakScenario scenario, IFogProProgressor p)
	{
		var oakRasterDirectory = new OakRasterDirectory(_oakInputDirectory);
		// One step per raster file found for the scenario plus three for sampling, the sum raster
		// and the feature class; 12 files give 15 steps.
		var nSchritte = oakRasterDirectory.GetFilesForScenario(scenario).Count + 3;
		p.PrepareOwnTask(nSchritte);

		// Sampling comes first because every written raster and feature row uses these series.
		var rainSerieByReferencePointName = GetRainSeriesForReferencePoints(scenario);
		p.Step();

		for (int iTimestep = 0; iTimestep < GalmevikConstants.NUMBER_OF_TIMESTEPS; iTimestep++)
		{
			WriteTimestepToOutputRaster(scenario, iTimestep, rainSerieByReferencePointName);
			p.Step();
		}

		WriteSumRasterToOutput(scenario, rainSerieByReferencePointName);
		p.Step();

		WriteModifiedAreasFeatureClass(scenario, rainSerieByReferencePointName);
		p.Step();
	}

	/// <summary>
	/// Builds, per reference point ID, an array holding one value per timestep, read from the
	/// raster cell under the point. Each timestep raster is opened once and all points are visited
	/// for it; arrays are created during timestep 0 and filled in place afterwards.
	/// </summary>
	private Dictionary<string, int[]> GetRainSeriesForReferencePoints(EOakScenario scenario)
	{
		Dictionary<string, int[]> rainSerieByReferencePointName = new();

		for (int iTimestep = 0; iTimestep < GalmevikConstants.NUMBER_OF_TIMESTEPS; iTimestep++)
		{
			using RasterDataset rasterDataset = GetInputRaster(scenario, iTimestep);
			using Raster raster = rasterDataset.CreateFullRaster();

			FogProRasterProperties properties = RasterDatasetHelper.GetRasterProperties(raster);
			double rasterXMin = properties.Extent.XMin;
			// Cell size is extent over cell count, e.g. a 5000 wide extent over 100 columns gives
			// 50.
			double rasterCellWidth = properties.Extent.Width / properties.Width;
			double rasterYMax = properties.Extent.YMax;
			double rasterCellHeight = properties.Extent.Height / properties.Height;

			RasterReader reader = new();
			// Values come back indexed [column, row], converted to int.
			var rasterValues = reader.ReadRaster<int>(raster, o => Convert.ToInt32(o));

			using RowCursor referencePointCursor = _referencePointFeatureClass.Search();
			while (referencePointCursor.MoveNext())
			{
				Feature referencePointFeature = (Feature)referencePointCursor.Current;
				string referenzPointId = referencePointFeature[_referencePointLayerIdField] as string;
				// Points with a null ID are skipped at every timestep and never get a series; an
				// empty string is not filtered here.
				if (referenzPointId == null) continue;
				MapPoint referencePointLocation = (MapPoint)referencePointFeature.GetShape();

				double x = referencePointLocation.X;
				double y = referencePointLocation.Y;

				// Columns count from the west edge, rows from the north edge: with XMin 1000,
				// width 50 and x 1120, 120 / 50 = 2.4 floors to column 2; with YMax 5000, height
				// 50 and y 4930, 70 / 50 = 1.4 gives row 1. Floor turns points just west or north
				// of the raster into -1, which the bounds check rejects.
				int column = (int)Math.Floor((x - rasterXMin) / rasterCellWidth);
				int row = (int)Math.Floor((rasterYMax - y) / rasterCellHeight);

				if (iTimestep == 0)
				{
					// Duplicates are only detected on the first pass, where each array is created.
					if (rainSerieByReferencePointName.ContainsKey(referenzPointId))
					{
						throw new ValidationException($"Nicht-eindeutige id {referenzPointId} in Referenzpunktlayer");
					}

					rainSerieByReferencePointName[referenzPointId] = new int[GalmevikConstants.NUMBER_OF_TIMESTEPS];
					for (int i = 0; i < GalmevikConstants.NUMBER_OF_TIMESTEPS; i++) rainSerieByReferencePointName[referenzPointId][i] = 0;
				}

				// A point outside the raster keeps 0 for this timestep.
				if (column >= 0 && column < properties.Width && row >= 0 && row < properties.Height)
				{
					rainSerieByReferencePointName[referenzPointId][iTimestep] = rasterValues[column, row];
				}
			}
		}

		return rainSerieByReferencePointName;
	}

	/// <summary>
	/// Duplicate IDs collapse silently in the set; GetRainSeriesForReferencePoints rejects them
	/// later.
	/// </summary>
	private HashSet<string> GetReferencePointNames()
	{
		using (RowCursor referencePointCursor = _referencePointFeatureClass.Search())
		{
			HashSet<string> referencePointNames = new();

			while (referencePointCursor.MoveNext())
			{
				var id = referencePointCursor.Current[_referencePointLayerIdField] as string;
				if (!string.IsNullOrEmpty(id))
				{
					referencePointNames.Add(id);
				}
			}

			return referencePointNames;
		}
	}

	/// <summary>
	/// Returns null when every polygon names an existing reference point, otherwise one line per
	/// problem. A null or empty reference yields two lines, since such a value is never in the name
	/// set.
	/// </summary>
	private string ValidateReferencePoints()
	{
		StringBuilder sb = new();
		using RowCursor polygonCursor = _polygonFeatureClass.Search();

		using FeatureClassDefinition definition = _polygonFeatureClass.GetDefinition();
		// The object ID field name only labels the messages.
		string objectIdField = definition.GetObjectIDField();

		while (polygonCursor.MoveNext())
		{
			string polygonReferencePointId = polygonCursor.Current[_polygonLayerReferencePointField] as string;
			if (string.IsNullOrEmpty(polygonReferencePointId))
			{
				sb.AppendLine($"Kein Referenzpunkt angegeben in Layer {_polygonLayer.Name} bei {objectIdField} {polygonCursor.Current.GetObjectID()}");
			}
			if (!_referencePointNames.Contains(polygonReferencePointId))
			{
				sb.AppendLine($"Der Referenzpunkt {polygonReferencePointId}, angegeben in Layer {_polygonLayer.Name} bei {objectIdField} {polygonCursor.Current.GetObjectID()}, existiert nicht in Layer {_referencePointLayer.Name}.");
			}
		}

		return sb.Length > 0 ? sb.ToString() : null;
	}

	/// <summary>
	/// For each polygon, the cells overlapping its envelope are tested, and a cell belongs to the
	/// polygon when its center lies inside the polygon.
	/// </summary>
	private Dictionary<int, string> GetReferencePointIdByRasterCellId()
	{
		Dictionary<int, string> referencePointNameByRasterCellId = new();

		using RasterDataset rasterDataset = GetInputRaster(_scenarios[0], 0);
		using Raster raster = rasterDataset.CreateFullRaster();

		FogProRasterProperties properties = RasterDatasetHelper.GetRasterProperties(raster);
		var rasterXMin = properties.Extent.XMin;
		var rasterCellWidth = properties.Extent.Width / properties.Width;
		var rasterYMax = properties.Extent.YMax;
		var rasterCellHeight = properties.Extent.Height / properties.Height;
		int rasterNCols = properties.Width;

		using RowCursor polygonCursor = _polygonFeatureClass.Search();

		while (polygonCursor.MoveNext())
		{
			Feature polygonFeature = (Feature)polygonCursor.Current;
			string polygonReferencePointId = polygonFeature[_polygonLayerReferencePointField] as string;
			Geometry polygonLocation = polygonFeature.GetShape();
			Envelope polygonEnvelope = polygonLocation.Extent;

			// Index range of the envelope clamped to the raster; the int cast truncates, and the
			// containment test below discards any extra border cells.
			var rasterXMinIndex = Math.Max((int)((polygonEnvelope.XMin - rasterXMin) / rasterCellWidth), 0);
			var rasterXMaxIndex = (int)((polygonEnvelope.XMax - rasterXMin) / rasterCellWidth);
			rasterXMaxIndex = Math.Min(rasterXMaxIndex, properties.Width - 1);
			var rasterYMinIndex = (int)((rasterYMax - polygonEnvelope.YMax) / rasterCellHeight);
			rasterYMinIndex = Math.Max(rasterYMinIndex, 0);
			var rasterYMaxIndex = (int)((rasterYMax - polygonEnvelope.YMin) / rasterCellHeight);
			rasterYMaxIndex = Math.Min(rasterYMaxIndex, properties.Height - 1);

			for (var i = rasterXMinIndex; i <= rasterXMaxIndex; i++)
			{
				for (var j = rasterYMinIndex; j <= rasterYMaxIndex; j++)
				{
					// Cell center: with XMin 1000, width 50 and i 2, 1000 + 100 + 25 = 1125; Y
					// runs down from YMax the same way.
					var cellCenterX = rasterXMin + (i * rasterCellWidth) + (0.5 * rasterCellWidth);
					var cellCenterY = rasterYMax - (j * rasterCellHeight) - (0.5 * rasterCellHeight);

					MapPoint cellCenter = ArcGIS.Core.Internal.Geometry.MapPointBuilder.CreateMapPoint(cellCenterX, cellCenterY);

					if (GeometryEngine.Instance.Contains(polygonLocation, cellCenter))
					{
						// Same numbering as WriteRasterToOutput: with 200 columns, column 5 in row
						// 3 is 3 * 200 + 5 = 605.
						int rasterCellId = j * rasterNCols + i;
						if (referencePointNameByRasterCellId.ContainsKey(rasterCellId))
						{
							throw new ValidationException("Die Polygon-Features überlappen sich");
						}
						// Validation already rejected polygons with a null or empty reference, so
						// stored names are non-empty.
						referencePointNameByRasterCellId[rasterCellId] = polygonReferencePointId;
					}
				}
			}
		}

		return referencePointNameByRasterCellId;
	}

	private RasterDataset GetInputRaster(
		EOakScenario scenario,
		int iTimestep)
	{
		string fileName = OakRasterDirectory.GetRasterFileName(scenario, iTimestep);
		return RasterDatasetHelper.GetRasterDatasetFromTifFile(_oakInputDirectory, fileName);
	}

	private string GetRasterFileName(EOakScenario scenario, int iTimestep)
	{
		return OakRasterDirectory.GetRasterFileName(scenario, iTimestep);
	}

	/// <summary>
	/// Each mapped cell gets its reference point's value at this timestep.
	/// </summary>
	private void WriteTimestepToOutputRaster(EOakScenario scenario, int iTimestep, Dictionary<string, int[]> rainSerieByReferencePointName)
	{
		string fileName = GetRasterFileName(scenario, iTimestep);
		WriteRasterToOutput(fileName, rainSerieByReferencePointName, (int[] values) => values[iTimestep]);
	}

	private void WriteSumRasterToOutput(EOakScenario scenario, Dictionary<string, int[]> rainSerieByReferencePointName)
	{
		var oakRasterDirectory = new OakRasterDirectory(_oakInputDirectory);
		// Scenarios without a sum file skip this output; otherwise each mapped cell gets the
		// series total, e.g. 3, 0 and 5 give 8.
		if (!oakRasterDirectory.TryGetSumFileForScenario(scenario, out string fileName)) return;

		WriteRasterToOutput(fileName, rainSerieByReferencePointName, (int[] values) => values.Sum());
	}

	/// <summary>
	/// Starts from every input cell value and overwrites only cells mapped to a reference point
	/// that has a series. The input TIFF is copied to the output folder first, so the result keeps
	/// the input file's raster properties, and the new values are then written into that copy.
	/// </summary>
	private void WriteRasterToOutput(string fileName, Dictionary<string, int[]> rainSerieByReferencePointName, Func<int[], int> valueSelector)
	{
		using RasterDataset inputRasterDataset = RasterDatasetHelper.GetRasterDatasetFromTifFile(_oakInputDirectory, fileName);
		using Raster inputRaster = inputRasterDataset.CreateFullRaster();

		RasterReader reader = new();
		var rasterValues = reader.ReadRaster<int>(inputRaster, o => Convert.ToInt32(o));

		FogProRasterProperties properties = RasterDatasetHelper.GetRasterProperties(inputRaster);
		object[,] values = new object[properties.Width, properties.Height];

		int nCols = properties.Width;

		for (int i = 0; i < properties.Width; i++)
		{
			for (int j = 0; j < properties.Height; j++)
			{
				values[i, j] = rasterValues[i, j];

				int cellId = j * nCols + i;
				// A reference point outside the raster has a series of zeros, so its polygon's
				// cells become 0.
				if (_referencePointNameByRasterCellId.TryGetValue(cellId, out string matchingReferencePointName) &&
					rainSerieByReferencePointName.TryGetValue(matchingReferencePointName, out var rainSerieByTimestep))
				{
					values[i, j] = valueSelector.Invoke(rainSerieByTimestep);
				}
			}
		}

		string sourceFileName = Path.Combine(_oakInputDirectory, fileName);
		string destinationFileName = Path.Combine(_oakOutputDirectory, fileName);
		File.Copy(sourceFileName, destinationFileName);
		var outputRasterDataset = RasterDatasetHelper.GetRasterDatasetFromTifFile(_oakOutputDirectory, fileName);

		RasterWriter writer = new();
		writer.WriteValues(outputRasterDataset, values, false);
	}

	/// <summary>
	/// Runs the CreateFileGDB geoprocessing tool with configuration keyword Current, adding outputs
	/// to the map and refreshing project items.
	/// </summary>
	private async Task<IGPResult> CreateNewGeodatabase(string parentDirectory, string gdbName)
	{
		string configurationKeyword = "Current";

		IReadOnlyList<string> toolArgs = Geoprocessing.MakeValueArray(
			parentDirectory, gdbName, configurationKeyword);

		return await Geoprocessing.ExecuteToolAsync(
			"management.CreateFileGDB",
			toolArgs,
			null,
			null,
			(eventName, o) => { },
			GPExecuteToolFlags.AddOutputsToMap |
			GPExecuteToolFlags.RefreshProjectItems);
	}

	/// <summary>
	/// Writes one row per polygon whose reference point has a series: the polygon shape, the
	/// reference point ID, each timestep value and their sum.
	/// </summary>
	private void WriteModifiedAreasFeatureClass(EOakScenario scenario, Dictionary<string, int[]> rainSerieByReferencePointName)
	{
		using FeatureClass featureClass = CreateFeatureClass(scenario);

		using FeatureClassDefinition featureClassDefinition = featureClass.GetDefinition();
		var refPointIdFieldIndex = featureClassDefinition.FindField(ReferencePointNameFieldName);
		var sumFieldIndex = featureClassDefinition.FindField(SumFieldName);

		Dictionary<int, int> timestepFieldIndexByTimestep = new();

		for (int iTimestep = 0; iTimestep < GalmevikConstants.NUMBER_OF_TIMESTEPS; iTimestep++)
		{
			// Names must match those built in CreateFeatureClass: the timestep's end in minutes,
			// padded to at least two digits, so an interval of 5 gives OAK_WERT_05, OAK_WERT_10
			// and so on.
			int timeStepMinutes = (iTimestep + 1) * GalmevikConstants.INTERVAL;
			var fieldName = $"OAK_WERT_{timeStepMinutes:D2}";
			var fieldIndex = featureClassDefinition.FindField(fieldName);

			timestepFieldIndexByTimestep[iTimestep] = fieldIndex;
		}

		using RowCursor polygonCursor = _polygonFeatureClass.Search();
		using InsertCursor insertCursor = featureClass.CreateInsertCursor();
		using RowBuffer buffer = featureClass.CreateRowBuffer();

		string shapeFieldName = featureClassDefinition.GetShapeField();

		// One buffer is reused; every field is rewritten before each insert, so no value carries
		// over between inserted rows.
		while (polygonCursor.MoveNext())
		{
			Feature polygonFeature = (Feature)polygonCursor.Current;
			Geometry shape = polygonFeature.GetShape().Clone();
			buffer[shapeFieldName] = shape;

			// Validation already required this to be a non-empty, existing ID.
			string refPointId = (string)polygonFeature[_polygonLayerReferencePointField];
			buffer[refPointIdFieldIndex] = refPointId;

			// Polygons whose reference point got no series are left out of the feature class.
			if (rainSerieByReferencePointName.ContainsKey(refPointId))
			{
				int[] rainSerie = rainSerieByReferencePointName[refPointId];

				// The total equals the sum raster's value for this reference point's cells.
				int rowSum = 0;
				for (int i = 0; i < GalmevikConstants.NUMBER_OF_TIMESTEPS; i++)
				{
					rowSum += rainSerie[i];
					buffer[timestepFieldIndexByTimestep[i]] = rainSerie[i];
				}

				buffer[sumFieldIndex] = rowSum;

				insertCursor.Insert(buffer);
			}
		}
	}

	/// <summary>
	/// Creates the scenario's feature class in the run geodatabase, named by the scenario prefix,
	/// with the polygon layer's spatial reference, Z and M settings and the reference field's
	/// string length. The caller owns and disposes the returned feature class.
	/// </summary>
	private FeatureClass CreateFeatureClass(EOakScenario scenario)
	{
		string gdbAbsoluteFileName = Path.Combine(_oakOutputDirectory, GeodatabaseName);
		using var geodatabase =
			new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(gdbAbsoluteFileName)));

		using FeatureClassDefinition originFeatureClassDefinition = _polygonFeatureClass.GetDefinition();
		ArcGIS.Core.Geometry.SpatialReference spatialReference = originFeatureClassDefinition.GetSpatialReference();

		// First throws if the polygon layer has no field with exactly this name.
		int referencePointNameFieldLength =
			originFeatureClassDefinition.
				GetFields().
				First(f => f.Name == _polygonLayerReferencePointField).
				Length;

		List<FieldDescription> fieldDescriptions = new();
		fieldDescriptions.Add(new FieldDescription(ReferencePointNameFieldName, FieldType.String)
		{
			IsNullable = true,
			Length = referencePointNameFieldLength,
		});
		fieldDescriptions.Add(new FieldDescription(SumFieldName, FieldType.Integer)
		{
			IsNullable = true,
		});
		for (int i = 0; i < GalmevikConstants.NUMBER_OF_TIMESTEPS; i++)
		{
			int timestepInMinutes = (i + 1) * GalmevikConstants.INTERVAL;
			string fieldName = $"OAK_WERT_{timestepInMinutes:D2}";
			fieldDescriptions.Add(new FieldDescription(fieldName, FieldType.Integer)
			{
				IsNullable = true,
			});
		}

		var featureClassName = OakRasterDirectory.GetPrefix(scenario);

		var shapeDescription = new ShapeDescription(GeometryType.Polygon, spatialReference);
		shapeDescription.HasZ = originFeatureClassDefinition.HasZ();
		shapeDescription.HasM = originFeatureClassDefinition.HasM();

		var description = new FeatureClassDescription(
			featureClassName,
			fieldDescriptions,
			shapeDescription);

		SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);

		schemaBuilder.Create(description);
		// A failed build raises an error whose message names the feature class.
		if (!schemaBuilder.Build())
		{
			throw new Exception(string.Format(
				Properties.Resources.FehlerBeimErstellenVonTabelle, featureClassName));
		}

		return geodatabase.OpenDataset<FeatureClass>(featureClassName);
	}
}
