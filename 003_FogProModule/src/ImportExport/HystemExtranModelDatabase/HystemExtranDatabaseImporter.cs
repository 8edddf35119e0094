/*
 * Imports a HYSTEM-EXTRAN model database into the target ExtranSystem. The file is copied to a
 * temp path, and the copy is read through SqliteTableProvider into a separate ExtranSystem holding
 * only the selected element types. UpdateFiktivgeometrie is then called on each FlaecheDO whose
 * Polygonflaeche is false. Coordinate systems are compared next, and the result is merged into the
 * target. Finally, link objects left with missing references are deleted.
 */
using FogProModule.Common.ProgressBars;
using FogProModule.Exceptions;
using FogProModule.Project.Mapping;
using FogProModule.ProxyInterfaces;
using FogProModule.Proxies;
using FogProModule.Properties;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ImportExport.HystemExtranModelDatabase;

internal class HystemExtranDatabaseImporter(
	ExtranSystem extranSystem,
	IGeodatabase targetGeodatabase,
	OidBusinessEntityMapping mapping)
{
	private readonly ExtranSystem _targetExtranSystem = extranSystem;
	private readonly IGeodatabase _targetGeodatabase = targetGeodatabase;
	private readonly OidBusinessEntityMapping _mapping = mapping;

	/// <summary>
	/// Step order matters: the read must finish before validation, and validation happens before
	/// any deletion, so a coordinate-system mismatch leaves the target unchanged.
	/// </summary>
	public void Import(string databasePath, ImportOptions options, IFogProProgressor progressor)
	{
		var mergeOption = options.MergeOption;

		using var databasePathProvider = new RenamedDatabaseProvider(databasePath);

		ExtranSystem extranSystem;

		// The SQLite provider is disposed as soon as the source system has been read; merging
		// works only on in-memory objects.
		using (var tableProviderExtranSystem = new SqliteTableProvider(databasePathProvider.PathToCopy))
		{
			ExtranSystemProviderSqlite extranSystemProvider =
				new(tableProviderExtranSystem, new Common.GeometryUtils.NetTopoGeometryConverter2(), options.ElementTypes);
			extranSystem = extranSystemProvider.GetExtranSystem(progressor, databasePath);
		}

		foreach (var flaecheDO in extranSystem.GetList<FlaecheDO>(f => !f.Polygonflaeche))
		{
			flaecheDO.UpdateFiktivgeometrie();
		}

		ValidateSpatialReference(extranSystem);

		// Overwrite is carried out as deleting every ModellObjektDO and then merging with
		// tmOnlyNew, which the now-empty target fully accepts.
		if (mergeOption == EMergeOption.Overwrite)
		{
			_targetExtranSystem.DeleteAll<ModellObjektDO>();

			mergeOption = EMergeOption.tmOnlyNew;
		}

		_targetExtranSystem.Merge(extranSystem, mergeOption);

		DeleteOrphaned();
	}

	/// <summary>
	/// After merging, removes link records whose referenced objects are missing. Diagrammausgabe
	/// and LaufendeAusgabe entries are also removed when no node (IstKnoten true) or edge of their
	/// Name exists in the target.
	/// </summary>
	private void DeleteOrphaned()
	{
		_targetExtranSystem.DeleteAll<BauwerkKanteDO>(e => e.KanteRef == null || e.BauwerkRef == null);
		_targetExtranSystem.DeleteAll<BauwerkKnotenDO>(e => e.KnotenRef == null || e.BauwerkRef == null);
		_targetExtranSystem.DeleteAll<BauwerkVorgaengerNachfolgerDO>(e => e.BauwerkVorgaengerNachfolgerRef == null ||
		                                                                  e.BauwerkRef == null);
		_targetExtranSystem.DeleteAll<StoffgroesseParameterDO>(e => e.AbflussParameterRef == null || e.StoffgroesseRef == null);
		_targetExtranSystem.DeleteAll<StoffSiedlungstypDO>(e => e.SiedlungstypRef == null || e.StoffRef == null);
		_targetExtranSystem.DeleteAll<GruppenzuordnungDO>(e => e.ElementRef == null || e.GruppeRef == null);
		_targetExtranSystem.DeleteAll<MetagruppenzuordnungDO>(e => e.GruppeRef == null || e.MetagruppeRef == null);
		_targetExtranSystem.DeleteAll<RegenschreiberZuordnungDO>(e => e.RegenreiheRef == null || e.RegenschreiberRef == null || e.RegenschreiberRef == null);
		_targetExtranSystem.DeleteAll<Diagrammausgabe>(e =>
			e.ParametersatzRef == null || (e.IstKnoten
				? !_targetExtranSystem.ExistsByName<KnotenDO>(e.Name)
				: !_targetExtranSystem.ExistsByName<KanteDO>(e.Name)));
		_targetExtranSystem.DeleteAll<LaufendeAusgabe>(e =>
			e.ParametersatzRef == null || (e.IstKnoten
				? !_targetExtranSystem.ExistsByName<KnotenDO>(e.Name)
				: !_targetExtranSystem.ExistsByName<KanteDO>(e.Name)));
	}

	/// <summary>
	/// If either system has no Koordinatenbezugssystem the check is skipped; otherwise they must be
	/// equal or a ValidationException stops the import.
	/// </summary>
	private void ValidateSpatialReference(ExtranSystem extranSystem)
	{
		if (_targetExtranSystem.Koordinatenbezugssystem == null || extranSystem.Koordinatenbezugssystem == null) return;
		if (!_targetExtranSystem.Koordinatenbezugssystem.Equals(extranSystem.Koordinatenbezugssystem))
		{
			throw new ValidationException(Resources.KoordinatensystemStimmtNichtUeberein);
		}
	}
}
