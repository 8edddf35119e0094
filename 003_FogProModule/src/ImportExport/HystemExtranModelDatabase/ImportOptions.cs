/*
 * Immutable import settings: how objects merge into the target and which element types are read.
 */
using System.Collections.Generic;
using Evdania.Business.Framework;

namespace FogProModule.ImportExport.HystemExtranModelDatabase;

internal class ImportOptions(EMergeOption mergeOption, List<EImportElementType> elementTypes)
{
	public EMergeOption MergeOption { get; } = mergeOption;

	public List<EImportElementType> ElementTypes { get; } = elementTypes;
}
